/*
 * A window whose data context is a View_ВставкаЗаземлителей_DC view-model, and which forwards its
 * control events to that view-model. Changing the selection in CBFamilies makes the view-model
 * refill its symbols list. BtnAction runs the view-model's Action, then closes the window when
 * AppMain.CloseWindows is set. The static Instance refers to the window from construction until it
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace LightningProtection.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаЗаземлителей.xaml
    /// </summary>
    public partial class View_ВставкаЗаземлителей : Window
    {
        public static View_ВставкаЗаземлителей Instance { get; set; }
        private FamilySymbol CurrentFamilySymbol { get; set; }

        public View_ВставкаЗаземлителей()
        {
            InitializeComponent();
            // The view-model is assigned before the handlers are attached, so each handler's cast
            // of DataContext finds it.
            DataContext = new View_ВставкаЗаземлителей_DC();
            Title = AppMain.VELTETEC + " | МЗиЗ - Установить заземлитель";
            // Runs after InitializeComponent, so Width and Height already hold the values from the
            // XAML.
            RestorePositionOnScreen();
            Closed += onClosed;
            Instance = this;

            CBFamilies.SelectionChanged += CBFamilies_SelectionChanged;
            BtnAction.Click += BtnAction_Click;
            if (AppMain.VELTETEC.Equals("TELVITEC"))
            {
                AppMain.SetTelvitecColors(Resources.MergedDictionaries);
            }
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as View_ВставкаЗаземлителей_DC;
            viewModel?.Action();
            if (AppMain.CloseWindows)
            {
                Close();
                Instance = null;
            }
        }


        private void CBFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext as View_ВставкаЗаземлителей_DC;
            viewModel.SetItemsToSymbolsCombobox();
        }

        private void onClosed(object sender, EventArgs e)
        {
            Instance = null;
        }

        public void RestorePositionOnScreen()
        {
            try
            {
                double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;

                Rect workingArea = SystemParameters.WorkArea;
                double workingWidth = SystemParameters.WorkArea.Width;
                double workingHeight = SystemParameters.WorkArea.Height;

                double windowWidth = this.Width;
                double windowHeight = this.Height;
                // Centers on the work area, not the full screen. For example, a work area at Left
                // 0 and 1920 wide with an 800-wide window gives 0 + 960 - 400 = 560.
                this.Left = (workingArea.Left + (workingWidth / 2)) - (windowWidth / 2);
                this.Top = (workingArea.Top + (workingHeight / 2)) - (windowHeight / 2);
                WindowState = WindowState.Normal;
            }
            catch (Exception ex)
            {
                // Errors are logged instead of thrown, so the constructor carries on.
                AppMain.LoggerShow(ex.ToString());
            }
        }
    }
}
