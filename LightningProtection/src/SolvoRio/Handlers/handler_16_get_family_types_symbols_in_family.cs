/*
 * For a chosen family, lists its duct-fitting types and measures its connectors. The handler
 * gathers the document's FamilySymbols in OST_DuctFitting whose family name equals the family's
 * name and sorts them by name. It then opens the family with EditFamily to read its connector
 * elements. When there are exactly two, it records the distance between their origins and the
 * angles of the first connector's direction against the X and Z axes. Otherwise it falls back to
 * 400 mm converted to feet and zero angles. The two steps sit in separate try blocks, so a
 * connector failure still leaves the type list in the result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    /// <summary>
    /// External event handler that takes a Family and returns a handler_16_result with types,
    /// connector spacing and angles.
    /// </summary>
    public class handler_16_get_family_types_symbols_in_family : SyncGenericExternalEventHandler<Family, handler_16_result>

    {

        public override object Clone()
        {

            return new handler_16_get_family_types_symbols_in_family();

        }

        public override string GetName()
        {

            return string.Format("handler_16_get_family_types_symbols_in_family-{0}", Id);

        }

        // Перечень типоразмеров в семействе
        protected override handler_16_result Handle(UIApplication uiapp, Family family)
        {

            AppMain.LoggerShow(GetName());

            var uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            var doc = uidoc.Document;
            Doc = doc;

            handler_16_result result = new handler_16_result();

            // тут вся основная работа

            ObservableCollection<FamilySymbol> familySymbols = new ObservableCollection<FamilySymbol>();

            try
            {
                // Types are matched by category and by FamilyName equal to family.Name through an
                // ordinal, case-sensitive string.Equals.
                var allFamilySymbols =
                    new FilteredElementCollector(doc)
                        .OfClass(typeof(FamilySymbol))
                        .Cast<FamilySymbol>()
                        .Where(f => f.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting).Where(
                            s => s.FamilyName.Equals(family.Name)).ToList();
                allFamilySymbols = (from x in allFamilySymbols
                                    orderby x.Name
                                    select x).ToList();

                if (allFamilySymbols != null)
                {

                    foreach (FamilySymbol s in allFamilySymbols)
                    {

                        familySymbols.Add(s);

                    }

                }

                // FamilySymbols is assigned only when the query succeeds; after an exception the
                // result keeps whatever handler_16_result starts with.
                result.FamilySymbols = familySymbols;

            }
            catch (Exception exception)
            {
                AppMain.LoggerShow(exception.ToString());
            }

            try
            {
                // EditFamily opens the family document so its connector elements can be read. This
                // must run outside an open transaction. The document is closed without saving once
                // the connectors are read.
                var familyDocument = doc.EditFamily(family);
                var connectors = new FilteredElementCollector(familyDocument).OfCategory(BuiltInCategory.OST_ConnectorElem).Cast<ConnectorElement>().ToList();

                // Default spacing when the family does not have exactly two connectors: 400 mm,
                // converted to feet, the internal length unit.
                double distanceBtwConnecors = 400.MMIntoFeet(); ;
                double angleToYaxis = 0.0;
                double angleToZaxis = 0.0;

                if (connectors != null)
                {
                    // Geometry is read only for exactly two connectors; any other count keeps the
                    // defaults.
                    if (connectors.Count() == 2)
                    {
                        var connector = connectors.ToArray();

                        // Distance between the two connector origins, in the family document's
                        // internal units (feet).
                        distanceBtwConnecors = connector[0].Origin.DistanceTo(connector[1].Origin);

                        // Only the first connector is examined, because both branches break. The
                        // angle is taken against +X or -X according to the sign of X, so it stays
                        // between 0 and π/2: direction (-1,0,0) gives 0.
                        foreach (var c in connector)
                        {
                            if (c.Direction.X >= 0.0)
                            {
                                angleToYaxis = c.Direction.AngleTo(XYZ.BasisX);
                                break;
                            }
                            angleToYaxis = c.Direction.AngleTo(-XYZ.BasisX);
                            break;
                        }

                        // Same rule against the Z axis, again using only the first connector:
                        // direction (0,0,-1) gives 0 and (1,0,0) gives π/2.
                        foreach (var c in connector)
                        {
                            if (c.Direction.Z >= 0.0)
                            {
                                angleToZaxis = c.Direction.AngleTo(XYZ.BasisZ);
                                break;
                            }
                            angleToZaxis = c.Direction.AngleTo(-XYZ.BasisZ);
                            break;
                        }
                    }
                }
                

                result.DistanceBtwConnecors = distanceBtwConnecors;
                // Despite the variable's name, this value is the angle against the X axis, which
                // matches the result field it is stored in.
                result.AngleToXAxis = angleToYaxis;
                result.AngleToZAxis = angleToZaxis;
                // The family document is closed without saving once its values have been copied to
                // the result.
                familyDocument.Close(false);
            }
            catch (Exception exception)
            {
                // Errors in the connector step are logged; the type list already stored in the
                // result is kept.
                AppMain.LoggerShow(exception.ToString());
            }



            return result;

        }

        /// <summary>
        /// Private; set from the uiapp argument on each run.
        /// </summary>
        private UIApplication Uiapp { get; set; }

        /// <summary>
        /// Public; refers to the document of the most recent run.
        /// </summary>
        public Document Doc { get; set; }

    }

}
