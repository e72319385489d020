/*
 * Code-behind for a WPF window that creates its own view model as DataContext, centres itself in
 * the work area and sets its title. It forwards two control events to the view model: the family
 * selection change refreshes the types, and the button click starts the placement. A public static
 * Instance points to the window while it is open. It is set in the constructor and cleared when
 * the window closes.
 */
using Autodesk.Revit.DB;
using LightningProtection.Views;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Windows.Controls;


namespace LightningProtection.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаМачты.xaml
    /// </summary>
    public partial class View_ВставкаМачты : Window
    {
        public static View_ВставкаМачты Instance { get; set; }
        public View_ВставкаМачты()
        {
            InitializeComponent();
            DataContext = new View_ВставкаМачты_DC();
            this.Title = AppMain.VELTETEC + " | МЗиЗ - Установить молниеприемную мачту";
            RestorePositionOnScreen();
            this.Closed += onClosed;
            // Cleared again in onClosed and after the close in BtnAction_Click, so Instance is
            // null once the window has closed.
            Instance = this;
            this.CBFamilies.SelectionChanged += CBFamilies_SelectionChanged;
            this.BtnAction.Click += BtnAction_Click;

            // Only when VELTETEC equals "TELVITEC" are the merged resource dictionaries
            // recoloured.
            if (AppMain.VELTETEC.Equals("TELVITEC"))
            {
                AppMain.SetTelvitecColors(this.Resources.MergedDictionaries);

            }
        }
        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            View_ВставкаМачты_DC vm = this.DataContext as View_ВставкаМачты_DC;
            // Action returns at its first await, so when CloseWindows is set the window can close
            // while the placement is still running.
            if (vm != null) vm.Action();
            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
        }

        private void CBFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            View_ВставкаМачты_DC vm = this.DataContext as View_ВставкаМачты_DC;
            if (vm != null) vm.SetItemsToSymbolsCombobox();
        }

        private void onClosed(object sender, EventArgs e)
        {
            Instance = null;
        }
        /// <summary>
        /// Centers the window in the work area of the primary screen
        /// and sets its state to normal.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                Rect workingArea = System.Windows.SystemParameters.WorkArea;
                double screenwidth = System.Windows.SystemParameters.WorkArea.Width;
                double screenheight = System.Windows.SystemParameters.WorkArea.Height;
                double left = this.Width;
                double top = this.Height;
                // Example: a work area at left 0 with a width of 1920 and a window 400 wide gives
                // Left = 0 + 960 − 200 = 760.
                this.Left = workingArea.Left + (screenwidth / 2) - (left / 2);
                this.Top = workingArea.Top + (screenheight / 2) - (top / 2);
                this.WindowState = WindowState.Normal;
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString(), null);
            }
        }
    }
}
