/*
 * A Revit command that, once the user answers Yes, goes through the editable families of the
 * security device and electrical equipment categories in name order. For every type whose izg
 * shared parameter equals AppMain.VELTETEC, it writes that same value into the built-in
 * Manufacturer parameter. All writes share one transaction, which commits even when some families
 * failed. Errors go to AppMain.LoggerShow at three levels: per family, for the whole loop and
 * around the transaction. The command returns Succeeded in every case past the prompt.
 */
namespace LightningProtection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExCom_Com_Test_4_Изготовитель : IExternalCommand
{
    /// <summary>
    /// Copies the manufacturer value into the built-in Manufacturer parameter of family types,
    /// after the user confirms.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        //входные параметры
        var app = commandData.Application;
        var rvtApp = app.Application;
        var uidoc = app.ActiveUIDocument;
        var doc = uidoc.Document;

        MessageBoxResult result =
            MessageBox.Show("Записать в параметр Изготовитель данные параметра ADSK_Завод-изготовитель?",
                "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Question);

        // Any answer other than Yes leaves the model untouched.
        if (result != MessageBoxResult.Yes) return Result.Cancelled;


        // Each collector scans every Family in the document and keeps those whose category id
        // value matches the built-in category's number. Families that are not editable are
        // dropped.
        var families_airTerminal = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_SecurityDevices).ToArray();

        var families_damper = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_DuctFitting).ToArray();

        var families_casing = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_ElectricalEquipment).ToArray();

        // Sorting by name fixes the processing order, so types are visited family by family,
        // alphabetically. An empty array skips the sort, and since ToArray always gives an array,
        // the null test always holds.
        if (families_airTerminal != null && families_airTerminal.Length > 0)
            families_airTerminal = families_airTerminal.OrderBy(x => x.Name).ToArray();

        if (families_damper != null && families_damper.Length > 0)
            families_damper = families_damper.OrderBy(x => x.Name).ToArray();

        if (families_casing != null && families_casing.Length > 0)
            families_casing = families_casing.OrderBy(x => x.Name).ToArray();

        // Duct fittings are collected but not added here, so only security devices and electrical
        // equipment are processed.
        var fs = new List<Family>();

        // Security devices are added first and electrical equipment after them, so the whole first
        // group is processed before the second.
        foreach (var f in families_airTerminal)
        {
            fs.Add(f);

        }


        foreach (var f in families_casing)
        {
            fs.Add(f);

        }


        var ct3 = 0;
        try
        {
            // The command runs in manual transaction mode, so it opens its own transaction.
            // Parameter.Set needs an open transaction and throws without one.
            using (var trans = new Transaction(doc, "изготовитель"))
            {

                trans.Start();
                try
                {

                    foreach (var item in fs)
                    {
                        // A failure on one family is logged and the loop moves on, so the single
                        // transaction still commits the other changes.
                        try
                        {
                            // Filtering the dependents by FamilySymbol yields the ids of the
                            // family's types. Each id is resolved back to an element, and the type
                            // test skips any id that resolves to null or to another class.
                            var listIds = item.GetDependentElements(new ElementClassFilter(typeof(FamilySymbol)));

                            foreach (var idf in listIds)
                            {
                                var el = doc.GetElement(idf);

                                if (el is FamilySymbol fs_ex)
                                {
                                    var nameComExemple = fs_ex
                                        .get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString();

                                    // Mark, mass and type comments are read but not written back
                                    // in this command.
                                    var mark = fs_ex
                                        .get_Parameter(new Guid("2204049c-d557-4dfc-8d70-13f19715e46d"))
                                        ?.AsString();

                                    var mass = fs_ex
                                        .get_Parameter(new Guid("a8832df7-0302-4a63-a6e1-47a01632b987"))
                                        ?.AsString();


                                    var izg = fs_ex
                                        .get_Parameter(new Guid("a8cdbf7b-d60a-485e-a520-447d2055f351"))
                                        ?.AsString();


                                    // Only types whose shared manufacturer parameter equals
                                    // AppMain.VELTETEC exactly are updated; any other value,
                                    // including a missing parameter, is skipped.
                                    if (izg != null && izg.Equals(AppMain.VELTETEC))
                                    {
                                        // The ?. passes over a type that lacks the built-in
                                        // parameter. The bool returned by Set is not checked, so a
                                        // write the parameter refuses leaves no trace in the log.
                                        fs_ex.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.Set(AppMain.VELTETEC);

                                    }


                                }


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

                    // This is reached only by an exception outside the per-family handler. The
                    // loop stops there, yet the commit below still keeps the values already
                    // written.
                    AppMain.LoggerShow(exception.ToString());

                }


                trans.Commit();
            }


        }
        catch (Exception exception)
        {

            // Catches failures of Start or Commit themselves. When Commit was not reached, leaving
            // the using block disposes the started transaction, which rolls it back.
            AppMain.LoggerShow(exception.ToString());

        }




        // Succeeded comes back even when errors were logged; only declining the prompt gives
        // Cancelled.
        return Result.Succeeded;
    }
}
