/*
 * Reads grounding inputs for a ground-resistance calculation from the open Revit model and can
 * draw the result as a drafting view with a filled-in parameter table. The constructor sets
 * default coefficient texts on a RaschetZazemleniaModel and then starts a Revit task that scans
 * the model. Qualifying ducts supply strip length, width and depth, and qualifying security-device
 * instances supply rod count, length, depth and diameter. Apply runs the model's Calc methods in
 * sequence and writes each result back to RZM. When asked, it creates a drafting view, places six
 * annotation families through PlaceAnnotation and copies RZM values into the placed table's
 * parameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using LightningProtection.Views;
using RevitAsync.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LightningProtection.Views
{
    /// <summary>
    /// View-side data context that owns one RaschetZazemleniaModel, fills it from the model in the
    /// background and turns it into results and an annotated drafting view.
    /// </summary>
    public class View_РасчетЗаземления_DC : INotifyPropertyChanged
    {
        #region member INotifyPropertyChanged
        private RaschetZazemleniaModel _rzm;
        /// <summary>
        /// Only replacing the whole model raises PropertyChanged here; changes to fields inside RZM
        /// are not signalled by this class.
        /// </summary>
        public RaschetZazemleniaModel RZM
        {
            get { return _rzm; }
            set
            {
                _rzm = value;
                OnPropertyChanged(nameof(RZM));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        #endregion

        // my RevitTask with scope
        private IRevitTask ScopedRevitTask { get; }
        /// <summary>
        /// The default resistivity and coefficient texts use a comma as the decimal separator; they
        /// are set before the scan starts, so they exist even if the scan fails.
        /// </summary>
        public View_РасчетЗаземления_DC()
        {
            ScopedRevitTask = new RevitAsync.RevitTask();
            try
            {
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
                // The task is not awaited, so the constructor returns before the scan finishes and
                // the measured RZM fields are filled in later on Revit's side.
                _ = RevitAsync.RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // All three start at zero, so with no matching conductors b, L2 and h2
                        // come out as "0"; depthMin only moves when a lower, negative Z is found.
                        double widthTotal = 0;
                        double heightMax = 0;
                        double depthMin = 0;

                        var ploskiProvodniki = new List<Duct>();

                        // получаем все плоские проводники
                        var ducts = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                                                .OfCategory(BuiltInCategory.OST_DuctCurves)
                                                .WhereElementIsNotElementType()
                                                .ToElements();

                        // цикл по всем проводникам
                        if (ducts != null && ducts.Count > 0)
                        {
                            foreach (var el in ducts)
                            {
                                var duct = el as Duct;
                                if (duct is not null)
                                {
                                    var ductType = duct.DuctType;
                                    var typeName = ductType.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString() ?? "";

                                    // The grounding flag is read through a shared-parameter GUID
                                    // and counts only when it equals 1; a missing parameter reads
                                    // as 0 and excludes the duct.
                                    int raschet = duct.get_Parameter(FOP_.Расчет_заземления.Guid)?.AsInteger() ?? 0;
                                    bool raschetBool = false;
                                    if (raschet == 1) raschetBool = true;
                                    // A duct qualifies only when its type description matches the
                                    // fixed string exactly and the flag is set.
                                    if (typeName.Equals("Плоский проводник")
                                        & raschetBool == true)
                                    {
                                        var locationCurve = duct.Location as LocationCurve;

                                        var line = locationCurve?.Curve as Line;
                                        double z1 = line?.GetEndPoint(0).Z ?? 0;
                                        double z2 = line?.GetEndPoint(1).Z ?? 0;
                                        // Only conductors with both ends below Z = 0 in model
                                        // coordinates are counted; a location curve that is not a
                                        // Line reads as Z 0 at both ends and is skipped.
                                        if (z1 < 0 && z2 < 0)
                                        {
                                            // Revit's internal length is in feet; the lengths of
                                            // all qualifying conductors are summed into
                                            // widthTotal.
                                            double length2 = duct.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH)?.AsDouble() ?? 0;
                                            widthTotal = widthTotal + length2;
                                            ploskiProvodniki.Add(duct);

                                            // Keeps the lowest endpoint seen, e.g. ends at -1.5 ft
                                            // and -2.0 ft set depthMin to -2.0 ft unless a lower
                                            // one was found earlier.
                                            double min = Math.Min(z1, z2);
                                            if (min < depthMin) depthMin = min;


                                            double ductHeight = ductType.LookupParameter("ADSK_Размер_Высота")?.AsDouble() ?? 0;
                                            AppMain.LoggerShow("height: " + ductHeight.ToString());

                                            double ductWidth = ductType.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 0;
                                            AppMain.LoggerShow("width: " + ductWidth.ToString());

                                            double ductDiameter = ductType.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 0;    // диаметр инженерника
                                            AppMain.LoggerShow("diameter: " + ductDiameter.ToString());
                                            // heightMax takes the larger of the type's height and
                                            // width parameters for the duct being processed in
                                            // this iteration.
                                            heightMax = Math.Max(ductHeight, ductWidth);
                                            AppMain.LoggerShow("shirina: " + (DoubleIntExtension.FeetToDoubleMM(heightMax) / 1000).ToString());

                                        }

                                        locationCurve = null;
                                        line = null;
                                    }
                                    ductType = null;
                                    typeName = null;
                                }
                                duct = null;
                            }
                        }

                        // Feet are converted to millimetres and divided by 1000 to give metres: a
                        // value of 0.131 ft is about 40 mm, so "0.04" is written, formatted with
                        // the current culture's ToString.
                        RZM.b_text = (DoubleIntExtension.FeetToDoubleMM(heightMax) / 1000).ToString();

                        RZM.L2_text = (DoubleIntExtension.FeetToDoubleMM(widthTotal) / 1000).ToString();
                        // Depth is stored as a positive number by taking the absolute value of the
                        // lowest Z.
                        RZM.h2_text = (DoubleIntExtension.FeetToDoubleMM(Math.Abs(depthMin)) / 1000).ToString();
                        AppMain.LoggerShow("ploskiProvodniki: " + ploskiProvodniki.Count().ToString());
                        AppMain.LoggerShow("dc.RZM.b_text: " + RZM.b_text);
                        AppMain.LoggerShow("dc.RZM.L2_text: " + RZM.L2_text);

                        var zazemlitelu = new List<FamilyInstance>();

                        double zazemlitelLength = 0;
                        double zazemlitelDepth = 0;
                        double zazemlitelDiameter = 0;

                        // Grounding rods are searched among security-device instances, which are
                        // filtered by their type description further down.
                        var families = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                                .OfCategory(BuiltInCategory.OST_SecurityDevices)
                                .WhereElementIsNotElementType()
                                .ToElements();
                        if (families != null && families.Count > 0)
                        {
                            foreach (var el in families)
                            {
                                var famInsta = el as FamilyInstance;
                                if (famInsta is not null)
                                {
                                    var famSymbol = famInsta.Symbol;
                                    var famSymbName = famSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString() ?? "";

                                    // The instance's length parameter is preferred; if it is
                                    // missing or zero, the type's length is used instead.
                                    double length = famInsta.LookupParameter("ADSK_Размер_Длина")?.AsDouble() ?? 0;
                                    if (length == 0) length = famSymbol.LookupParameter("ADSK_Размер_Длина")?.AsDouble() ?? 0;
                                    double diameter = famSymbol.LookupParameter("ADSK_Размер_Диаметр")?.AsDouble() ?? 0;
                                    double radius = famSymbol.LookupParameter("ADSK_Размер_Ширина")?.AsDouble() ?? 0;
                                    // Only instances whose type description matches the fixed rod
                                    // string are counted.
                                    if (famSymbName.Equals("Стержень заземления"))
                                    {
                                        var location = famInsta.Location as LocationPoint;
                                        double z1 = location?.Point.Z ?? 0;

                                        // Rods with zero length are not added to the count, but
                                        // their width and diameter still feed zazemlitelDiameter
                                        // below.
                                        if (length > 0)
                                        {
                                            zazemlitelu.Add(famInsta);
                                            // The depth follows the longest rod only; it is its
                                            // placement Z minus half its length. For example, Z =
                                            // -3 ft with length 8 ft gives -7 ft. When two rods
                                            // are equally long, the first one seen is kept.
                                            if (length > zazemlitelLength)
                                            {
                                                zazemlitelLength = length;
                                                zazemlitelDepth = z1 - zazemlitelLength / 2;
                                            }
                                        }
                                        // The diameter is the largest of every matching type's
                                        // width and diameter values across all rods.
                                        if (radius > zazemlitelDiameter)
                                        {
                                            zazemlitelDiameter = radius;
                                        }
                                        if (diameter > zazemlitelDiameter)
                                        {
                                            zazemlitelDiameter = diameter;
                                        }

                                        location = null;
                                    }
                                    famSymbol = null;
                                    famSymbName = null;
                                }

                                famInsta = null;
                            }
                        }

                        // n is the number of rods with a positive length; L1, h1 and D use the
                        // same feet-to-metres conversion as the strip values.
                        RZM.n_text = zazemlitelu.Count().ToString();
                        RZM.L1_text = (DoubleIntExtension.FeetToDoubleMM(zazemlitelLength) / 1000).ToString();
                        RZM.h1_text = (DoubleIntExtension.FeetToDoubleMM(Math.Abs(zazemlitelDepth)) / 1000).ToString();
                        RZM.D_text = (DoubleIntExtension.FeetToDoubleMM(zazemlitelDiameter) / 1000).ToString();
                        AppMain.LoggerShow("dc.RZM.n_text: " + RZM.n_text);
                        AppMain.LoggerShow("dc.RZM.L1_text: " + RZM.L1_text);

                        ploskiProvodniki = null;
                        ducts = null;

                        zazemlitelu = null;
                        families = null;
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }


        /// <summary>
        /// async void, so callers cannot await it; the calculation part runs synchronously before
        /// the first await.
        /// </summary>
        public async void Apply(bool createView)
        {
            // Without a model there is nothing to calculate, and the method returns before any
            // Calc call or view creation.
            if (RZM == null) return;

            // Each Calc result is written back to its text field before the next Calc runs, in the
            // order Ro, R1, R1z, R2, R2z, R.
            var Ro = RZM.CalcRo(out string errors_Ro);
            RZM.Ro_text = Ro.ToString();

            var R1 = RZM.CalcR1(out string errors_R1);
            RZM.R1_text = R1.ToString();

            var R1z = RZM.CalcR1z(out string errors_R1z);
            RZM.R1z_text = R1z.ToString();

            var R2 = RZM.CalcR2(out string errors_R2);
            RZM.R2_text = R2.ToString();

            var R2z = RZM.CalcR2z(out string errors_R2z);
            RZM.R2z_text = R2z.ToString();

            var R = RZM.CalcR(out string errors_R);
            RZM.R_text = R.ToString();

            // Only the error text from CalcR is shown and logged; the other error outputs are not
            // used.
            if (!string.IsNullOrEmpty(errors_R)) AppMain.ShowInformView(errors_R);

            if (!string.IsNullOrEmpty(errors_R)) AppMain.LoggerShow(errors_R);

            if (createView)
            {
                await RevitAsync.RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        ViewDrafting draftView = null;

                        var doc = uiapp.ActiveUIDocument.Document;

                        // The view is created in its own transaction, which is committed before
                        // the annotations are placed, so they are added to a view that already
                        // exists in the document.
                        using (Transaction tr = new Transaction(doc, "создать новый вид"))
                        {
                            tr.Start();
                            try
                            {
                                var ViewTypes = new FilteredElementCollector(doc)
                                    .OfClass(typeof(ViewFamilyType))
                                    .Cast<ViewFamilyType>();
                                // Takes the first drafting view family type the collector returns.
                                var counturVertikali2 = ViewTypes.FirstOrDefault(q => q.ViewFamily == ViewFamily.Drafting);

                                draftView = ViewDrafting.Create(doc, counturVertikali2.Id);
                                draftView.DetailLevel = ViewDetailLevel.Fine;
                                draftView.Discipline = ViewDiscipline.Coordination;
                                draftView.DisplayStyle = DisplayStyle.HLR;
                                // Scale 100 means 1:100 for the new view.
                                draftView.Scale = 100;

                                tr.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                // Rollback is attempted only when Start succeeded, so a failure in
                                // Start itself does not throw a second time here.
                                if (tr.HasStarted())
                                {
                                    tr.RollBack();
                                }
                            }
                        }
                        // The active view is switched only after the creating transaction has
                        // finished.
                        uiapp.ActiveUIDocument.ActiveView = draftView;
                        // Each annotation runs its own transaction inside PlaceAnnotation; the
                        // positions are fixed offsets in millimetres, converted to feet with
                        // MMIntoFeet, with the first family placed at the view origin.
                        var drawning =          PlaceAnnotation(doc, AppMain.TA_Чертежик,                   draftView, new XYZ(0, 0, 0));
                        var parameters =        PlaceAnnotation(doc, AppMain.TA_ЛегендаСПараметрами,        draftView, new XYZ(0, -12450.MMIntoFeet(), 0));
                        var kiVert =            PlaceAnnotation(doc, AppMain.TA_КоэффициентыВертикальные,   draftView, new XYZ(37216.MMIntoFeet(), - 1060.MMIntoFeet(), 0));
                        var kiHor =             PlaceAnnotation(doc, AppMain.TA_КоэффициентыГоризонтальные, draftView, new XYZ(13500.MMIntoFeet(), -27200.MMIntoFeet(), 0));
                        var soprGrunta =        PlaceAnnotation(doc, AppMain.TA_СопротивленияГрунтов,       draftView, new XYZ(39953.MMIntoFeet(), -11730.MMIntoFeet(), 0));
                        var table =             PlaceAnnotation(doc, AppMain.TA_Табличка,                   draftView, new XYZ(26870.MMIntoFeet(), -24660.MMIntoFeet(), 0));

                        // The table is written in a separate transaction after all six placements
                        // have been committed.
                        using (Transaction tr = new Transaction(doc, "записать рараметры в табличку"))
                        {
                            tr.Start();
                            try
                            {
                                // Each Set is null-conditional, so a parameter name that the table
                                // family lacks is skipped without error; the values are strings
                                // taken from RZM's text properties.
                                table.LookupParameter("p1")?.Set(RZM.ro1_text2);
                                table.LookupParameter("p2")?.Set(RZM.ro2_text2);

                                table.LookupParameter("Rз")?.Set(RZM.R_text);

                                table.LookupParameter("n")?.Set(RZM.n_text);
                                table.LookupParameter("t")?.Set(RZM.h1_text2);
                                table.LookupParameter("b")?.Set(RZM.b_text2);
                                table.LookupParameter("d")?.Set(RZM.D_text2);
                                table.LookupParameter("h1")?.Set(RZM.H_text2);
                                table.LookupParameter("h2")?.Set(RZM.h2_text2);

                                table.LookupParameter("kв")?.Set(RZM.k1_text2);
                                table.LookupParameter("kг")?.Set(RZM.k2_text2);

                                table.LookupParameter("kив")?.Set(RZM.kv_text2);
                                table.LookupParameter("kиг")?.Set(RZM.kg_text2);

                                table.LookupParameter("lв")?.Set(RZM.L1_text2);
                                table.LookupParameter("lг")?.Set(RZM.L2_text2);

                                table.LookupParameter("Rв")?.Set(RZM.R1_text2);
                                table.LookupParameter("Rзв")?.Set(RZM.R1z_text2);

                                table.LookupParameter("Rг")?.Set(RZM.R2_text2);
                                table.LookupParameter("Rэг")?.Set(RZM.R2z_text2);

                                table.LookupParameter("rэкв")?.Set(RZM.Ro_text2);

                                tr.Commit();
                            }
                            catch (Exception ex)
                            {
                                AppMain.LoggerShow(ex.ToString());
                                if (tr.HasStarted())
                                {
                                    tr.RollBack();
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }


        }

        /// <summary>
        /// Finds or loads a generic-annotation family by exact name, takes its first symbol type
        /// and places one instance in the given view at the point; returns null on failure.
        /// </summary>
        private AnnotationSymbol PlaceAnnotation(Document doc, string familyName, ViewDrafting draftView, XYZ point)
        {
            AnnotationSymbolType annotationSymbolType = null;
            try
            {
                var annotationFamily = new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(f => f.FamilyCategoryId.GetValue() == (long)BuiltInCategory.OST_GenericAnnotation)
                .Where(s => s.Name.Equals(familyName))
                .ToList();
                // ToList never returns null, so in practice this branch runs when no family with
                // that name is loaded in the document.
                if (annotationFamily == null || annotationFamily.Count() == 0)
                {
                    try
                    {
                        // The family file is expected at the families folder joined with the
                        // family name plus ".rfa".
                        string filePath = Path.Combine(AppMain.RevitFamiliesFolderPath, familyName + ".rfa");
                        var result = JtLibrary.LoadFamily(doc, familyName, filePath);
                        // The info message and the symbol lookup happen only when loading returned
                        // a family; otherwise annotationSymbolType stays null.
                        if (result != null)
                        {
                            AppMain.ShowInformView("Добавлено " + familyName);
                            annotationSymbolType = doc.GetElement(
                                result.GetFamilySymbolIds().First()) as AnnotationSymbolType;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                }
                else
                {
                    // When several families match, the first one is used, along with the first
                    // symbol id it reports.
                    annotationSymbolType = doc.GetElement(
                        annotationFamily.FirstOrDefault().GetFamilySymbolIds().First()) as AnnotationSymbolType;
                }

                FamilyInstance annotation = null;
                using (Transaction tr = new Transaction(doc, "create new annotation"))
                {
                    tr.Start();
                    try
                    {
                        // A family symbol has to be active before an instance can be created from
                        // it; when no symbol type was found, this line throws and the catch rolls
                        // the transaction back.
                        if (!annotationSymbolType.IsActive) annotationSymbolType.Activate();
                        // Passing the view creates a view-specific instance placed in the drafting
                        // view.
                        annotation = doc.Create.NewFamilyInstance(point, annotationSymbolType, draftView);
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On failure nothing from this placement is kept, and annotation stays
                        // null.
                        tr.RollBack();
                        AppMain.LoggerShow(ex.ToString());
                    }
                }
                // The `as` cast yields null when creation failed or the instance is not an
                // AnnotationSymbol, so callers must handle null.
                return annotation as AnnotationSymbol;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
                return null;
            }
        }

    }
}
