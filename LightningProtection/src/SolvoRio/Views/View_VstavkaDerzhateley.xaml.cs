/*
 * Drives the holder-placement window. The constructor creates the data context, centres the window
 * on the monitor under the mouse, records itself in the static Instance and subscribes to three
 * family combo boxes and the run button. Picking a family in the horizontal, vertical or inclined
 * combo box asks the data context to refresh the matching types. The run button calls Apply and
 * closes the window only when AppMain.CloseWindows is set. Two check boxes are kept opposite each
 * other, and four texts and images are toggled in step with them.
 */
using System;
using System.Windows;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using SolvoRio.Classes;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаДержателей.xaml
    /// </summary>
    public partial class View_ВставкаДержателей : Window
    {
        /// <summary>
        /// Сохранить дескриптор окна REVIT
        /// </summary>
        public static nint REVIT_WINDOW { get; set; }

        /// <summary>
        /// Holds the open window, or null; it is set in the constructor and reset whenever the
        /// window closes.
        /// </summary>
        public static View_ВставкаДержателей Instance { get; set; } = null;

        /// <summary> Конструктор </summary>
        public View_ВставкаДержателей()
        {
            InitializeComponent();
            // The data context is assigned before the combo box handlers are attached below. Any
            // selection change raised earlier in the constructor therefore does not call the
            // SetSymbols methods.
            DataContext = new View_ВставкаДержателей_DC();
            // Главный заголовок
            Title = AppMain.OSTEC + " | МЗиЗ - " + "Расстановка держателей";
            RestorePositionOnScreen();
            Closed += new EventHandler(this.InsertDerzhatelView_Closed);
            // Окно постоянное 
            Instance = this;

            // Событие - Выбор типоразмера горизонтального держателя
            CBHorizDerzhatelFamilies.SelectionChanged += CBHorizDerzhatelFamilies_SelectionChanged;
            // Событие - Выбор типоразмера вертикального держателя
            CBVertDerzhatelFamilies.SelectionChanged += CBVertDerzhatelFamilies_SelectionChanged;
            // Событие - Выбор типоразмера наклонного держателя
            CBNaklDerzhatelFamilies.SelectionChanged += CBNaklDerzhatelFamilies_SelectionChanged;
            // Событие кнопка Выполнить
            BtnAction.Click += new RoutedEventHandler(this.BtnAction_Click);
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not the expected type, nothing is applied, but the close rule
            // below still runs.
            if (this.DataContext is View_ВставкаДержателей_DC dataContext)
                dataContext.Apply();

            // Закрыть окно
            if (AppMain.CloseWindows)
            {
                // Without AppMain.CloseWindows the window stays open, so Apply can be run again
                // with changed settings.
                this.Close();
                Instance = null;
            }
        }
        /// <summary>
        /// Keeps the two boxes opposite: checking this one unchecks the other. Every click flips
        /// all four texts and images, whatever the new state is. Their visibility therefore matches
        /// the boxes only as long as it matched them at the start.
        /// </summary>
        private void CBAllConductors_Click(object sender, RoutedEventArgs e)
        {
            // Обратная крыжка
            CBChoseConductors.IsChecked = !CBAllConductors.IsChecked.Value;
            // Переключаем видимость текстов и картинок
            TBAllInDoc.Visibility = TBAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgAllInDoc.Visibility = ImgAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            TBPointInDoc.Visibility = TBPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgPointInDoc.Visibility = ImgPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Mirror of the handler above with the roles swapped. Both handlers must flip the same
        /// four elements, or the texts and images drift out of step with the boxes.
        /// </summary>
        private void CBChoseConductors_Click(object sender, RoutedEventArgs e)
        {
            // Обратная крыжка
            CBAllConductors.IsChecked = !CBChoseConductors.IsChecked.Value;
            // Переключаем видимость текстов и картинок
            TBAllInDoc.Visibility = TBAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgAllInDoc.Visibility = ImgAllInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            TBPointInDoc.Visibility = TBPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            ImgPointInDoc.Visibility = ImgPointInDoc.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
        private void InsertDerzhatelView_Closed(object sender, EventArgs e)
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
        /// Centres the window in the working area of the monitor under the mouse, dividing
        /// device-pixel screen values by the DPI scale to get WPF units.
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
                    // Example: working area at X 0 and width 2560 at scale 1.25 give w 2048; a
                    // window Width of 600 gives Left = 0 + 1024 - 300 = 724.
                    Left = W + ((w / 2) - (windowW / 2));
                    Top = H + ((h / 2) - (windowH / 2));
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception exc)
            {
                // Errors are logged instead of thrown, so the constructor still finishes.
                AppMain.LoggerShow(exc.ToString());
            }
        }

        /// <summary> Событие - Выбор типоразмера горизонтального держателя </summary>
        private void CBHorizDerzhatelFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refreshes the horizontal holder types for the newly picked family; the vertical and
            // inclined handlers below do the same for their own lists.
            if (DataContext is View_ВставкаДержателей_DC dataContext)
                dataContext.SetSymbols_Horizontal();
        }
        /// <summary> Событие - Выбор типоразмера вертикального держателя </summary>
        private void CBVertDerzhatelFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is View_ВставкаДержателей_DC dataContext)
                dataContext.SetSymbols_Vertical();
        }
        /// <summary> Событие - Выбор типоразмера наклонного держателя </summary>
        private void CBNaklDerzhatelFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is View_ВставкаДержателей_DC dataContext)
                dataContext.SetSymbols_Naklon();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
