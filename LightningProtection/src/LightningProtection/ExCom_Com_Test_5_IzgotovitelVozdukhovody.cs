/*
 * After a yes/no confirmation, copies values between parameters of every duct type in the active
 * document. Duct types are collected, sorted by name and copied into a list, then processed inside
 * one transaction. For each type, three shared parameters identified by GUID are read as strings
 * and, where present, written to the built-in manufacturer parameter and to the parameters given
 * by MZ_.Марка and MZ_.Масса_Текст. Errors are logged per type, so a failing type is skipped while
 * the rest are still processed, and the transaction is committed in every case.
 */
namespace LightningProtection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExCom_Com_Test_5_ИзготовительВоздуховоды : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        //входные параметры
        var app = commandData.Application;
        var rvtApp = app.Application;
        var uidoc = app.ActiveUIDocument;
        var doc = uidoc.Document;

        MessageBoxResult result =
            MessageBox.Show("Записать в параметр типов воздуховодов " +
                            "Изготовитель данные параметра ADSK_Завод-изготовитель и другие?",
                            "Внимание",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

        // Any answer other than Yes returns Cancelled before anything is read or changed.
        if (result != MessageBoxResult.Yes) return Result.Cancelled;


        var ductElems = new FilteredElementCollector(doc).OfClass(typeof(DuctType)).Cast<DuctType>().ToArray();

        if (ductElems != null && ductElems.Length > 0)
            ductElems = ductElems.OrderBy(x => x.Name).ToArray();

        IList<DuctType> ductTypes = new List<DuctType>();

        foreach (var d in ductElems)
        {
            ductTypes.Add(d);
        }


        var ct7 = 0;

        try
        {
            // A single transaction covers all duct types, so the changes form one undo step.
            using (var trans = new Transaction(doc, "изготовитель воздуховоды"))
            {
                trans.Start();

                try
                {

                    foreach (var item in ductTypes)
                    {
                        try
                        {
                            var nameComExemple = item
                                .get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?
                                .AsString();

                            // Each GUID selects a shared parameter; the ?. operator leaves the
                            // value null when the type lacks that parameter, and a null value
                            // skips the matching write below.
                            var mark = item
                                .get_Parameter(new Guid("2204049c-d557-4dfc-8d70-13f19715e46d"))
                                ?.AsString();

                            var mass = item
                                .get_Parameter(new Guid("a8832df7-0302-4a63-a6e1-47a01632b987"))
                                ?.AsString();
                            var izg = item
                                .get_Parameter(new Guid("a8cdbf7b-d60a-485e-a520-447d2055f351"))
                                ?.AsString();


                            // The manufacturer is set only on an exact match with
                            // AppMain.VELTETEC, while mark and mass are copied whenever their
                            // source parameter has a value.
                            if (izg != null && izg.Equals(AppMain.VELTETEC))
                            {
                                item.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.Set(AppMain.VELTETEC);

                            }


                            if (mark != null)
                            {
                                // The target lookup also uses ?., so a type without the target
                                // parameter is left unchanged instead of throwing.
                                item.get_Parameter(MZ_.Марка.Guid)?.Set(mark);

                            }
                            if (mass != null)
                            {
                                item.get_Parameter(MZ_.Масса_Текст.Guid)?.Set(mass);

                            }

                        }
                        catch (Exception e)
                        {

                            AppMain.LoggerShow(e.Message);

                        }
                    }


                }
                catch (Exception exception)
                {

                    AppMain.LoggerShow(exception.ToString());

                }






                // Reached even after the inner catch logs an error, so every write made before the
                // failure is kept.
                trans.Commit();
            }
        }
        catch (Exception exception)
        {

            AppMain.LoggerShow(exception.ToString());

        }

        // Succeeded is returned whether or not any write failed; failures appear only in the log.
        return Result.Succeeded;
    }
}
