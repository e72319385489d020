/*
 * A WPF dialog that opens centred on the monitor under the mouse cursor. When its action button is
 * pressed, it has its data context apply default duct type and parameters, then closes. The static
 * Instance property points at the window from construction until it closes. Errors while centring
 * or applying defaults are logged rather than thrown, so the window still closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace LightningProtection.Views
{
    public partial class View_НастройкаПроводников : Window
    {
        /// <summary>
        /// Lets other code reach the open window; it is reset to null once the window closes.
        /// </summary>
        public static View_НастройкаПроводников Instance { get; private set; }
        public View_НастройкаПроводников()
        {
            this.InitializeComponent();
            // Any earlier window held in Instance is overwritten, so Instance always tracks the
            // newest dialog.
            Instance = View_НастройкаПроводников.Instance = this;

            this.Closed += OnClosed; ;
            // Runs after InitializeComponent, so the Width and Height used for centring are the
            // sizes set in XAML.
            this.RestorePositionOnScreen();

            this.BtnAction.Click += BtnAction_Click;

            this.Title = AppMain.VELTETEC + " | МЗиЗ - Установка текущих значений";
            this.DataContext = new View_НастройкаПроводников_DC();
        }

        private void CBCurrentDuctTypeName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no TabItem selected, the name is empty and control takes the else branch;
                // both branches apply the same defaults, and Tab01 only adds a log line.
                string TabControlOnViewSelectTabName = (TabControlOnView.SelectedItem as TabItem)?.Name ?? "";
                if (TabControlOnViewSelectTabName.Equals("Tab01"))
                {
                    AppMain.LoggerShow($"--> Tab01");
                    var CurrentDC = this.DataContext as View_НастройкаПроводников_DC;
                    CurrentDC?.SetDefaultDuctTypeAndParameters();
                }

                else
                {
                    var CurrentDC = this.DataContext as View_НастройкаПроводников_DC;
                    CurrentDC?.SetDefaultDuctTypeAndParameters();
                }

            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }

            // Closing raises Closed, whose handler already clears Instance; this happens whether
            // or not applying defaults failed.
            this.Close();
            View_НастройкаПроводников.Instance = null;
            return;
        }

        public void RestorePositionOnScreen()
        {
            try
            {
                var FormPoint = System.Windows.Forms.Cursor.Position;
                // Screen.FromPoint returns the monitor containing the cursor, or the nearest one.
                var screen = System.Windows.Forms.Screen.FromPoint(FormPoint);
                if (screen != null)
                {
                    var widthForm = this.Width;
                    var heightForm = this.Height;
                    var workingArea = screen.WorkingArea;
                    // Screen.WorkingArea is in device pixels while Left and Width are WPF units,
                    // so the area is scaled by the DPI first. Example: working area 1920 wide at
                    // Left 0 at 100 % with Width 420 gives Left 750.
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    double widthWorkingArea = screen.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double heightWorkingArea = screen.WorkingArea.Size.Height / dpi.DpiScaleY;

                    this.Left = workingArea.Left / dpi.DpiScaleX + (widthWorkingArea / 2) - (widthForm / 2);
                    this.Top = workingArea.Top / dpi.DpiScaleY + (heightWorkingArea / 2) - (heightForm / 2);
                    this.Width = widthForm;
                    this.Height = heightForm;
                    // Setting Normal keeps a maximised or minimised state from overriding the
                    // computed position.
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }


        /// <summary>
        /// Clears Instance however the window is closed, including from the title bar.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            View_НастройкаПроводников.Instance = null;
        }
    }
}
