/*
 * Creates a short temporary duct and then starts Revit's interactive Duct command with that duct
 * selected. Handle takes the first duct system element and the first DuctType returned by the
 * collectors, and uses the active view's level or else the first Level found. It builds the duct
 * inside a transaction at a height read from GlobalParameters and keeps it in TempDuct. Only when
 * TempDuct is set does Handle change the selection and post the command, which Revit runs after
 * this handler returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace SolvoRio.Handlers;

public class handler_09_create_new_duct : RevitAsync.ExternalEvents.SyncGenericExternalEventHandler<string, string>
{
    /// <summary>
    ///     Return a new instance with the same base class.
    /// </summary>
    public override object Clone()
    {
        return new handler_09_create_new_duct();
    }
    /// <summary>
    ///     Return a unique string represents the object.
    /// </summary>
    public override string GetName()
    {
        return $"handler_09_create_new_duct-{Id}";
    }

    //===================================================
    //===================================================
    private Duct TempDuct { get; set; }
    private UIApplication Uiapp { get; set; }
    public Document Doc { get; set; }
    /// <param name="uiapp">UIApplication</param>
    /// <param name="parameter">parameter</param>
    /// <returns>result of operation</returns>
    protected override string Handle(UIApplication uiapp, string parameter)
    {
        AppMain.LoggerShow(GetName());
        UIDocument uIDocument = uiapp.ActiveUIDocument;
        Uiapp = uiapp;
        Document doc = uIDocument.Document;
        Doc = doc;
        try
        {
            Autodesk.Revit.ApplicationServices.Application creapp = uiapp.Application;

            UIDocument uiDoc = uiapp.ActiveUIDocument;
            // Duct.Create needs a system type id; if the document has none, this is null, the
            // creation below throws, and the error is logged while the empty transaction is still
            // committed.
            Element tempElement = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctSystem).ToArray().FirstOrDefault();

            
            DuctType ductTypeCurrent = new FilteredElementCollector(doc)
            .OfClass(typeof(DuctType)).Cast<DuctType>().ToArray().FirstOrDefault();



            // GenLevel is null for views not tied to a level, such as 3D views, which is why there
            // is a fallback.
            Level curLevel = uIDocument.Document.ActiveView.GenLevel;
            if(curLevel == null)
            {
                curLevel = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToArray().FirstOrDefault() as Level;
            }
            using(Transaction t = new Transaction(doc,TransactName.CreateTempDuct)) 
            {
                t.Start();
                try
                {
                    double dz = 0;
                    try
                    {
                        // A value that does not parse leaves dz at 0, so the duct sits on the
                        // level itself.
                        double.TryParse(GlobalParameters.GetSavedDuctHeightAboveLevel(doc).ToString(),out dz);
                        dz = dz.MMIntoFeet();
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                    // Coordinates are in Revit internal units (feet). The duct runs 0.1 ft along Y
                    // at the level elevation plus dz; for example, a level at 10 ft with dz of 3
                    // ft puts both ends at z = 13 ft.
                    TempDuct = Duct.Create(doc, tempElement.Id, ductTypeCurrent.Id, curLevel.Id,
                    new XYZ(0, 0, dz+curLevel.Elevation),
                    new XYZ(0, 0.100, dz + curLevel.Elevation));

                    AppMain.LoggerShow("new duct" + TempDuct.Id.IntegerValue.ToString());
                }
                catch(Exception ex) { AppMain.LoggerShow(ex.ToString()); }


                t.Commit();
            }


            if(TempDuct != null) 
            {
                // Selecting the new duct before posting makes it the current selection when the
                // Duct command starts.
                uiDoc.Selection.SetElementIds(new List<ElementId> { TempDuct.Id });
                RevitCommandId commandId = 
                RevitCommandId.LookupPostableCommandId(PostableCommand.Duct);
                uiDoc.Application.PostCommand(commandId);
            }
        }
        catch (Exception ex)
        {
            AppMain.LoggerShow(ex.ToString());
        }
        return "";
    }
}
