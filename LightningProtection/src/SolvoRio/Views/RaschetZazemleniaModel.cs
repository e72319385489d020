/*
 * Holds the inputs of an earthing-resistance calculation as private numbers and exposes each one
 * as a text property that a bound view can read and write. The calculation methods build on each
 * other: CalcRo combines two resistivities with the layer geometry, CalcR1 and CalcR2 each call
 * CalcRo, CalcR1z and CalcR2z divide those results by their coefficients, and CalcR combines both
 * in parallel. Each method returns a number plus an error text in which any zero divisor it met is
 * reported, and it falls back to zero for that part of the result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.ApplicationServices;
using LightningProtection;
using LightningProtection.Models;
using System.Windows.Forms;
using Autodesk.Revit.DB.Visual;

namespace LightningProtection.Views
{
    /// <summary>
    /// Each value has three members: a private double, a two-way text property and a read-only text
    /// property. The read-only ones often round to one decimal place fewer than the editable ones.
    /// </summary>
    public class RaschetZazemleniaModel : INotifyPropertyChanged
    {
        //Удельное электрическое сопротивление однородной земли
        private double ro1 { get; set; }

        public string ro1_text
        {
            // The "0" pattern rounds to a whole number, so a stored 123.6 is shown as "124" while
            // the full value is kept.
            get => string.Format("{0:0}", ro1);
            set
            {
                // double.TryParse uses the current culture. On text that doesn't parse, the stored
                // value stays as it was.
                if (double.TryParse(value, out double value2))
                    ro1 = value2;
                // The change is raised even when parsing failed, so a binding reads back the
                // previous formatted value and the invalid text is replaced. CallerMemberName
                // makes the event name this text property, not the private field.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// It has no setter and raises no event of its own, so it only reflects whatever value was
        /// last stored through ro1_text.
        /// </summary>
        public string ro1_text2
        {
            get => string.Format("{0:0}", ro1);
        }
        private double ro2 { get; set; }

        public string ro2_text
        {
            get => string.Format("{0:0}", ro2);
            set
            {
                if (double.TryParse(value, out double value2))
                    ro2 = value2;
                OnPropertyChanged();
            }
        }


        public string ro2_text2
        {
            get => string.Format("{0:0}", ro2);
        }
        private double k1 { get; set; }

        public string k1_text
        {
            get => string.Format("{0:0.00}", k1);
            set
            {
                if (double.TryParse(value, out double value2))
                    k1 = value2;
                OnPropertyChanged();
            }
        }


        public string k1_text2
        {
            get => string.Format("{0:0.0}", k1);
        }
        private double k2 { get; set; }

        public string k2_text
        {
            get => string.Format("{0:0.00}", k2);
            set
            {
                if (double.TryParse(value, out double value2))
                    k2 = value2;
                OnPropertyChanged();
            }
        }

        public string k2_text2
        {
            get => string.Format("{0:0.0}", k2);
        }
        private double H { get; set; }

        public string H_text
        {
            get => string.Format("{0:0.00}", H);
            set
            {
                if (double.TryParse(value, out double value2))
                    H = value2;
                OnPropertyChanged();
            }
        }

        public string H_text2
        {
            get => string.Format("{0:0.0}", H);
        }
        private double L1 { get; set; }

        public string L1_text
        {
            get => string.Format("{0:0.00}", L1);
            set
            {
                if (double.TryParse(value, out double value2))
                    L1 = value2;
                OnPropertyChanged();
            }
        }

        public string L1_text2
        {
            get => string.Format("{0:0.0}", L1);
        }
        private double L2 { get; set; }

        public string L2_text
        {
            get => string.Format("{0:0.00}", L2);
            set
            {
                if (double.TryParse(value, out double value2))
                    L2 = value2;
                OnPropertyChanged();
            }
        }

        public string L2_text2
        {
            get => string.Format("{0:0.0}", L2);
        }
        private double h2 { get; set; }

        public string h2_text
        {
            get => string.Format("{0:0.00}", h2);
            set
            {
                if (double.TryParse(value, out double value2))
                    h2 = value2;
                OnPropertyChanged();
            }
        }

        public string h2_text2
        {
            get => string.Format("{0:0.0}", h2);
        }
        private double D { get; set; }

        public string D_text
        {
            get => string.Format("{0:0.000}", D);
            set
            {
                if (double.TryParse(value, out double value2))
                    D = value2;
                OnPropertyChanged();
            }
        }

        public string D_text2
        {
            get => string.Format("{0:0.00}", D);
        }
        private double h1 { get; set; }

        public string h1_text
        {
            get => string.Format("{0:0.00}", h1);
            set
            {
                if (double.TryParse(value, out double value2))
                    h1 = value2;
                OnPropertyChanged();
            }
        }

        public string h1_text2
        {
            get => string.Format("{0:0.0}", h1);
        }
        private double b { get; set; }

        public string b_text
        {
            get => string.Format("{0:0.000}", b);
            set
            {
                if (double.TryParse(value, out double value2))
                    b = value2;
                OnPropertyChanged();
            }
        }

        public string b_text2
        {
            get => string.Format("{0:0.00}", b);
        }
        /// <summary>
        /// n starts at 1, and kv and kg start at 1.0, so on a fresh instance the divisors in
        /// CalcR1z, CalcR2z and CalcR are not zero.
        /// </summary>
        private int n { get; set; } = 1;

        public string n_text
        {
            get => n.ToString();
            set
            {
                if (int.TryParse(value, out int value2))
                    n = value2;
                OnPropertyChanged();
            }
        }

        public string n_text2
        {
            get => string.Format("{0:0}", n);
        }
        private double kv { get; set; } = 1;

        public string kv_text
        {
            get => string.Format("{0:0.00}", kv);
            set
            {
                if (double.TryParse(value, out double value2))
                    kv = value2;
                OnPropertyChanged();
            }
        }

        public string kv_text2
        {
            get => string.Format("{0:0.00}", kv);
        }
        private double kg { get; set; } = 1;

        public string kg_text
        {
            get => string.Format("{0:0.00}", kg);
            set
            {
                if (double.TryParse(value, out double value2))
                    kg = value2;
                OnPropertyChanged();
            }
        }

        public string kg_text2
        {
            get => string.Format("{0:0.00}", kg);
        }
        private double Ro { get; set; }

        public string Ro_text
        {
            get => string.Format("{0:0.00}", Ro);
            set
            {
                if (double.TryParse(value, out double value2))
                    Ro = value2;
                OnPropertyChanged();
            }
        }

        public string Ro_text2
        {
            get => string.Format("{0:0.0}", Ro);
        }
        private double R1 { get; set; }

        public string R1_text
        {
            get => string.Format("{0:0.00}", R1);
            set
            {
                if (double.TryParse(value, out double value2))
                    R1 = value2;
                OnPropertyChanged();
            }
        }

        public string R1_text2
        {
            get => string.Format("{0:0.0}", R1);
        }

        private double R1z { get; set; }

        public string R1z_text
        {
            get => string.Format("{0:0.00}", R1z);
            set
            {
                if (double.TryParse(value, out double value2))
                    R1z = value2;
                OnPropertyChanged();
            }
        }

        public string R1z_text2
        {
            get => string.Format("{0:0.0}", R1z);
        }
        private double R2 { get; set; }

        public string R2_text
        {
            get => string.Format("{0:0.00}", R2);
            set
            {
                if (double.TryParse(value, out double value2))
                    R2 = value2;
                OnPropertyChanged();
            }
        }

        public string R2_text2
        {
            get => string.Format("{0:0.0}", R2);
        }

        private double R2z { get; set; }

        public string R2z_text
        {
            get => string.Format("{0:0.00}", R2z);
            set
            {
                if (double.TryParse(value, out double value2))
                    R2z = value2;
                OnPropertyChanged();
            }
        }

        public string R2z_text2
        {
            get => string.Format("{0:0.0}", R2z);
        }
        private double R { get; set; }

        public string R_text
        {
            get => string.Format("{0:0.00}", R);
            set
            {
                if (double.TryParse(value, out double value2))
                    R = value2;
                OnPropertyChanged();
            }
        }

        public string R_text2
        {
            get => string.Format("{0:0.0}", R);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null PropertyChanged means nothing is subscribed, and then no event is sent.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Lists only the fourteen input values, formatted with default ToString and not rounded
        /// like the text properties. The stored result values are left out.
        /// </summary>
        public string GetValues()
        {
            return string.Format("ro1 = {0}; " +
                "ro2 = {1}; " +
                "k1 = {2}; " +
                "k2 = {3}; " +
                "H = {4}; " +
                "L1 = {5}; " +
                "L2 = {6}; " +
                "h2 = {7}; " +
                "D = {8}; " +
                "h1 = {9}; " +
                "b = {10}; " +
                "n = {11}; " +
                "kv = {12}; " +
                "kg = {13}"
                , ro1, ro2, k1, k2, H, L1, L2, h2, D, h1, b, n, kv, kg);
        }


        /// <summary>
        /// Local Ro shadows the Ro property, so the result is only returned.
        /// </summary>
        public double CalcRo(out string errors)
        {
            double Ro = 0;
            errors = string.Empty;
            try
            {
                // Example: ro1=100, k1=1, ro2=50, L1=5, H=3, h2=0.5 gives top = 100·1·50·5 =
                // 25000.
                double top = ro1 * k1 * ro2 * L1;
                // With the same inputs, bottom = 100·(5−3+0.5) + 50·(3−0.5) = 250 + 125 = 375, so
                // Ro = 25000/375 ≈ 66.67.
                double bottom = ro1 * k1 * (L1 - H + h2) + ro2 * (H - h2);
                // Only an exact zero is caught. Inputs where the two terms cancel return 0
                // together with the error text.
                if (bottom != 0)
                    Ro = top / bottom;
                else
                    errors += "В определении уд.сопр.грунта возникла ошибка; " + Environment.NewLine;
            }
            catch (Exception)
            {
            }
            return Ro;
        }

        /// <summary>
        /// The result is R·(L + l), where R = Ro/(2π·L1), L = ln(2·L1/D) and l =
        /// ln((4·h1+L1)/(4·h1−L1))/2. Any term whose divisor is zero stays 0 and adds a message.
        /// </summary>
        public double CalcR1(out string errors)
        {
            double R1 = 0;
            errors = string.Empty;
            // Errors from CalcRo go into the out parameter first, and the messages below are
            // appended after them.
            double Ro = CalcRo(out errors);

            try
            {
                double bottom;
                double R = 0;
                // Example continuing Ro ≈ 66.67 with L1=5: the divisor is 2π·5 ≈ 31.42, so R ≈
                // 2.122.
                bottom = 2 * Math.PI * L1;
                if (bottom != 0)
                    R = Ro / bottom;
                else
                    errors += "В определении сопр.верт.заземлителя R1 возникла ошибка (L1 = 0); " + Environment.NewLine;
                double L = 0;
                // With D=0.02 the term is ln(10/0.02) = ln(500) ≈ 6.215. A negative ratio makes
                // Math.Log return NaN rather than throw.
                if (D != 0)
                    L = Math.Log((2 * L1) / D);
                else
                    errors += "В определении сопр.верт.заземлителя R1 возникла ошибка (D = 0); " + Environment.NewLine;
                double l = 0;
                // With h1=3 the term is ln(17/7)/2 ≈ 0.444. If 4·h1 < L1 the ratio is negative and
                // the term becomes NaN.
                if (4 * h1 - L1 != 0)
                    l = Math.Log((4 * h1 + L1) / (4 * h1 - L1)) /2;
                else
                    errors += "В определении сопр.верт.заземлителя R1 возникла ошибка (4 h1 = L1); " + Environment.NewLine;
                // Continuing the example: 2.122 · (6.215 + 0.444) ≈ 14.13.
                R1 = R * (L + l);
            }
            catch (Exception)
            {
            }
            return R1;
        }

        /// <summary>
        /// Computes R2 = Ro/(2π·k2·L2) · ln(L2²/(b·h2)), calling CalcRo again on its own.
        /// </summary>
        public double CalcR2(out string errors)
        {
            double R2 = 0;
            errors = string.Empty;
            double Ro = CalcRo(out errors);

            try
            {
                double r = 0;
                // Example: k2=1, L2=10 with Ro ≈ 66.67 gives r = 66.67/62.83 ≈ 1.061.
                if (k2 * L2 != 0)
                    r = Ro / (2 * Math.PI * k2 * L2);
                else
                    errors += "В определении сопр.гориз.заземлителя R2 возникла ошибка (k2 или L2 = 0); " + Environment.NewLine;
                double Ln = 0;
                // With b=0.04 and h2=0.5 the term is ln(100/0.02) = ln(5000) ≈ 8.517, giving R2 ≈
                // 9.04.
                if (b * h2 != 0)
                    Ln = Math.Log((L2 * L2) / (b * h2));
                else
                    errors += "В определении сопр.гориз.заземлителя R2 возникла ошибка (b или h2 = 0); " + Environment.NewLine;
                R2 = r * Ln;
            }
            catch (Exception)
            {
            }
            return R2;
        }

        /// <summary>
        /// n is an int, and n·kv is computed in double.
        /// </summary>
        public double CalcR1z(out string errors)
        {
            double R1z = 0;
            errors = string.Empty;

            try
            {
                if (n * kv != 0)
                {
                    // Here errors takes the text produced by CalcR1, which replaces the initial
                    // empty string. Example: 14.13/(4·0.8) ≈ 4.42.
                    R1z = CalcR1(out errors) / (n * kv);
                }
                else
                    errors += "В определении Rэв возникла ошибка (n или kv = 0); " + Environment.NewLine;
            }
            catch (Exception)
            {
            }
            return R1z;
        }

        /// <summary>
        /// Divides CalcR2 by kg. The error text is either CalcR2's messages or the kg message,
        /// never both.
        /// </summary>
        public double CalcR2z(out string errors)
        {
            double R2z = 0;
            errors = string.Empty;

            try
            {
                if (kg != 0)
                {
                    // Example: 9.04/0.9 ≈ 10.04.
                    R2z = CalcR2(out errors) / kg;
                }
                else
                    errors += "В определении Rэг возникла ошибка (kg = 0); " + Environment.NewLine;
            }
            catch (Exception)
            {
            }
            return R2z;
        }

        /// <summary>
        /// Repeats the work of CalcR1z and CalcR2z inline instead of calling them, and joins the
        /// error texts of CalcR1 and CalcR2 in that order. CalcRo therefore runs twice.
        /// </summary>
        public double CalcR(out string errors)
        {
            double R = 0;
            errors = string.Empty;
            double R1z = 0;
            double R2z = 0;

            try
            {
                // A single product check covers all three divisors. If any of them is zero,
                // nothing is computed and R is 0.
                if (n * kv * kg != 0)
                {
                    string errors1;
                    R1z = CalcR1(out errors1) / (n * kv);
                    errors += errors1;
                    string errors2;
                    R2z = CalcR2(out errors2) / kg;
                    errors += errors2;

                    // This is the parallel combination of the two results. Example:
                    // 4.42·10.04/(4.42+10.04) ≈ 3.07. If both are 0, the double division yields
                    // NaN instead of throwing.
                    R = (R1z * R2z)/(R1z + R2z);
                }
                else
                    errors += "В определении общего сопротивления заземляющего устройства R возникла ошибка (n, kv или kg = 0); " + Environment.NewLine;
            }
            catch (Exception)
            {
            }
            return R;
        }

    }
}
