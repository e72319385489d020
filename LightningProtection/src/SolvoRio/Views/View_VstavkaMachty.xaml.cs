/*
 * Drives the window for placing a lightning mast. The constructor creates the data context,
 * centres the window on the monitor under the mouse, records itself in the static Instance and
 * wires the family combo box and the run button. Choosing a family asks the data context to refill
 * the type combo box. The run button calls Action and closes the window only when
 * AppMain.CloseWindows is set. Instance goes back to null whenever the window closes.
 */
using System;
using System.Windows;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using SolvoRio.Classes;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаМачты.xaml
    /// </summary>
    public partial class View_ВставкаМачты : Window
    {
        /// <summary>
        /// Сохранить дескриптор окна REVIT
        /// </summary>
        public static nint REVIT_WINDOW { get; set; }

        public static View_ВставкаМачты Instance { get; set; } = null;

        /// <summary> Конструктор </summary>
        public View_ВставкаМачты()
        {
            InitializeComponent();
            // The data context exists before the family handler is attached, so
            // SetItemsToSymbolsCombobox runs only for selections made after construction.
            DataContext = new View_ВставкаМачты_DC();
            // Главный заголовок
            Title = AppMain.OSTEC + " | МЗиЗ - " + "Установить молниеприемную мачту";
            RestorePositionOnScreen();
            Closed += new EventHandler(this.onClosed);
            // Окно постоянное 
            Instance = this;

            // Событие - Выбор типоразмера мачты
            CBFamilies.SelectionChanged += new SelectionChangedEventHandler(this.CBFamilies_SelectionChanged);
            // Событие кнопка Выполнить
            BtnAction.Click += new RoutedEventHandler(this.BtnAction_Click);
        }
        private void BringToFront(IntPtr window) { SetForegroundWindow(window); }

        /// <summary> Событие - Выбор типоразмера мачты</summary>
        private void CBFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The types shown depend on the family currently selected, so they are rebuilt on
            // every family change.
            if (this.DataContext is View_ВставкаМачты_DC dataContext)
                dataContext.SetItemsToSymbolsCombobox();
        }
        private void onClosed(object sender, EventArgs e)
        {
            // Очистить ссылку на окно в статическом объекте
            Instance = null;
        }
        public void RestorePositionOnScreen()
        {
            try
            {
                // Centres the window in the working area of the monitor under the pointer. The
                // screen's pixel values are divided by the DPI scale, so at scale 2 a 3840-wide
                // area counts as 2048... at scale 2 a 3840-wide area counts as 1920 units.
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
                    Left = W + ((w / 2) - (windowW / 2));
                    Top = H + ((h / 2) - (windowH / 2));
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception exc)
            {
                // A failure here is only logged, leaving the window at its default position.
                AppMain.LoggerShow(exc.ToString());
            }
        }
        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ВставкаМачты_DC dataContext)
                dataContext.Action();

            // Закрыть окно
            if (AppMain.CloseWindows)
            {
                // With AppMain.CloseWindows off, the window stays open and Action can be run
                // again.
                this.Close();
                Instance = null;
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
