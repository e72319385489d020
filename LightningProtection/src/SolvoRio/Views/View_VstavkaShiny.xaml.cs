/*
 * A window that hands its work to a View_ВставкаШины_DC view model: changing the family combobox
 * refreshes the symbol list, and the action button runs vm.Action(). While it is open the window
 * stores itself in the static Instance, which is cleared again when it closes. On construction it
 * centres itself on the monitor under the mouse cursor.
 */
using Autodesk.Revit.UI;
using LightningProtection.ViewModels;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace LightningProtection.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаШины.xaml
    /// </summary>
    public partial class View_ВставкаШины : Window
    {
        /// <summary>
        /// Синглтон окна
        /// </summary>
        public static View_ВставкаШины Instance { get; set; }

        public static IntPtr REVIT_WINDOW { get; set; }

        /// <summary>
        /// Метод поднятия окна поверх всех
        /// </summary>
        /// <param name="window"></param>
        private void BringToFront(IntPtr window) => SetForegroundWindow(window);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        public View_ВставкаШины()
        {
            this.InitializeComponent();

            // Both handlers pattern-match on this type, so a DataContext of any other type makes
            // them do nothing.
            this.DataContext = new View_ВставкаШины_DC();

            this.Title = AppMain.VELTETEC + " | МЗиЗ - Установить шину уравнивания потенциалов";
            // Runs after InitializeComponent so that Width and Height already hold the values from
            // the XAML.
            this.RestorePositionOnScreen();

            Closed += onClosed;
            Instance = this;

            CBFamilies.SelectionChanged += CBFamilies_SelectionChanged;
            this.BtnAction.Click += BtnActione_Click;
        }

        private void BtnActione_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ВставкаШины_DC vm)
            {
                vm.Action();
            }

            // The window stays open for repeated actions unless AppMain.CloseWindows is true.
            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }

        private void CBFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is View_ВставкаШины_DC vm)
            {
                // Reloads the symbols combobox so it matches the newly selected family.
                vm.SetItemsToSymbolsCombobox();
            }
        }

        private void onClosed(object sender, System.EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Восстановление положения окна на экране
        /// </summary>
        public void RestorePositionOnScreen()
        {
            // A failure is logged through AppMain.LoggerShow rather than thrown, and the window
            // keeps its default position.
            try
            {
                var screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
                if (screen != null)
                {
                    var width = this.Width;
                    var height = this.Height;

                    var workingArea = screen.WorkingArea;
                    // Screen reports physical pixels, while WPF Left and Top use scaled units. For
                    // example, a 3840-wide area at 150% gives 2560, so a 400-wide window at X 0
                    // gets Left = 1280 - 200 = 1080.
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    double screenWidth = screen.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double screenHeight = screen.WorkingArea.Size.Height / dpi.DpiScaleY;

                    this.Left = workingArea.Left / dpi.DpiScaleX + screenWidth / 2 - width / 2;
                    this.Top = workingArea.Top / dpi.DpiScaleY + screenHeight / 2 - height / 2;

                    // Forces the normal state so the computed Left and Top take effect.
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (System.Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }
    }
}
