/*
 * Fills specification parameters on Revit elements whose type manufacturer equals
 * AppMain.VELTETEC, all inside one manual transaction. Ducts get a quantity taken from their
 * length, plus the manufacturer, name, code and mark copied from their duct type. Security-device
 * and electrical-equipment family instances get the manufacturer and a quantity of 1. The three
 * passes run in order, each in its own try block, so an exception in one is logged through
 * AppMain.LoggerShow and the later passes still run. The transaction is committed after all three,
 * keeping whatever was set before any exception.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Collections.Generic;
using System;

namespace LightningProtection
{
    [Transaction( TransactionMode. Manual )]
    [Regeneration( RegenerationOption. Manual )]

    public class ExCom_11_1_ОбновитьСпеку : IExternalCommand
    {
        public Result Execute( ExternalCommandData commandData, ref string message, ElementSet eSet )
        {
            // When AppMain.Expired() returns true, the command ends with Succeeded and leaves the
            // document unchanged.
            if( AppMain.Expired() ) return Result.Succeeded;

            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;

            // TransactionMode.Manual means the command must open its own transaction, and every
            // parameter Set below happens inside this one. Nothing is rolled back when an
            // exception is caught.
            using( Autodesk. Revit. DB. Transaction t = new Autodesk. Revit. DB. Transaction( doc, "Подготовить параметры проводников") )
            {
                t.Start();

                try
                {
                    // get ducts

                    IList<Element> _ductTypes = new FilteredElementCollector( doc )
                        .OfClass( typeof( DuctType ) )
                        ?.ToElements();

                    // Only duct types whose manufacturer parameter equals AppMain.VELTETEC are
                    // collected; types with no manufacturer fall back to "" and are skipped.
                    List<DuctType> solvitixDuctTypes = new List<DuctType>();

                    // Ducts are collected only inside this check, so no duct is processed when the
                    // type list is null.
                    if( _ductTypes != null )
                    {
                        foreach( Element e in _ductTypes )
                        {
                            if( e is DuctType ductType )
                            {
                                string factoryName = ductType.get_Parameter( BuiltInParameter. ALL_MODEL_MANUFACTURER)?.AsString() ?? "";

                                if( !string.IsNullOrEmpty( factoryName ) && factoryName. Equals( AppMain. VELTETEC))
                                    solvitixDuctTypes.Add( ductType);
                            }
                        }

                        IList<Element> _ducts = new FilteredElementCollector( doc )
                            .OfClass( typeof( Duct ) )
                            ?.ToElements();

                        if( _ducts != null )
                        {
                            // Each matching type is compared with every duct, so the work grows as
                            // types times ducts. The type's values are read once per type, before
                            // the inner loop.
                            foreach( DuctType ductType in solvitixDuctTypes )
                            {
                                string factoryName = ductType.get_Parameter( BuiltInParameter. ALL_MODEL_MANUFACTURER)?.AsString() ?? "";
                                string name = ductType.get_Parameter( BuiltInParameter. ALL_MODEL_TYPE_NAME)?.AsString() ?? "";
                                string code = ductType.get_Parameter( BuiltInParameter. ALL_MODEL_INSTANCE_COMMENTS)?.AsString() ?? "";
                                // The mark comes from a shared parameter addressed by a fixed GUID
                                // rather than by name. If the type lacks it, the mark is written
                                // as an empty string.
                                string mark = ductType.get_Parameter( new Guid( "56495fa4-6605-422a-87b5-a1c4f195bd90"))?.AsString() ?? "";

                                foreach( Element element in _ducts )
                                {
                                    // A duct is matched to the type by comparing the integer
                                    // element ids of their DuctType.
                                    if( element is Duct duct && duct.DuctType.Id.IntegerValue == ductType.Id.IntegerValue )
                                    {
                                        // CURVE_ELEM_LENGTH is in Revit internal feet. A duct
                                        // without it gets 0.0, which is still passed through
                                        // FeetIntoM1Digits and written.
                                        double length = duct.get_Parameter( BuiltInParameter. CURVE_ELEM_LENGTH)?.AsDouble() ?? 0.0;

                                        // LookupParameter finds each parameter by name. If a duct
                                        // lacks one, the ?. skips that Set silently and the other
                                        // Sets still run.
                                        duct.LookupParameter( "ADSK_Количество")?.Set(length. FeetIntoM1Digits() );
                                        duct.LookupParameter( "ADSK_Завод-изготовитель")?.Set(factoryName);
                                        duct.LookupParameter( "ADSK_Наименование")?.Set(name);
                                        duct.LookupParameter( "ADSK_Код изделия")?.Set(code);
                                        duct.LookupParameter( "ADSK_Марка")?.Set(mark);
                                    }
                                }
                            }
                        }
                    }
                }
                catch( Exception e) { AppMain.LoggerShow(e.ToString() ) ; }

                try
                {
                    // get security devices

                    IList<Element> _abratorList = new FilteredElementCollector( doc )
                        .OfCategory( BuiltInCategory. OST_SecurityDevices)
                        ?.ToElements();

                    if( _abratorList != null )
                    {
                        foreach( Element element in _abratorList )
                        {
                            if( element is FamilyInstance fam)
                            {
                                // Every family instance in the category is logged by name, whether
                                // or not it matches.
                                AppMain. LoggerShow( fam. Name)
                                    ;
                                // The manufacturer is read from the family type (Symbol), not from
                                // the instance, and is copied onto the instance below.
                                string factoryName = fam.Symbol.get_Parameter( BuiltInParameter. ALL_MODEL_MANUFACTURER)?.AsString() ?? "";
                                
                                if( factoryName. Equals( AppMain. VELTETEC))
                                {
                                    // Set returns false when the value is rejected. If the
                                    // parameter is missing, b becomes null and ToString() yields
                                    // an empty string, so the log reads "set ADSK_Количество: ".
                                    bool? b = false;
                                    b = fam.LookupParameter( "ADSK_Завод-изготовитель")?.Set(factoryName);
                                    AppMain.LoggerShow( "set ADSK_Завод-изготовитель: " + b. ToString());
                                    // The quantity is fixed at 1 per instance, so each placed
                                    // device counts as one item.
                                    b = fam.LookupParameter( "ADSK_Количество")?.Set(1);
                                    AppMain.LoggerShow( "set ADSK_Количество: " + b. ToString());
                                }
                            }
                        }
                    }
                }
                catch( Exception e) { AppMain.LoggerShow(e.ToString() ) ; }

                // Same steps as the security-device pass, applied to electrical equipment.
                try
                {
                    // get  elements in category OST_ElectricalEquipment

                    IList<Element> _conduitList = new FilteredElementCollector( doc )
                        .OfCategory( BuiltInCategory. OST_ElectricalEquipment)
                        ?.ToElements();

                    if( _conduitList != null )
                    {
                        foreach( Element element in _conduitList )
                        {
                            if( element is FamilyInstance fam)
                            {
                                AppMain. LoggerShow( fam. Name)
                                    ;
                                string factoryName = fam.Symbol.get_Parameter( BuiltInParameter. ALL_MODEL_MANUFACTURER)?.AsString() ?? "";
                                
                                if( factoryName. Equals( AppMain. VELTETEC))
                                {
                                    bool? b = false;
                                    
                                    b = fam.LookupParameter( "ADSK_Завод-изготовитель")?.Set(factoryName);
                                    AppMain.LoggerShow( "set ADSK_Завод-изготовитель: " + b. ToString());
                                    b = fam.LookupParameter( "ADSK_Количество")?.Set(1);
                                    AppMain.LoggerShow( "set ADSK_Количество: " + b. ToString());
                                }
                            }
                        }
                    }
                }
                catch( Exception e) { AppMain.LoggerShow(e.ToString() ) ; }

                // This line is reached even when a pass threw, so any changes that pass made
                // before the exception are saved.
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
