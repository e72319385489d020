/*
 * Code-behind for a WPF window whose inputs live in a View_РасчетЗаземления_DC data context. The
 * constructor sets the data context, title, centred position, close handler and Apply click
 * handler, and publishes the window in the static Instance until it closes. Clicking Apply logs
 * the current values and passes the checkbox state to the data context's Apply. A mouse-wheel
 * handler zooms a scheme element around the cursor.
 */
using Autodesk.Revit.DB;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LightningProtection.Views
{
    /// <summary>
    /// Логика взаимодействия для View_РасчетЗаземления.xaml
    /// </summary>
    public partial class View_РасчетЗаземления : Window
    {
        /// <summary>
        /// Set to the newest window in the constructor and cleared on Closed, so it is null while
        /// no window is open; constructing a second window replaces the reference to the first.
        /// </summary>
        public static View_РасчетЗаземления Instance { get; set; }

        IRevitTask ScopedRevitTask { get; }

        FamilySymbol CurrentFamilySymbol { get; set; }

        public View_РасчетЗаземления()
        {
            InitializeComponent();

            ScopedRevitTask = new RevitTask();

            this.DataContext = new View_РасчетЗаземления_DC();

            this.Title = AppMain.VELTETEC + " | МЗиЗ - Расчет заземления";

            RestorePositionOnScreen();

            this.Closed += View_Closed;

            View_РасчетЗаземления.Instance = this;

            BtnApply.Click += BtnApply_Click;

            // Only for one particular AppMain.VELTETEC value are the window's merged resource
            // dictionaries recoloured.
            if(AppMain.VELTETEC.Equals("TELVITEC"))
            {
                AppMain.SetTelvitecColors(this.Resources.MergedDictionaries);
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Reads the data context assigned in the constructor; its values are logged before
            // Apply runs.
            View_РасчетЗаземления_DC DC = this.DataContext as View_РасчетЗаземления_DC;

            AppMain.LoggerShow(DC.RZM.GetValues());

            bool b = CB_CreateGraphicView.IsChecked.Value;

            DC.Apply(b);
        }

        private void View_Closed(object sender, EventArgs e)
        {
            View_РасчетЗаземления.Instance = null;
        }

        /// <summary>
        /// Centres the window in the work area (the screen minus the taskbar) using the window's
        /// current Width and Height. For example, a work area with Left 0 and Width 1920 and a
        /// window with Width 800 gives Left = 0 + 960 - 400 = 560. Any exception is logged instead
        /// of thrown.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                double d1 = System.Windows.SystemParameters.PrimaryScreenWidth;
                double d2 = System.Windows.SystemParameters.PrimaryScreenHeight;

                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;

                double screenWidth = SystemParameters.WorkArea.Width;
                double screenHeight = SystemParameters.WorkArea.Height;

                double currentWidth = this.Width;
                double currentHeight = this.Height;

                this.Left = workingArea.Left + (screenWidth / 2) - (currentWidth / 2);
                this.Top = workingArea.Top + (screenHeight / 2) - (currentHeight / 2);

                // Normal state is set so the window appears at the computed Left and Top instead
                // of maximized or minimized.
                this.WindowState = WindowState.Normal;
            }
            catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        }

        private void Scheme_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            UIElement elementWithTransform = sender as UIElement;

            // Get the x and y coordinates of the mouse relative to the UI Element's 
            // coordinate space.
            System.Windows.Point position = e.GetPosition(elementWithTransform);

            // Get the current transformation matrix being applied to your UI Element.
            // NOTE: In order for this to work correctly, the UI Element must have a 
            // MatrixTransform assigned to its RenderTransform property and cannot
            // already have an existing transformation applied (e.g. rotation transform).
            MatrixTransform transformMatrix = elementWithTransform.RenderTransform as MatrixTransform;
            // The cast expects a MatrixTransform; Matrix is a struct copied here, so the changes
            // take effect only when a new MatrixTransform is assigned at the end.
            Matrix mtrx = transformMatrix.Matrix;

            // Define the zoom percentage, a value of 10.0 will have the UI Element scale
            // to 110% of its current size, while a value of -10.0 will have the UI Element
            // scale to 90% of its current size.
            const int zoomPercentage = 10;

            // A Delta of zero counts as zooming in.
            if (e.Delta >= 0)
            {
                // !---- Perform Zoom In ----!
                double scaleFactor = (100 + zoomPercentage) / 100d;

                // ScaleAtPrepend scales about the mouse position in the element's own coordinates,
                // so the point under the cursor stays in place.
                mtrx.ScaleAtPrepend(
                    scaleFactor,
                    scaleFactor,
                    position.X,
                    position.Y);
            }
            else
            {
                // !---- Perform Zoom Out ----!
                double scaleFactor = 100 / (zoomPercentage + 100d);

                // Zooming out divides by 1.1 (about 0.909) rather than multiplying by 0.9, so one
                // step in followed by one step out returns to the same scale.
                mtrx.ScaleAtPrepend(
                    scaleFactor,
                    scaleFactor,
                    position.X,
                    position.Y);
            }

            // Apply the updated transformation matrix to the UI Element.
            elementWithTransform.RenderTransform = new MatrixTransform(mtrx);
        }

        private void Scheme_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right && e.ButtonState == MouseButtonState.Pressed)
            {

            }
        }

        private void Scheme_MouseMove(object sender, MouseEventArgs e)
        {

        }
    }
}
