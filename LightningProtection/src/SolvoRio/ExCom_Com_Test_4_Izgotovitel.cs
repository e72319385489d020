/*
 * Revit command that, after a Yes/No prompt, updates the family types of editable security-device
 * and electrical-equipment families in the active document. The families are sorted by name and
 * merged into one list, security devices first. Each family's FamilySymbol types are reached
 * through GetDependentElements. A type whose shared parameter (read by GUID) equals
 * AppMain.VELTETEC gets that same value in its built-in Manufacturer parameter. All edits share
 * one transaction, and errors are reported through AppMain.LoggerShow instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace SolvoRio
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so the code must
    /// start and commit its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_Test_4_Изготовитель : IExternalCommand
    {

        /// <summary>
        /// Returns Cancelled when the prompt is declined. Errors inside the transaction block are
        /// only logged, and the command still returns Succeeded.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uiapp.ActiveUIDocument.Document;

            // Показ окна
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                 "Записать в параметр Изготовитель данные параметра ADSK_Завод-изготовитель?", "Внимание",
                  System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            // Если нет - отмена выполнения
            if (result != System.Windows.MessageBoxResult.Yes) { return Result.Cancelled; }

            // Each collector keeps only editable families whose category id, compared as an
            // integer, matches one built-in category.
            Family[] fc_family_original_2 = new FilteredElementCollector(doc)
            .OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable == true && family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_SecurityDevices).ToArray();

            Family[] fc_family_conductors = new FilteredElementCollector(doc)
            .OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable == true && family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_DuctFitting).ToArray();

            Family[] fc_family_air_termination = new FilteredElementCollector(doc)
            .OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable == true && family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_ElectricalEquipment).ToArray();

            // Sorting by Name fixes the order in which types are edited and in which errors are
            // logged.
            if (fc_family_original_2 != null && fc_family_original_2.Length > 0)
            {
                fc_family_original_2 = fc_family_original_2.OrderBy(x => x.Name).ToArray();

            }
            if (fc_family_conductors != null && fc_family_conductors.Length > 0)
            {
                fc_family_conductors = fc_family_conductors.OrderBy(x => x.Name).ToArray();

            }
            if (fc_family_air_termination != null && fc_family_air_termination.Length > 0)
            {
                fc_family_air_termination = fc_family_air_termination.OrderBy(x => x.Name).ToArray();

            }



            // The combined list holds security devices first, then electrical equipment, each
            // group in name order.
            List<Family> fc_family = new List<Family>();


            foreach (Family f in fc_family_original_2)
            {
                fc_family.Add(f);
            }

            foreach (Family f in fc_family_air_termination)
            {
                fc_family.Add(f);
            }

            try
            {
                // A single transaction covers every type. It is committed after the inner catch,
                // so edits made before a failure are kept.
                using (Transaction t = new Transaction(doc, "изготовитель"))
                {
                    t.Start();
                    try
                    {

                        #region фам молниез
                        foreach (Family f_original in fc_family)
                        {
                            // This per-family try lets one failing family be logged while the loop
                            // moves on to the next.
                            try
                            {
                                // An ElementClassFilter on FamilySymbol narrows the dependent
                                // elements to the family's types.
                                ICollection<ElementId> dep = f_original.GetDependentElements(new ElementClassFilter(typeof(FamilySymbol)));

                                foreach (ElementId elementId in dep)
                                {
                                    // The "as" cast plus the null check skip any id that does not
                                    // resolve to a FamilySymbol.
                                    FamilySymbol familySymbol = doc.GetElement(elementId) as FamilySymbol;
                                    if (familySymbol != null)
                                    {
                                        var af_row = familySymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
                                        // The null-conditional makes veltetec null when the type
                                        // lacks this shared parameter, and the condition below
                                        // then fails.
                                        var veltetec = familySymbol.get_Parameter(new Guid("a8cdbf7b-d60a-485e-a520-447d2055f351"))?.AsString();
                                        var auth = familySymbol.get_Parameter(new Guid("2204049c-d557-4dfc-8d70-13f19715e46d"))?.AsString();
                                        var done = familySymbol.get_Parameter(new Guid("a8832df7-0302-4a63-a6e1-47a01632b987"))?.AsString();


                                        // Manufacturer is written only when the shared parameter
                                        // equals AppMain.VELTETEC exactly; other values and
                                        // missing parameters leave the type as it is.
                                        if (veltetec != null && veltetec.Equals(AppMain.VELTETEC))
                                        {
                                            // If the type has no Manufacturer parameter, the ?.
                                            // skips the Set.
                                            familySymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.Set(AppMain.VELTETEC);
                                        }

                                    }
                                }

                            }
                            catch (Exception exc_fam)
                            {
                                // Only the message is logged here, while the outer handlers log
                                // the full exception text with its stack trace.
                                AppMain.LoggerShow( exc_fam.Message);
                            }
                        }



                        #endregion

                    }
                    catch (Exception exc)
                    {
                        AppMain.LoggerShow( exc.ToString());

                    }
                    t.Commit();
                }
            }
            catch (Exception exe)
            {
                // This catch also covers failures of Start or Commit themselves.
                AppMain.LoggerShow( exe.ToString());
            }

            return Result.Succeeded;
        }
    }
}
