/*
 * Exports editable families from the active project in a batch. It gathers families of three
 * category ids, sorted by name within each group, and opens each one for editing. For each family
 * it records the name, category and first type's comments, renders a realistic isometric PNG
 * inside a transaction, saves the family as an .rfa into a fixed folder and closes it. The records
 * are then serialized to an indented JSON file in the same folder, and that folder's parent is
 * opened in the shell. Each stage catches and logs its own exceptions through AppMain.LoggerShow,
 * so one failing family does not stop the batch, and the command's only return is Succeeded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;


namespace SolvoRio
{
    /// <summary>
    /// In manual transaction mode the command must open its own Transaction, which here happens
    /// only inside each family document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class ExCom_Com_Test_2_Create_Json_RevitFamilies : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet)
        {
            var ui_app = commandData.Application;
            var app = ui_app.Application;
            var doc = ui_app.ActiveUIDocument.Document;

            ThinLinesOptions.AreThinLinesEnabled = true;

            #region Filter Families by Id

            // Only editable families can be opened with EditFamily, so the others are filtered
            // out; the three queries differ only in the category id.
            var fams = new FilteredElementCollector(doc)
                    .OfClass(typeof(Family))
                    .Cast<Family>()
                    .Where(
                        family => family.IsEditable
                               && family.FamilyCategoryId.IntegerValue == -2008079)
                    .ToArray();
            var fams2 = new FilteredElementCollector(doc)
                   .OfClass(typeof(Family))
                   .Cast<Family>()
                   .Where(
                       family => family.IsEditable
                              && family.FamilyCategoryId.IntegerValue == -2008010)
                   .ToArray();
            var fams3 = new FilteredElementCollector(doc)
               .OfClass(typeof(Family))
               .Cast<Family>()
               .Where(
                   family => family.IsEditable
                          && family.FamilyCategoryId.IntegerValue == -2001040)
               .ToArray();

            // Each group is sorted by name separately and the groups are then appended in order,
            // so the output is not one alphabetical list across all three.
            if (fams != null && fams.Length > 0)
            {
                fams = fams.OrderBy(x => x.Name).ToArray();
            }
            if (fams2 != null && fams2.Length > 0)
            {
                fams2 = fams2.OrderBy(x => x.Name).ToArray();
            }
            if (fams3 != null && fams3.Length > 0)
            {
                fams3 = fams3.OrderBy(x => x.Name).ToArray();
            }
            #endregion

            var fams4 = new List<Family>();
            foreach  (var r in fams) { fams4.Add(r); }
            foreach (var r in fams2) { fams4.Add(r); }
            foreach (var r in fams3) { fams4.Add(r); }

            var RF_s = new List<RevitFamily>();
            var targetPath = @"H:\Veltetec\SavedFamilies";
            var count_save = 0;
            // Each family is handled on its own; the finally block closes its document even when a
            // step throws.
            foreach (var r in fams4)
            {
                Document revitFamilyDoc = null;
                try
                {
                    // EditFamily opens a separate family document, and every step below works in
                    // that document rather than in the project.
                    revitFamilyDoc = doc.EditFamily(r);
                    var save_path = Path.Combine(targetPath, r.Name + ".rfa");

                    var comments = "";
                    try
                    {

                        // Type comments come from the first FamilySymbol that depends on the
                        // family. The value stays empty when there is no such type and can become
                        // null when the parameter is missing or has no value.
                        var ids = r.GetDependentElements(new ElementClassFilter(typeof(FamilySymbol)));
                        foreach (var id in ids)
                        {
                            var el = doc.GetElement(id);
                            if (el is FamilySymbol f)
                            {
                                comments = f.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString();
                                if (f.get_Parameter(BuiltInParameter.ALL_MODEL_FAMILY_NAME) is { } familyNameParam)
                                    familyNameParam.AsString();

                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.Message);
                    }

                    // The record is built before the image step so it survives a failed export, in
                    // which case ImageName stays unset.
                    var RF_File_1 = new RevitFamily
                    {
                        Name = r.Name,
                        Category = r.FamilyCategory.Name,
                        TypeComments = comments,
                    };

                    #region create images
                    try
                    {
                        // Creating the view modifies the family document, so it needs a
                        // transaction. The inner catch lets that transaction still commit when
                        // view setup or export fails.
                        using (var ts = new Transaction(revitFamilyDoc, "save family"))
                        {
                            ts.Start();

                            try
                            {
                                var fec = new FilteredElementCollector(revitFamilyDoc);
                                var viewFamilyType =
                                    fec.OfClass(typeof(ViewFamilyType))
                                        .OfType<ViewFamilyType>()
                                        .FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);

                                // If the family document has no 3D view family type, no view or
                                // image is made for it.
                                var view3D = viewFamilyType != null ? View3D.CreateIsometric(revitFamilyDoc, viewFamilyType.Id) : null;
                                if (view3D != null)
                                {
                                    view3D.Name = "image";
                                    view3D.DisplayStyle = DisplayStyle.Realistic;
                                    view3D.DetailLevel = ViewDetailLevel.Fine;
                                    view3D.Scale = 1;
                                    ThinLinesOptions.AreThinLinesEnabled = true;
                                    AppMain.LoggerShow("view3D.Document: " + view3D.Document.Title);
                                    view3D.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE).Set(6);
                                    var pathweb = Path.Combine(targetPath, r.Name + ".png");
                                    var a = new ImageExportOptions
                                    {
                                        FilePath = pathweb,
                                        FitDirection = FitDirectionType.Horizontal,
                                        ZoomType = ZoomFitType.FitToPage,
                                        PixelSize = 700,
                                        HLRandWFViewsFileType = ImageFileType.PNG,
                                        ShadowViewsFileType = ImageFileType.PNG,
                                        ImageResolution = ImageResolution.DPI_72,
                                        ShouldCreateWebSite = false,
                                    };
                                    // Together with ExportRange.SetOfViews, this limits the export
                                    // to the view ids listed here.
                                    a.SetViewsAndSheets(new System.Collections.Generic.List<ElementId> { view3D.Id });
                                    a.ViewName = "tmp";
                                    a.ExportRange = ExportRange.SetOfViews;
                                    revitFamilyDoc.ExportImage(a);
                                    // ImageName comes from the requested path with " - 3D вид -
                                    // image" inserted before the extension, so a family named Rod
                                    // gives "Rod - 3D вид - image.png".
                                    RF_File_1.ImageName = Path.GetFileName(pathweb.Replace(".png", " - 3D вид - image.png"));
                                }

                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                            }

                            ts.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                    #endregion

                    // The record is added before SaveAs, so a family whose save fails still
                    // appears in the JSON.
                    RF_s.Add(RF_File_1);
                    // OverwriteExistingFile lets a repeated run replace .rfa files from an earlier
                    // run.
                    revitFamilyDoc.SaveAs(save_path, new SaveAsOptions { OverwriteExistingFile = true });
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                }
                finally
                {
                    revitFamilyDoc?.Close(false);
                }

                // The counter also rises for failed families and is checked after it is
                // incremented, so at most 201 families are processed.
                count_save++; if (count_save > 200) break;
            }

            #region create JSON

            try
            {
                // All records go into one indented JSON array, written as UTF-8 so Cyrillic names
                // and comments are stored as is.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(RF_s, Formatting.Indented);
                var curwspath = Path.Combine(@"H:\Veltetec\SavedFamilies\revitFamilies.json");
                System.IO.File.WriteAllText(curwspath, json, System.Text.Encoding.UTF8);
                AppMain.LoggerShow(json);
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }

            #endregion

            try
            {
                // GetDirectoryName returns the parent of the target folder, so that parent is the
                // folder Process.Start opens.
                var dir = System.IO.Path.GetDirectoryName(targetPath);
                if (dir != null) Process.Start(dir);
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
            return Result.Succeeded;
        }
    }
}
