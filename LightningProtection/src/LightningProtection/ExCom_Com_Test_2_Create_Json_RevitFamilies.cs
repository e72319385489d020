/*
 * Exports editable families of three categories from the active document to a folder as .rfa
 * files, each with a 3D PNG preview, and writes a JSON catalogue of them. Families are gathered
 * per category, sorted by name and concatenated. Each is then opened with EditFamily, an isometric
 * view is created and exported inside a transaction, a RevitFamily record is built, and the family
 * document is saved and closed. The records build up in mas, which is serialized once after the
 * loop, and a directory derived from the output path is then opened in the shell. Each stage
 * catches and logs its own exceptions, so one failing family does not stop the rest.
 */
namespace LightningProtection;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Newtonsoft.Json;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class ExCom_Com_Test_2_Create_Json_RevitFamilies : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
    {
        //входные параметры
        var app = commandData.Application;
        var rvtApp = app.Application;
        var uidoc = app.ActiveUIDocument;
        var doc = uidoc.Document;

        // Thin lines are switched on for the whole Revit session, not only this document, before
        // any image is exported.
        ThinLinesOptions.AreThinLinesEnabled = true;

        // Only editable families qualify, since EditFamily below needs an editable family; the
        // category test compares the raw ElementId value against the BuiltInCategory enum value.
        var families_airTerminal = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_SecurityDevices).ToArray();

        var families_damper = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_DuctFitting).ToArray();

        var families_casing = new FilteredElementCollector(doc).OfClass(typeof(Family))
            .Cast<Family>().Where(family => family.IsEditable
                && family.FamilyCategoryId.GetValue() == (int)BuiltInCategory.OST_ElectricalEquipment).ToArray();

        if (families_airTerminal != null && families_airTerminal.Length > 0)
            families_airTerminal = families_airTerminal.OrderBy(x => x.Name).ToArray();

        if (families_damper != null && families_damper.Length > 0)
            families_damper = families_damper.OrderBy(x => x.Name).ToArray();

        if (families_casing != null && families_casing.Length > 0)
            families_casing = families_casing.OrderBy(x => x.Name).ToArray();

        // fs holds the three sorted groups back to back: security devices first, then duct
        // fittings, then electrical equipment, each ordered by name within its group.
        var fs = new List<Family>();

        foreach (var f in families_airTerminal)
        {
            fs.Add(f);

        }


        foreach (var f in families_damper)
        {
            fs.Add(f);

        }


        foreach (var f in families_casing)
        {
            fs.Add(f);

        }




        var mas = new List<RevitFamily>();

        var folder = @"H:\Veltetec\SavedFamilies";

        // Counts every family taken from fs, whether it succeeded or not, and is used to cap the
        // run.
        var ct4 = 0;

        foreach (var item in fs)
        {
            Document docFamily = null;
            try
            {
                // EditFamily opens a separate family document, which the finally block closes
                // without saving once SaveAs has written it.
                docFamily = doc.EditFamily(item);

                var savePath = Path.Combine(folder, item.Name + ".rfa");

                var nameComExemple = "";

                var comentExemple = "";

                try
                {
                    // The family's types are found through its dependent elements, and only the
                    // first FamilySymbol is read, so for a family with several types the
                    // TypeComments come from whichever type is returned first.
                    var listIds = item.GetDependentElements(new ElementClassFilter(typeof(FamilySymbol)));

                    foreach (var idf in listIds)
                    {
                        var el = doc.GetElement(idf);

                        if (el is FamilySymbol fs_ex)
                        {
                            nameComExemple = fs_ex
                                .get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)
                                ?.AsString();
                            comentExemple = fs_ex
                                .get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)
                                ?.AsString();

                            break;
                        }


                    }
                }
                catch (Exception exception)
                {

                    AppMain.LoggerShow(exception.Message);

                }
                // ImageName is left unset here and is filled in only if the image export below
                // completes.
                var new_rf = new RevitFamily {
                    Name = item.Name, Category = item.FamilyCategory.Name, TypeComments = nameComExemple
                };

                //создание трехмерного изображения
                try
                {
                    // Creating the view changes the family document, so it needs an open
                    // transaction; the transaction is committed even when the inner export fails,
                    // keeping any view already created.
                    using (var tr = new Transaction(docFamily, "save family"))
                    {
                        tr.Start();
                        try
                        {
                            var filCol = new FilteredElementCollector(docFamily);

                            var viewFamilyType = filCol.OfClass(typeof(ViewFamilyType))
                                .OfType<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);

                            // The first 3D view family type found is used to create an isometric
                            // view.
                            var view3D = viewFamilyType != null ? View3D.CreateIsometric(docFamily, viewFamilyType.Id) : null;

                            view3D.Name = "image";

                            view3D.DisplayStyle = DisplayStyle.Realistic;
                            view3D.DetailLevel = ViewDetailLevel.Fine;

                            view3D.Scale = 1;

                            ThinLinesOptions.AreThinLinesEnabled = true;

                            if (view3D != null)
                            {
                                AppMain.LoggerShow("view3D.Document: " + view3D.Document.Title);

                                Parameter para = view3D.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE);
                                para.Set(6);

                                var imagePath = Path.Combine(folder, item.Name + ".png");


                                ImageExportOptions options = new ImageExportOptions {
                                    FilePath = imagePath,

                                    FitDirection = FitDirectionType.Horizontal,
                                    ZoomType = ZoomFitType.FitToPage,
                                    PixelSize = 700,
                                    HLRandWFViewsFileType = ImageFileType.PNG,
                                    ShadowViewsFileType = ImageFileType.PNG,
                                    ImageResolution = ImageResolution.DPI_72,
                                    ShouldCreateWebSite = false

                                };
                                // Together with ExportRange.SetOfViews, this limits the export to
                                // the one new view.
                                options.SetViewsAndSheets(new List<ElementId> { view3D.Id });

                                options.ViewName = "tmp";

                                options.ExportRange = ExportRange.SetOfViews;

                                docFamily.ExportImage(options);

                                // The recorded name assumes the exported file carries the suffix
                                // shown: for a family named Rod, the path ending in Rod.png
                                // becomes Rod - 3D вид - image.png, and only the file name is
                                // kept.
                                new_rf.ImageName = Path.GetFileName(imagePath.Replace(".png", " - 3D вид - image.png"));
                            }
                        }
                        catch (Exception exception)
                        {
                            AppMain.LoggerShow(exception.ToString());
                        }



                        tr.Commit();
                    }
                }
                catch (Exception exception)
                {

                    AppMain.LoggerShow(exception.ToString());

                }

                // The record is added before saving, so a family whose SaveAs throws still appears
                // in the JSON, while a family whose EditFamily throws does not.
                mas.Add(new_rf);

                // An existing .rfa of the same name in the folder is overwritten.
                docFamily.SaveAs(savePath, new SaveAsOptions { OverwriteExistingFile = true });

            }
            catch (Exception exception)
            {

                AppMain.LoggerShow(exception.ToString());

            }
            finally
            {
                docFamily?.Close(false);
            }

            ct4++;

            // ct4 is checked after the increment, so the loop ends after the 201st family at most.
            if (ct4 > 200) break;

        }

        string json;

        try
        {
            // All records are serialized at once with indentation and written as UTF-8 next to the
            // saved families; the same JSON is also sent to the log.
            json = JsonConvert.SerializeObject(mas, Formatting.Indented);
            File.WriteAllText(Path.Combine("H:\\Veltetec\\SavedFamilies\\revitFamilies.json") ?? "", json, Encoding.UTF8);

            AppMain.LoggerShow(json);
        }
        catch (Exception exception)
        {

            AppMain.LoggerShow(exception.ToString());

        }

        try
        {
            // Path.GetDirectoryName returns the parent of the given path, so the shell opens the
            // directory that contains SavedFamilies; UseShellExecute lets the shell open a folder
            // rather than run a program.
            var pathFolder = Path.GetDirectoryName(@"H:\Veltetec\SavedFamilies");
            if (pathFolder != null)
                Process.Start(new ProcessStartInfo(pathFolder) { UseShellExecute = true });
        }
        catch (Exception exception)
        {

            AppMain.LoggerShow(exception.ToString());

        }


        return Result.Succeeded;
    }



}
