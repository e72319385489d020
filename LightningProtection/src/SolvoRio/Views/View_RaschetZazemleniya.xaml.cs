/*
 * A WPF window for the grounding calculation. Its constructor creates a fresh data-context object,
 * centres the window on the screen under the mouse cursor and stores the window in the static
 * Instance. The Apply button logs the values held in the data context's RZM and then calls its
 * Apply with the state of the graphic-view checkbox. Mouse-wheel zoom on the scheme is done by
 * changing the element's render matrix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using RevitAsync;
using RevitAsync.Interfaces;
using System.Windows.Media.Media3D;
using SolvoRio.Handlers;
using System.Runtime.CompilerServices;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_РасчетЗаземления.xaml
    /// </summary>
    public partial class View_РасчетЗаземления : Window
    {
        /// <summary>
        /// Native Win32 calls that act on raw window handles, such as one held in REVIT_WINDOW.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static IntPtr REVIT_WINDOW { get; set; }
        /// <summary>
        /// Set in the constructor and cleared when the window closes, so it is non-null while the
        /// most recently constructed window is open.
        /// </summary>
        public static View_РасчетЗаземления Instance { get; set; }
        
        private IRevitTask ScopedRevitTask { get; }
        private FamilySymbol CurrentFamilySymbol { get; set; }

        public View_РасчетЗаземления()
        {
            this.InitializeComponent();
            ScopedRevitTask = new RevitTask();
            // BtnApply_Click casts DataContext back to this type, so it must stay a
            // View_РасчетЗаземления_DC.
            DataContext = new View_РасчетЗаземления_DC();
            this.Title = AppMain.VELTETEC + " | МЗиЗ - Расчет заземления";
            
            // Runs after InitializeComponent so that Width and Height already hold the XAML
            // values.
            this.RestorePositionOnScreen();
            this.Closed += View_Closed;
            Instance = this;
            this.BtnApply.Click += BtnApply_Click;
        }

        private void BringToFront(IntPtr window)
        {
            View_РасчетЗаземления.SetForegroundWindow(window);
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            var dc = DataContext as View_РасчетЗаземления_DC;

            // The values are logged before Apply runs. IsChecked is read through .Value, so the
            // checkbox must hold true or false, not null.
            AppMain.LoggerShow(dc.RZM.GetValues());
            dc.Apply(CB_CreateGraphicView.IsChecked.Value);
        }

        private void View_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Centres the window on the working area of the screen under the cursor. For example, a
        /// working area 1920 wide at 150% scaling gives PSW = 1280, and a window 600 wide gets Left
        /// = 0 + 640 − 300 = 340.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                var ActiveScreen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);

                if (ActiveScreen != null)
                {
                    var W = this.Width;
                    var H = this.Height;

                    var SW = ActiveScreen.WorkingArea;
                    // The screen's working area is in device pixels, while WPF Left and Top are
                    // device-independent units, hence the division by the DPI scale.
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    double PSW = ActiveScreen.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double PSH = ActiveScreen.WorkingArea.Size.Height / dpi.DpiScaleY;

                    this.Left = SW.Left / dpi.DpiScaleX + PSW / 2 - W / 2;
                    this.Top = SW.Top / dpi.DpiScaleY + PSH / 2 - H / 2;
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (System.Exception e)
            {
                // The error is logged and not rethrown, so construction continues with the default
                // position.
                AppMain.LoggerShow(e.ToString());
            }
        }

        /// <summary>
        /// Each wheel notch forward multiplies the scale by 1.1 and each notch back divides it by
        /// 1.1, so two forward notches give 1.21. The scaling is centred on the cursor point so
        /// that this point stays in place. The sender's RenderTransform must be a MatrixTransform.
        /// </summary>
        private void Scheme_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var el = sender as UIElement;
            var point = e.GetPosition(el);

            var matrix = (el.RenderTransform as MatrixTransform).Matrix;
            double s = e.Delta >= 0 ? 1.1 : (1 / 1.1);
            matrix.ScaleAtPrepend(s, s, point.X, point.Y);
            // Matrix is a struct and the local variable is a copy, so the change takes effect only
            // when a new transform is assigned.
            el.RenderTransform = new MatrixTransform(matrix);
        }

        private void Scheme_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                if(e.ButtonState == MouseButtonState.Pressed)
                {

                }
            }
        }

        private void Scheme_MouseMove(object sender, MouseEventArgs e)
        {

        }
    }
}
