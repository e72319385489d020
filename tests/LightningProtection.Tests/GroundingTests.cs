/*
 * Builds a ground with marked and unmarked strips and three rods. It opens the grounding window's
 * data context and checks the inputs it reads from the model. It enters two soil resistivities and
 * recomputes the resistances with the same formulas to compare the two-decimal text. It then adds
 * the six annotation families and checks the drafting table that is drawn. Finally it shows that a
 * zero diameter is reported as an error.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LightningProtection.Views;
using Xunit;

namespace LightningProtection.Tests
{
    public class GroundingTests
    {
        /// <summary>
        /// Converts metres to feet, the internal unit; for example Ft(3) = 3 / 0.3048 ≈ 9.84 ft.
        /// </summary>
        private static double Ft(double metres) => metres / 0.3048;

        [Fact]
        public void The_grounding_window_reads_the_strips_and_rods_computes_the_resistances_and_draws_the_table()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under ru-RU the expected texts use a decimal comma, as in "0,040"; the finally block
            // restores the culture the test found.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var doc = new Document();
                var strip = doc.Add(new DuctType { Name = "Полоса 40x4" });
                var rods = doc.Add(new Family { Name = "Стержень", FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_SecurityDevices) });
                var rod = doc.Add(new FamilySymbol(rods));
                Host.Change(doc, () =>
                {
                    strip.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set("Плоский проводник");
                    // A strip 0.04 m wide, which is read back as b_text "0,040".
                    strip.AddParameter("ADSK_Размер_Ширина").Set(Ft(0.04));
                    strip.AddParameter("ADSK_Размер_Высота").Set(Ft(0.004));
                    // In the ground and marked: 10 m at 0.5 m and 6 m at 0.7 m; unmarked or above the ground: left out.
                    foreach (var (a, b, marked) in new[] { (new XYZ(0, 0, -0.5), new XYZ(10, 0, -0.5), 1), (new XYZ(10, 0, -0.7), new XYZ(10, 6, -0.7), 1),
                                                           (new XYZ(0, 5, -0.5), new XYZ(10, 5, -0.5), 0), (new XYZ(0, 0, 1), new XYZ(5, 0, 1), 1) })
                        Duct.Create(doc, ElementId.InvalidElementId, strip.Id, ElementId.InvalidElementId, a * Ft(1), b * Ft(1))
                            .AddParameter("Расчет заземления", FOP_.Расчет_заземления.Guid).Set(marked);
                    rod.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set("Стержень заземления");
                    rod.AddParameter("ADSK_Размер_Длина").Set(Ft(3));
                    rod.AddParameter("ADSK_Размер_Диаметр").Set(Ft(0.016));
                });
                // Three rods at x = 0, 5 and 10 m, each with its origin 2.5 m below zero, so
                // n_text is "3".
                for (int i = 0; i < 3; i++)
                    doc.Add(new FamilyInstance(rod) { Transform = new Transform { Origin = new XYZ(Ft(5 * i), 0, Ft(-2.5)) } });
                var uiapp = Host.Open(doc);

                var dc = new View_РасчетЗаземления_DC();
                var model = dc.RZM;
                // L2 = 10 + 6 = 16 m from the two marked strips in the ground, and h2 is the
                // deeper of their depths, 0.7 m.
                Assert.Equal(("0,040", "16,00", "0,70"), (model.b_text, model.L2_text, model.h2_text));
                // h1 = 2.5 + 3 / 2 = 4.00 m, the depth of a rod's midpoint.
                Assert.Equal(("3", "3,00", "4,00", "0,016"), (model.n_text, model.L1_text, model.h1_text, model.D_text));

                model.ro1_text = "100";
                model.ro2_text = "40";
                dc.Apply(false);

                // The coefficients k1, k2, H, kv and kg are the values the model is expected to
                // apply to these inputs.
                double ro1 = 100, ro2 = 40, k1 = 1.3, k2 = 2.5, H = 2, kv = 0.44, kg = 0.21, L1 = 3, L2 = 16, h1 = 4, h2 = 0.7, D = 0.016, b = 0.04, n = 3;
                // Trace: 100·1.3·40·3 / (130·(3 − 2 + 0.7) + 40·(2 − 0.7)) = 15600 / 273 ≈ 57.14.
                double Ro = ro1 * k1 * ro2 * L1 / (ro1 * k1 * (L1 - H + h2) + ro2 * (H - h2));
                double R1 = Ro / (2 * Math.PI * L1) * (Math.Log(2 * L1 / D) + Math.Log((4 * h1 + L1) / (4 * h1 - L1)) / 2);
                double R2 = Ro / (2 * Math.PI * k2 * L2) * Math.Log(L2 * L2 / (b * h2));
                // The rods share the current by n·kv = 3·0.44 = 1.32, the strip by kg, and R
                // combines the two in parallel.
                double R1z = R1 / (n * kv), R2z = R2 / kg, R = R1z * R2z / (R1z + R2z);
                Assert.Equal(new[] { Ro, R1, R1z, R2, R2z, R }.Select(r => r.ToString("0.00")),
                    new[] { model.Ro_text, model.R1_text, model.R1z_text, model.R2_text, model.R2z_text, model.R_text });

                // A drafting view family type is added first, so Apply(true) can create the
                // drafting view it draws in.
                doc.Add(new ViewFamilyType { ViewFamily = ViewFamily.Drafting });
                AnnotationSymbolType table = null;
                // After this loop, table holds the type of the last family, TA_Табличка, whose
                // instance carries the parameter values checked below.
                foreach (var name in new[] { AppMain.TA_Чертежик, AppMain.TA_ЛегендаСПараметрами, AppMain.TA_КоэффициентыВертикальные,
                                             AppMain.TA_КоэффициентыГоризонтальные, AppMain.TA_СопротивленияГрунтов, AppMain.TA_Табличка })
                {
                    var family = doc.Add(new Family { Name = name, FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_GenericAnnotation) });
                    foreach (var parameter in new[] { "p1", "Rз", "n", "t", "d", "lг", "rэкв" }) family.AddParameter(parameter);
                    table = doc.Add(new AnnotationSymbolType(family));
                }
                dc.Apply(true);

                var view = Assert.IsType<ViewDrafting>(uiapp.ActiveUIDocument.ActiveView);
                var placed = Host.All<AnnotationSymbol>(doc);
                Assert.Equal(6, placed.Count(a => a.OwnerViewId == view.Id));
                var sheet = placed.Single(a => a.Symbol == table);
                // d is D = 0.016 shown as "0,02", and t is h1 shown with one decimal.
                Assert.Equal(new[] { "100", model.R_text, "3", "4,0", "0,02", "16,0", Ro.ToString("0.0") },
                    new[] { "p1", "Rз", "n", "t", "d", "lг", "rэкв" }.Select(p => sheet.LookupParameter(p).AsString()));

                // A zero where the formulas divide is reported in the model's own text.
                model.D_text = "0";
                // With D = 0, Math.Log(2 * L1 / D) has no finite value, and the model reports the
                // R1 error in errors.
                model.CalcR(out string errors);
                Assert.Contains("R1 возникла ошибка (D = 0)", errors);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
