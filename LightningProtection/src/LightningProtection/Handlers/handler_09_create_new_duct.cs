/*
 * Creates a short duct in the model, then starts Revit's Ductrouting_prefix command with that duct
 * selected. The duct uses the first element of the duct system category and the first DuctType
 * found in the document. It lies on the active view's level, or else on the first level found, at
 * a height read from GlobalParameters. Creation runs in one transaction that is committed before
 * the selection is changed and the command is posted.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using RevitAsync.ExternalEvents;

namespace LightningProtection.Handlers
{
    public class handler_09_create_new_duct : SyncGenericExternalEventHandler<string, string>
    {
        public override object Clone()
        {
            return new handler_09_create_new_duct();
        }
        public override string GetName()
        {
            return this.GetType().Name ?? "";
        }
        /// <summary>
        /// this parameter is initial duct
        /// </summary>
        /// <returns></returns>
        private Duct? TempDuct { get; set; }
        private UIApplication Uiapp { get; set; } = null!;
        public Document Doc { get; set; } = null!;
        /// <summary>
        /// handles result of handler and creates new with new elements. new elements are detected by name parameter.
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected override string Handle(UIApplication uiapp, string parameter)
        {
            AppMain.LoggerShow("-> " + this.GetName());

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Uiapp = uiapp;
            Document doc = uidoc.Document;
            Doc = doc;
            try
            {
                // active ducttype
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                UIDocument activeUIDoc = uiapp.ActiveUIDocument;
                // create first temp duct
                Element elem = (new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault())!;
                DuctType ductType = (new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().ToArray().FirstOrDefault())!;
                // GenLevel is null for views without an associated level, such as 3D views, hence
                // the fallback to the first Level the collector returns.
                Level? vLevel = activeUIDoc.Document.ActiveView.GenLevel;
                if (vLevel == null)
                {
                    vLevel = (new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault()) as Level;
                }
                using Transaction t = new Transaction(doc, TransactName.CreateTempDuct);
                t.Start();
                try
                {
                    double temp = 0.0;
                    try
                    {
                        // The saved value is turned into a string and parsed. If parsing fails,
                        // TryParse leaves temp at 0 and the duct is placed at the level's own
                        // elevation.
                        double.TryParse(GlobalParameters.GetSavedDuctHeightAboveLevel(doc).ToString(), out temp);
                        temp = temp.MMIntoFeet(); // NOTE: heights in mm to feet
                    }
                    catch (Exception exx1)
                    {
                        AppMain.LoggerShow(exx1.ToString());
                    }
                    // Both ends share one Z, the level elevation plus the offset, and differ by
                    // 0.1 ft in Y. This gives a horizontal duct about 30 mm long at the origin;
                    // with an elevation of 10 ft and an offset of 9.84 ft it runs at Z = 19.84 ft.
                    TempDuct = Duct.Create(doc, elem.Id, ductType.Id, vLevel!.Id, new XYZ(0, 0, temp + vLevel.Elevation), new XYZ(0, 0.1, temp + vLevel.Elevation));
                    AppMain.LoggerShow("new duct" + TempDuct.Id.GetValue().ToString());
                }
                catch (Exception ex1)
                {
                    AppMain.LoggerShow(ex1.ToString());
                }
                // Commit runs even when creation failed, because the inner catch only logs.
                t.Commit();
                if(TempDuct != null)
                {
                        activeUIDoc.Selection.SetElementIds(new List<ElementId>() { TempDuct.Id });
                    RevitCommandId Ductrouting_prefix = RevitCommandId.LookupPostableCommandId(PostableCommand.Ductrouting_prefix);
                    // PostCommand only queues the command. Revit runs it after this handler
                    // returns, acting on the selection set just above.
                    activeUIDoc.Application.PostCommand(Ductrouting_prefix);
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            AppMain.LoggerShow("<- " + this.GetName());
            return "";
        }
    }
}
