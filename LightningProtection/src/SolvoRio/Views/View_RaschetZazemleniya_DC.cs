/*
 * Collects grounding-system inputs from the active Revit model into a RaschetZazemleniaModel, runs
 * its calculations and can lay the results out on a new drafting view. The constructor sets fixed
 * coefficient texts and queues a model scan. The scan sums buried flat-conductor ducts and
 * measures grounding-rod family instances, writing lengths, widths, depths and counts into the
 * model's text properties. Apply calls the model's calculation methods in sequence and stores each
 * result as text. When asked, it also creates a drafting view, places six annotation families on
 * it through PlaceAnnotation and copies the model's values into the parameters of the last one.
 * Failures inside the Revit callbacks are caught and logged.
 */
#region Пространства имен

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using SolvoRio.ViewModels;

using RevitAsync;
using RevitAsync.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

#endregion

namespace SolvoRio.Views
{
    public class View_РасчетЗаземления_DC : INotifyPropertyChanged
    {
        private RaschetZazemleniaModel _rzm;
        /// <summary>
        /// PropertyChanged is raised only when RZM itself is replaced; changes to the model's own
        /// text properties are not announced by this class.
        /// </summary>
        public RaschetZazemleniaModel RZM
        {
            get
            {
                return _rzm;
            }
            set
            {
                _rzm = value;
                OnPropertyChanged(nameof(RZM));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling member when it is omitted; the RZM setter
        /// passes nameof(RZM) explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private IRevitTask ScopedRevitTask { get; }
        /// <summary>
        /// Конструктор
        /// </summary>
        public View_РасчетЗаземления_DC()
        {
            ScopedRevitTask = new RevitTask();
            try
            {
                // Starting values for the soil resistivities and coefficients, kept as text with a
                // comma as the decimal separator.
                RZM = new RaschetZazemleniaModel()
                {
                    ro1_text = "50",
                    ro2_text = "100",
                    k1_text = "1,3",
                    k2_text = "2,5",
                    H_text = "2",
                    kv_text = "0,44",
                    kg_text = "0,21"
                };
                // RunAsync queues the lambda for Revit's API context, so the constructor returns
                // before the scan runs and the measured fields of RZM are filled in later; the
                // outer try only covers queuing.
                RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // ploskiMinZ starts at 0 and only moves down, so it ends as the lowest end
                        // point among accepted ducts, or 0 if none is accepted.
                        double ploskiLength = 0;
                        double ploskiWidth = 0;
                        double ploskiMinZ = 0;
                        var ploskiProvodniki = new List<Duct>();
                        IList<Element> ducts = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                            .OfCategory(BuiltInCategory.OST_DuctCurves)
                            .WhereElementIsNotElementType()
                            .ToElements();
                        if (ducts != null && ducts.Count > 0)
                        {
                            foreach (Element el in ducts)
                            {
                                if (el is Duct duct)
                                {
                                    DuctType ductType = duct.DuctType;
                                    string typeComments = ductType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString() ?? "";
                                    // Shared parameter looked up by GUID; a missing parameter
                                    // reads as 0, and only the value 1 counts as in ground.
                                    Parameter groundParam = duct.get_Parameter(new Guid("559c2898-eb6a-4279-ae24-355e8f12f5f1"));
                                    int groundValue = groundParam == null ? 0 : groundParam.AsInteger();
                                    bool inGround = groundValue == 1;
                                    // A duct qualifies only when its type comment is exactly this
                                    // text and the ground flag is set.
                                    if (typeComments.Equals("Плоский проводник") & inGround)
                                    {
                                        // For a curve that is not a Line, line is null, both Z
                                        // values become 0 and the depth check below rejects the
                                        // duct.
                                        Line line = (duct.Location as LocationCurve)?.Curve as Line;
                                        double z0 = line?.GetEndPoint(0).Z ?? 0;
                                        double z1 = line == null ? 0 : line.GetEndPoint(1).Z;
                                        // Only ducts lying wholly below Z = 0 count, and each adds
                                        // its length to the total. Example: ends at -2.5 and -3.0
                                        // give minZ -3.0, which replaces ploskiMinZ if lower.
                                        if (z0 < 0 && z1 < 0)
                                        {
                                            double length = duct.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH)?.AsDouble() ?? 0;
                                            ploskiLength += length;
                                            ploskiProvodniki.Add(duct);
                                            double minZ = Math.Min(z0, z1);
                                            if (minZ < ploskiMinZ)
                                                ploskiMinZ = minZ;
                                            double height = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 0;
                                            AppMain.LoggerShow("height: " + height.ToString());
                                            double width = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 0;
                                            AppMain.LoggerShow("width: " + width.ToString());
                                            double diameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 0;
                                            AppMain.LoggerShow("diameter: " + diameter.ToString());
                                            // ploskiWidth is overwritten for each accepted duct
                                            // rather than compared, so the reported width comes
                                            // from the last one in collector order: the larger of
                                            // its type's height and width. The diameter is only
                                            // logged.
                                            ploskiWidth = Math.Max(height, width);
                                            AppMain.LoggerShow("shirina: " + (DoubleIntExtension.FeetToDoubleMM(ploskiWidth) / 1000).ToString());
                                        }
                                    }
                                }
                            }
                        }
                        // Values in Revit's internal feet pass through FeetToDoubleMM and are then
                        // divided by 1000 before being stored as text; the depth uses the absolute
                        // value of the negative minimum Z.
                        RZM.b_text = (DoubleIntExtension.FeetToDoubleMM(ploskiWidth) / 1000).ToString();
                        RZM.L2_text = (DoubleIntExtension.FeetToDoubleMM(ploskiLength) / 1000).ToString();
                        RZM.h2_text = (DoubleIntExtension.FeetToDoubleMM(Math.Abs(ploskiMinZ)) / 1000).ToString();
                        AppMain.LoggerShow("ploskiProvodniki: " + ploskiProvodniki.Count().ToString());
                        AppMain.LoggerShow("dc.RZM.b_text: " + RZM.b_text);
                        AppMain.LoggerShow("dc.RZM.L2_text: " + RZM.L2_text);

                        var sterzhni = new List<FamilyInstance>();
                        double maxLength = 0;
                        double depth = 0;
                        double maxDiameter = 0;
                        IList<Element> devices = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                            .OfCategory(BuiltInCategory.OST_SecurityDevices)
                            .WhereElementIsNotElementType()
                            .ToElements();
                        if (devices != null && devices.Count > 0)
                        {
                            foreach (Element el in devices)
                            {
                                if (el is FamilyInstance fi)
                                {
                                    FamilySymbol symbol = fi.Symbol;
                                    string typeComments = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.AsString() ?? "";
                                    // The instance value wins, and the type value is used only
                                    // when the instance value is missing or zero.
                                    double length = fi.LookupParameter("ADSK_Размер_Длина")?.AsDouble() ?? 0;
                                    if (length == 0)
                                        length = symbol.LookupParameter("ADSK_Размер_Длина")?.AsDouble() ?? 0;
                                    double diameter = symbol.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 0;
                                    double width = symbol.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 0;
                                    // Only family instances whose type comment is exactly this
                                    // text are treated as rods.
                                    if (typeComments.Equals("Стержень заземления"))
                                    {
                                        double z = (fi.Location as LocationPoint)?.Point.Z ?? 0;
                                        // Rods with zero length are not counted in n and cannot
                                        // set depth, but they still contribute to maxDiameter
                                        // below.
                                        if (length > 0)
                                        {
                                            sterzhni.Add(fi);
                                            // depth follows the strictly longest rod: its
                                            // insertion Z minus half its length. Example: rods of
                                            // length 3 at Z -1 and length 5 at Z -2 end with
                                            // maxLength 5 and depth -2 - 2.5 = -4.5; a later rod
                                            // of equal length leaves it unchanged.
                                            if (length > maxLength)
                                            {
                                                maxLength = length;
                                                depth = z - maxLength / 2;
                                            }
                                        }
                                        // maxDiameter takes the largest type width or type
                                        // diameter over all matching rods.
                                        if (width > maxDiameter)
                                            maxDiameter = width;
                                        if (diameter > maxDiameter)
                                            maxDiameter = diameter;
                                    }
                                }
                            }
                        }
                        // n is the number of rods with positive length; L1, h1 and D use the same
                        // conversion as the duct values.
                        RZM.n_text = sterzhni.Count().ToString();
                        RZM.L1_text = (DoubleIntExtension.FeetToDoubleMM(maxLength) / 1000).ToString();
                        RZM.h1_text = (DoubleIntExtension.FeetToDoubleMM(Math.Abs(depth)) / 1000).ToString();
                        RZM.D_text = (DoubleIntExtension.FeetToDoubleMM(maxDiameter) / 1000).ToString();
                        AppMain.LoggerShow("dc.RZM.n_text: " + RZM.n_text);
                        AppMain.LoggerShow("dc.RZM.L1_text: " + RZM.L1_text);
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }
            catch(Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }
        /// <summary>
        /// Recomputes every result from RZM's current texts and then optionally builds the drawing;
        /// returns at once if RZM is null.
        /// </summary>
        public void Apply(bool createView)
        {
            if (RZM is null)
            {
                return;
            }
            // The calculations run in this fixed order and each result is saved as text. The out
            // strings of the first five calls are discarded, and only r from CalcR is shown and
            // logged.
            RZM.Ro_text = RZM.CalcRo(out string ro).ToString();
            RZM.R1_text = RZM.CalcR1(out string r1).ToString();
            RZM.R1z_text = RZM.CalcR1z(out string r1z).ToString();
            RZM.R2_text = RZM.CalcR2(out string r2).ToString();
            RZM.R2z_text = RZM.CalcR2z(out string r2z).ToString();
            RZM.R_text = RZM.CalcR(out string r).ToString();
            if (!string.IsNullOrEmpty(r))
                AppMain.ShowInformView(r);
            if (!string.IsNullOrEmpty(r))
                AppMain.LoggerShow(r);
            // View creation is queued to Revit's context, so Apply returns before the drawing
            // exists.
            if (createView)
            {
                RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        Document doc = uiapp.ActiveUIDocument.Document;
                        ViewDrafting draftView = null;
                        // The view is created in its own transaction, which is committed even when
                        // the inner try has logged an error.
                        using (Transaction ta = new Transaction(doc, "создать новый вид"))
                        {
                            ta.Start();
                            try
                            {
                                // Используем класс ViewFamilyType
                                ViewFamilyType draftingViewFamilyType = new FilteredElementCollector(doc)
                                .OfClass(typeof(ViewFamilyType))
                                .Cast<ViewFamilyType>()
                                .FirstOrDefault(q => q.ViewFamily == ViewFamily.Drafting);

                                draftView = ViewDrafting.Create(doc, draftingViewFamilyType.Id);
                                draftView.DetailLevel = ViewDetailLevel.Fine;
                                draftView.Discipline = ViewDiscipline.Coordination;
                                draftView.DisplayStyle = DisplayStyle.HLR;
                                draftView.Scale = 100;
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                            }
                            ta.Commit();
                        }
                        // The active view is set only after the transaction has closed, because
                        // Revit does not allow the active view to change while a transaction is
                        // open.
                        uiapp.ActiveUIDocument.ActiveView = draftView;
                        // Each PlaceAnnotation call opens its own transaction; the offsets from
                        // the origin are converted with MMIntoFeet.
                        PlaceAnnotation(doc, AppMain.TA_Чертежик, draftView, new XYZ(0, 0, 0));
                        PlaceAnnotation(doc, AppMain.TA_ЛегендаСПараметрами, draftView, new XYZ(0, -DoubleIntExtension.MMIntoFeet(12450), 0));
                        PlaceAnnotation(doc, AppMain.TA_КоэффициентыВертикальные, draftView, new XYZ(DoubleIntExtension.MMIntoFeet(37216), -DoubleIntExtension.MMIntoFeet(1060), 0));
                        PlaceAnnotation(doc, AppMain.TA_КоэффициентыГоризонтальные, draftView, new XYZ(DoubleIntExtension.MMIntoFeet(13500), -DoubleIntExtension.MMIntoFeet(27200), 0));
                        PlaceAnnotation(doc, AppMain.TA_СопротивленияГрунтов, draftView, new XYZ(DoubleIntExtension.MMIntoFeet(39953), -DoubleIntExtension.MMIntoFeet(11730), 0));
                        // Only this placed instance is kept, because its parameters receive the
                        // computed values.
                        var fi = PlaceAnnotation(doc, AppMain.TA_Табличка, draftView, new XYZ(DoubleIntExtension.MMIntoFeet(26870), -DoubleIntExtension.MMIntoFeet(24660), 0));
                        // The parameter writes need their own transaction; the using declaration
                        // disposes it when the lambda ends.
                        using var tr = new Transaction(doc, "записать рараметры в табличку");
                        tr.Start();
                        try
                        {
                            // Each named parameter is set only if the family has it. Most take the
                            // _text2 variants of the model's texts, while Rз and n take R_text and
                            // n_text directly.
                            fi.LookupParameter("p1")?.Set(RZM.ro1_text2);
                            fi.LookupParameter("p2")?.Set(RZM.ro2_text2);
                            fi.LookupParameter("Rз")?.Set(RZM.R_text);
                            fi.LookupParameter("n")?.Set(RZM.n_text);
                            fi.LookupParameter("t")?.Set(RZM.h1_text2);
                            fi.LookupParameter("b")?.Set(RZM.b_text2);
                            fi.LookupParameter("d")?.Set(RZM.D_text2);
                            fi.LookupParameter("h1")?.Set(RZM.H_text2);
                            fi.LookupParameter("h2")?.Set(RZM.h2_text2);
                            fi.LookupParameter("kв")?.Set(RZM.k1_text2);
                            fi.LookupParameter("kг")?.Set(RZM.k2_text2);
                            fi.LookupParameter("kив")?.Set(RZM.kv_text2);
                            fi.LookupParameter("kиг")?.Set(RZM.kg_text2);
                            fi.LookupParameter("lв")?.Set(RZM.L1_text2);
                            fi.LookupParameter("lг")?.Set(RZM.L2_text2);
                            fi.LookupParameter("Rв")?.Set(RZM.R1_text2);
                            fi.LookupParameter("Rзв")?.Set(RZM.R1z_text2);
                            fi.LookupParameter("Rг")?.Set(RZM.R2_text2);
                            fi.LookupParameter("Rэг")?.Set(RZM.R2z_text2);
                            fi.LookupParameter("rэкв")?.Set(RZM.Ro_text2);
                        }
                        catch (Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        // The commit runs even when a Set threw, keeping any writes made before
                        // the failure.
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Finds or loads a Generic Annotation family by exact name, places its first type at point
        /// in draftView and returns the new instance, or null on any failure.
        /// </summary>
        private AnnotationSymbol PlaceAnnotation(Document doc, string familyName, ViewDrafting draftView, XYZ point)
        {
            AnnotationSymbolType annotationSymbolType = null;
            try
            {
                var families = new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(f => f.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_GenericAnnotation)
                .Where(s => s.Name.Equals(familyName))
                .ToList();
                // When no family of that name is in the document, it is loaded from a .rfa file of
                // the same name in RevitFamiliesFolderPath, and the user is told it was added.
                if (families is null || families.Count() == 0)
                {
                    try
                    {
                        string rfa = Path.Combine(AppMain.RevitFamiliesFolderPath, $"{familyName}.rfa");
                        var fam = JtLibrary.LoadFamily(doc, familyName, rfa);
                        if (fam != null)
                        {
                            AppMain.ShowInformView($"Добавлено {familyName}");
                            annotationSymbolType = doc.GetElement(fam.GetFamilySymbolIds().First()) as AnnotationSymbolType;
                        }
                    }
                    catch (Exception e)
                    {
                        AppMain.LoggerShow(e.ToString());
                    }
                }
                else
                    annotationSymbolType = doc.GetElement(families.FirstOrDefault().GetFamilySymbolIds().First()) as AnnotationSymbolType;
                FamilyInstance fi = null;
                // Placement opens its own transaction, so the caller must not hold one open at
                // this point.
                using (var tr = new Transaction(doc, $"create new annotation"))
                {
                    tr.Start();
                    try
                    {
                        // A family type must be active before instances of it can be placed;
                        // activation changes the document, so it happens inside the transaction.
                        if (!annotationSymbolType.IsActive)
                            annotationSymbolType.Activate();
                        fi = doc.Create.NewFamilyInstance(point,
                        annotationSymbolType,
                        draftView);
                        tr.Commit();
                    }
                    catch (Exception e)
                    {
                        // On failure the placement is rolled back and fi stays null.
                        tr.RollBack();
                        AppMain.LoggerShow(e.ToString());
                    }
                }
                // The placed instance is returned as an AnnotationSymbol; a null fi falls through
                // to return null.
                if (fi is not null)
                    return fi as AnnotationSymbol;
            }
            catch (Exception e)
            {
                AppMain.LoggerShow(e.ToString());
            }
            return null;
        }
    }
}
