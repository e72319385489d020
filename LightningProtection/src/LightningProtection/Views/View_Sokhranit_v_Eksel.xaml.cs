/*
 * Shows the window for saving a specification, and all of its work is done by a
 * View_Сохранить_в_Эксель_DC data context. The filter button fills the combo box and the action
 * button runs the save. A static Instance points to the open window and is cleared on close. The
 * constructor centres the window on the primary monitor's work area.
 */
using System;
using System.Windows;

namespace LightningProtection.Views {
    public partial class View_Сохранить_в_Эксель : System.Windows.Window {
        /// <summary>
        /// Points to the last window constructed, and goes back to null once that window closes.
        /// </summary>
        public static View_Сохранить_в_Эксель Instance { get; set; }

        public View_Сохранить_в_Эксель() {
            this.InitializeComponent();
            this.DataContext = new View_Сохранить_в_Эксель_DC();
            Title = AppMain.VELTETEC + " | МЗиЗ - Сохранить спецификацию";
            RestorePositionOnScreen();
            Closed += onClosed;
            Instance = this;

            BtnAction.Click += BtnActione_Click;
            BtnFilter.Click += BtnFilter_Click;

            if(AppMain.VELTETEC.Equals("TELVITEC"))
                AppMain.SetTelvitecColors(Resources.MergedDictionaries);
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e) {
            (this.DataContext as View_Сохранить_в_Эксель_DC)?.SetItemsToComboBox();
        }

        private void BtnActione_Click(object sender, RoutedEventArgs e) {
            (this.DataContext as View_Сохранить_в_Эксель_DC)?.Action();
            if(AppMain.CloseWindows) {
                // Close raises Closed, whose handler already sets Instance to null.
                Close();
                Instance = null;
            }
        }

        private void onClosed(object sender, EventArgs e) {
            Instance = null;
        }
        public void RestorePositionOnScreen() {
            try {
                double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                // Get the height of primary monitor
                double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
                // Get the work area of primary monitor
                Rect workArea = SystemParameters.WorkArea;
                double workAreaWidth = SystemParameters.WorkArea.Width;
                double workAreaHeight = SystemParameters.WorkArea.Height;
                double wh = this.Width;
                double hi = this.Height;
                // For a 1920×1040 work area at (0,0) and an 800×600 window, Left becomes 560 and
                // Top becomes 220.
                Left = workArea.Left + workAreaWidth / 2 - wh / 2;
                Top = workArea.Top + workAreaHeight / 2 - hi / 2;
                WindowState = WindowState.Normal;
            } catch(Exception ex) {
                // A failure is only logged, so the window keeps its default position.
                AppMain.LoggerShow(ex.ToString(), null);
            }

        }
    }
}
