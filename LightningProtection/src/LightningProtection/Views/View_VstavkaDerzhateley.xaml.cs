/*
 * Code-behind for a window whose logic is delegated to a View_ВставкаДержателей_DC view model,
 * created here as the DataContext. The constructor centres the window, wires the family combo
 * boxes and the action button, and publishes the window through the static Instance property until
 * it closes. Each combo box selection change calls the matching SetSymbols method on the view
 * model. The action button calls Apply, then closes the window only when AppMain.CloseWindows is
 * set. Two checkboxes act as an exclusive pair that also toggles four document-scope indicators.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Autodesk.Revit.DB.Electrical;

using LightningProtection.Class;
using LightningProtection.ViewModels;



namespace LightningProtection.Views {
    public partial class View_ВставкаДержателей {
        /// <summary>
        /// Set to the newest window in the constructor and cleared on close, so it is non-null only
        /// while that window is open.
        /// </summary>
        public static View_ВставкаДержателей Instance { get; set; }

        public View_ВставкаДержателей() {
            InitializeComponent();
            DataContext = new View_ВставкаДержателей_DC();
            Title = AppMain.VELTETEC + " | МЗиЗ - Расстановка держателей";
            // Centring here uses the Width and Height the window already has after
            // InitializeComponent.
            RestorePositionOnScreen();
            Closed += InsertDerzhatelView_Closed;
            Instance = this;

            CBHorizDerzhatelFamilies.SelectionChanged += CBHorizDerzhatelFamilies_SelectionChanged;
            CBVertDerzhatelFamilies.SelectionChanged += CBVertDerzhatelFamilies_SelectionChanged;
            CBNaklDerzhatelFamilies.SelectionChanged += CBNaklDerzhatelFamilies_SelectionChanged;
            BtnAction.Click += BtnAction_Click;

            // The colour swap applies only for the "TELVITEC" value of AppMain.VELTETEC.
            if(AppMain.VELTETEC.Equals("TELVITEC")){
                AppMain.SetTelvitecColors(Resources.MergedDictionaries);
            }
        }
        private void BtnAction_Click(object sender, RoutedEventArgs e) {
            if (DataContext is View_ВставкаДержателей_DC viewModel) {
                viewModel.Apply();
            }
            // When AppMain.CloseWindows is false, the window stays open after Apply so it can be
            // run again.
            if (AppMain.CloseWindows) {
                Close();
                Instance = null;
            }
        }
        /// <summary>
        /// Each click sets the other checkbox to the opposite state and flips all four indicators,
        /// so they follow the click count rather than reading the checked state.
        /// </summary>
        private void CBAllConductors_Click(object sender, RoutedEventArgs e) {
            CBChoseConductors.IsChecked = !CBAllConductors.IsChecked.Value;
            TBAllInDoc.Visibility = TBAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgAllInDoc.Visibility = ImgAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            TBPointInDoc.Visibility = TBPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgPointInDoc.Visibility = ImgPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
        private void CBChoseConductors_Click(object sender, RoutedEventArgs e) {
            CBAllConductors.IsChecked = !CBChoseConductors.IsChecked.Value;
            TBAllInDoc.Visibility = TBAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgAllInDoc.Visibility = ImgAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            TBPointInDoc.Visibility = TBPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgPointInDoc.Visibility = ImgPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Runs on every close path, whether the button or the window frame, so Instance never
        /// points at a closed window.
        /// </summary>
        private void InsertDerzhatelView_Closed(object sender, EventArgs e) {
            Instance = null;
        }
        public void RestorePositionOnScreen() {
            try {
                Rect workingArea = SystemParameters.WorkArea;
                Double width = SystemParameters.WorkArea.Width;
                Double height = SystemParameters.WorkArea.Height;
                Double windowWidth = Width;
                Double windowHeight = Height;
                // Example: a work area at Left 0 with width 1920 and an 800-wide window gives Left
                // = 0 + 960 - 400 = 560.
                Left = workingArea.Left + (width / 2) - (windowWidth / 2);
                Top = workingArea.Top + (height / 2) - (windowHeight / 2);
                WindowState = WindowState.Normal;
            } catch (Exception e) {
                AppMain.LoggerShow(e.ToString(), null);
            }
        }
        /// <summary>
        /// The three selection handlers ignore the sender and act only when the DataContext is
        /// still the expected view model type.
        /// </summary>
        private void CBHorizDerzhatelFamilies_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (DataContext is View_ВставкаДержателей_DC viewModel) viewModel.SetSymbols_Horizontal();
        }
        private void CBVertDerzhatelFamilies_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (DataContext is View_ВставкаДержателей_DC viewModel) viewModel.SetSymbols_Vertical();
        }
        private void CBNaklDerzhatelFamilies_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (DataContext is View_ВставкаДержателей_DC viewModel) viewModel.SetSymbols_Naklon();
        }
    }
}
