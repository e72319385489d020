/*
 * A WPF window for a Revit add-in that hands its work to a separate data-context object. The
 * constructor sets that object, the title and the on-screen position, wires the event handlers,
 * and publishes the window through the static Instance, which is cleared again when the window
 * closes. Changing the families combobox asks the data context to refill the symbols combobox. The
 * action button runs the data context's Action, then closes the window if AppMain.CloseWindows is
 * set.
 */
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Drawing;
using SolvoRio.Services;
using SolvoRio.Models;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.DirectContext3D;
using System.Windows.Interop;
using Color = System.Windows.Media.Color;
using Autodesk.Revit.UI.Selection;
using SolvoRio.Classes;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаЗаземлителей.xaml
    /// </summary>
    public partial class View_ВставкаЗаземлителей : Window
    {
        public static System.IntPtr REVIT_WINDOW { get; set; }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(System.IntPtr hWnd);

        [DllImportAttribute("User32.dll")]
        internal static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Set in the constructor and reset to null on close, so a non-null value means a window of
        /// this type is open; opening a second one overwrites the reference.
        /// </summary>
        public static View_ВставкаЗаземлителей Instance { get; set; }

        private FamilySymbol CurrentFamilySymbol { get; set; }
        public View_ВставкаЗаземлителей()
        {
            InitializeComponent();

            // Both handlers cast DataContext to this type, so it must be set before either of them
            // can run.
            DataContext = new View_ВставкаЗаземлителей_DC();

            Title = AppMain.VELTETEC + " | МЗиЗ - Установить заземлитель";

            // Called in the constructor so that Left and Top are set before the window is first
            // shown.
            RestorePositionOnScreen();

            Closed += onClosed;

            Instance = this;

            this.CBFamilies.SelectionChanged += CBFamilies_SelectionChanged;
            this.BtnAction.Click += BtnAction_Click;
        }

        private void BringToFront(IntPtr window)
        {
            SetForegroundWindow(window);
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null if DataContext holds another type; then no action runs, but
            // the close check below still happens.
            var viewModel = this.DataContext as View_ВставкаЗаземлителей_DC;
            if (viewModel != null)
            {
                viewModel.Action();
            }

            if (AppMain.CloseWindows)
            {
                // Close raises Closed, whose handler already clears Instance, so the assignment
                // below repeats that step.
                Close();

                Instance = null;
            }
        }

        /// <summary>
        /// Runs on every selection change of the families combobox and asks the data context to
        /// rebuild the symbols combobox.
        /// </summary>
        private void CBFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as View_ВставкаЗаземлителей_DC).SetItemsToSymbolsCombobox();
        }

        private void onClosed(object sender, EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Восстановление позиции окна на мониторе
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                // Chooses the monitor under the mouse pointer, so the window opens where the user
                // is working.
                var screen = Screen.FromPoint(System.Windows.Forms.Cursor.Position);
                if (screen != null)
                {
                    double window_w = this.Width;
                    double window_h = this.Height;
                    System.Drawing.Rectangle screen_size = screen.WorkingArea;
                    double scale_x, scale_y;
                    // A Graphics for the null handle reports the system DPI, and 96 divided by it
                    // turns device pixels into WPF units, for example 0.8 at 120 DPI.
                    using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    {
                        scale_x = 96.0 / g.DpiX;
                        scale_y = 96.0 / g.DpiY;
                    }
                    // Despite their names, these hold the full working-area size; the halving is
                    // done in the formulas below.
                    double center_screen_w = screen.WorkingArea.Size.Width;
                    double center_screen_h = screen.WorkingArea.Size.Height;
                    // Width and Height are the XAML values (400×260), read before the window is
                    // shown, so they are valid here. WorkingArea is in device pixels while
                    // Left/Top are device-independent units, so the area is scaled by the DPI
                    // first. Example: a 1920×1040 area at 0,0 at 100 % gives Left = 960 − 200 =
                    // 760.
                    this.Left = (screen_size.Left + (center_screen_w / 2)) * scale_x - (window_w / 2);
                    this.Top = (screen_size.Top + (center_screen_h / 2)) * scale_y - (window_h / 2);
                    // Sets the normal state so that the computed Left and Top apply instead of a
                    // maximized or minimized placement.
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                // Any failure while placing the window is logged and swallowed, so the constructor
                // still finishes.
                AppMain.LoggerShow(ex.ToString());
            }
        }
    }
}
