/*
 * Drives a window for rotating elements around a conductor's axis, with two tabs that each have a
 * direction check box, preview images and a run button. The constructor creates a new data
 * context, centres the window on the monitor under the mouse, records itself in the static
 * Instance and wires the handlers. Each run button passes the work to the data context. It closes
 * the window only when AppMain.CloseWindows is set; otherwise the window stays open for further
 * runs.
 */
using System;
using System.Windows;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using SolvoRio.Classes;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ПоворотДержателей.xaml
    /// </summary>
    public partial class View_ПоворотДержателей : Window
    {
        /// <summary>
        /// Сохранить дескриптор окна REVIT
        /// </summary>
        public static nint REVIT_WINDOW { get; set; }

        /// <summary>
        /// Holds the open window, or null once it has closed. It is set during construction and
        /// reset both by the Closed handler and after a run button closes the window.
        /// </summary>
        public static View_ПоворотДержателей Instance { get; set; } = null;
        public View_ПоворотДержателей()
        {
            InitializeComponent();
            // Главный заголовок
            Title = AppMain.OSTEC + " | МЗиЗ - " +"Поворот элементов вокруг оси проводника";

            DataContext = new View_ПоворотДержателей_DC();
            RestorePositionOnScreen();
            this.Closed += new System.EventHandler(this.PovorotDerzhatelView_Closed);

            // Окно постоянное 
            Instance = this;

            CBTurnRight.IsChecked = false;
            CB2TurnRight.IsChecked = false;

            CBTurnRight.Click += new RoutedEventHandler(this.CBTurnRight_Click);
            CB2TurnRight.Click += new RoutedEventHandler(this.CB2TurnRight_Click);
            BtnAction.Click += new RoutedEventHandler(this.BtnAction_Click);
            BtnAction2.Click += new RoutedEventHandler(this.BtnAction2_Click);

            TControl.SelectionChanged += TControl_SelectionChanged;

            // Starts with the first tab's header fully opaque and the second dimmed, matching the
            // tab shown first; the selection handler swaps these two values.
            TBTI01.Opacity = 1.0;
            TBTI02.Opacity = 0.5;
        }
        private void TControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The state is read from TControl itself rather than from the event arguments, so a
            // SelectionChanged event bubbling up from a nested selector only reapplies the current
            // opacities. A selected tab that is neither TI01 nor TI02 leaves both opacities
            // unchanged.
            if (TControl.SelectedItem is TabItem selectedTab)
            {
                // Проверяем что выбрано
                if (selectedTab == TI01)
                {
                    TBTI01.Opacity = 1.0;
                    TBTI02.Opacity = 0.5;
                }
                if (selectedTab == TI02)
                {
                    TBTI01.Opacity = 0.5;
                    TBTI02.Opacity = 1.0;
                }
            }
        }

        private void CBTurnRight_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one of the two preview images is visible: the right-turn image when the box
            // is checked, the other one otherwise. IsChecked.Value needs a non-null state, so the
            // box must stay two-state.
            ImgPovorotR.Visibility = CBTurnRight.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            ImgPovorot.Visibility = CBTurnRight.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
        }
        private void CB2TurnRight_Click(object sender, RoutedEventArgs e)
        {
            Img2PovorotR.Visibility = CB2TurnRight.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            Img2Povorot.Visibility = CB2TurnRight.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // If the data context is not the expected type, no action runs, but the window can
            // still close below.
            if (this.DataContext is View_ПоворотДержателей_DC dataContext)
                dataContext.Action();

            // Закрыть окно
            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }
        private void BtnAction2_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ПоворотДержателей_DC dataContext)
                dataContext.Action2();

            // Закрыть окно
            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }

        private void PovorotDerzhatelView_Closed(object sender, EventArgs e)
        {
            // Очистить ссылку на окно в статическом объекте
            Instance = null;
        }
        private void BringToFront(IntPtr window)
        {
            ShowWindow(window, 1);
            SetForegroundWindow(window);
        }
        /// <summary>
        /// Centres the window in the working area of the monitor holding the mouse pointer. Screen
        /// reports device pixels, while Left, Top, Width and Height are device-independent units,
        /// so every screen value is divided by the DPI scale.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                var window = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
                if (window != null)
                {
                    // Ширина и высота окна
                    var windowW = Width;
                    var windowH = Height;
                    // Размер монитора
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    var W = window.WorkingArea.Location.X / dpi.DpiScaleX;
                    var H = window.WorkingArea.Location.Y / dpi.DpiScaleY;
                    double w = window.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double h = window.WorkingArea.Size.Height / dpi.DpiScaleY;
                    // Example: working area X 1920 and width 1920 at scale 1.5 give W 1280 and w
                    // 1280; a window Width of 400 gives Left = 1280 + 640 - 200 = 1720.
                    Left = W + ((w / 2) - (windowW / 2));
                    Top = H + ((h / 2) - (windowH / 2));
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception exc)
            {
                // A failure is only logged, so construction continues with the window where WPF
                // would place it.
                AppMain.LoggerShow(exc.ToString());
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
