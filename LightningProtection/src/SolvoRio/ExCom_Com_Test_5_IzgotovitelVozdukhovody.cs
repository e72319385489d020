/*
 * Revit command that, after a Yes/No prompt, updates every duct type in the active document in
 * name order within one transaction. For each type it reads three shared parameters by GUID. It
 * writes AppMain.VELTETEC to the built-in Manufacturer parameter on an exact match. It copies the
 * other two values, when present, into two further shared parameters, also found by GUID. Per-type
 * errors are logged through AppMain.LoggerShow and the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace SolvoRio
{
    /// <summary>
    /// Manual mode obliges the command to open its own transaction, done below.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_Test_5_ИзготовительВоздуховоды : IExternalCommand
    {

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uiapp.ActiveUIDocument.Document;

            // Показ окна
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                 "Записать в параметр типов воздуховодов Изготовитель данные параметра ADSK_Завод-изготовитель и другие?", "Внимание",
                  System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            // Если нет - отмена выполнения
            if (result != System.Windows.MessageBoxResult.Yes) { return Result.Cancelled; }

            // Duct types are taken directly by class, with no category or editability filter.
            DuctType[] dac = new FilteredElementCollector(doc)
            .OfClass(typeof(DuctType))
            .Cast<DuctType>().ToArray();
            if (dac != null && dac.Length > 0)
            {
                dac = dac.OrderBy(x => x.Name).ToArray();
            }


            // dacs holds the same types in the same name order as dac.
            List<DuctType> dacs = new List<DuctType>();

            foreach (var f in dac)
            {
                dacs.Add(f);
            }


            #region trans
            try
            {
                // The single transaction is committed even when the inner catch has logged an
                // exception, keeping every edit made until then.
                using (Transaction t = new Transaction(doc, "изготовитель воздуховоды"))
                {
                    t.Start();
                    try
                    {

                        #region типы воздуховодов
                        foreach (DuctType f in dacs)
                        {
                            // If one Set throws, the Sets already done on this type stay in place,
                            // the rest of this type is skipped, and the next type is still
                            // processed.
                            try
                            {
                                var af_row = f.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
                                var veltetec = f.get_Parameter(new Guid("a8cdbf7b-d60a-485e-a520-447d2055f351"))?.AsString();
                                var auth = f.get_Parameter(new Guid("2204049c-d557-4dfc-8d70-13f19715e46d"))?.AsString();
                                var done = f.get_Parameter(new Guid("a8832df7-0302-4a63-a6e1-47a01632b987"))?.AsString();


                                // Manufacturer is written only on an exact match with
                                // AppMain.VELTETEC.
                                if (veltetec != null && veltetec.Equals(AppMain.VELTETEC))
                                {
                                    f.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.Set(AppMain.VELTETEC);
                                }
                                // Only null is tested, so an empty string is still copied: auth ""
                                // sets the target parameter to "".
                                if (auth != null)
                                {
                                    // The ?. skips the write when the type lacks the target
                                    // parameter.
                                    f.get_Parameter(new Guid("56495fa4-6605-422a-87b5-a1c4f195bd90"))?.Set(auth);
                                }
                                if (done != null)
                                { 
                                    f.get_Parameter(new Guid("5c6b1747-7256-442d-be4e-7247aaa6db66"))?.Set(done);
                                }
                            }
                            catch (Exception exc)
                            {
                                AppMain.LoggerShow(exc.Message);
                            }
                        }


                        #endregion
                    }
                    catch (Exception exc)
                    {
                        AppMain.LoggerShow(exc.ToString());

                    }
                    t.Commit();
                }
            }
            catch (Exception exe)
            {
                AppMain.LoggerShow(exe.ToString());
            }
            #endregion
            // Succeeded is returned even if errors were logged.
            return Result.Succeeded;
        }

	}
}
