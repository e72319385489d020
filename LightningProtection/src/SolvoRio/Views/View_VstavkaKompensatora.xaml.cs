/*
 * A WPF window opened inside Revit for placing a compensator on a conductor. The constructor loads
 * the markup, sets a View_ВставкаКомпенсатора_DC as data context, centers the window on the screen
 * under the cursor, and publishes itself in the static Instance. The action button hands the work
 * to the data context's Action, then closes the window only when AppMain.CloseWindows is set.
 * Instance is shared state that every close path resets to null.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LightningProtection.Model;
using LightningProtection.RevitCommands;
using RevitAsync;
using RevitAsync.Interfaces;
using RevitAsync.Revit.Selection.Enums;
using System;
using System.Windows;
using FileStream = System.IO.FileStream;
using Window = System.Windows.Window;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using RevitAsync.Extensions;
using System.Windows.Data;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;

using Application = Autodesk.Revit.ApplicationServices.Application;
using Binding = System.Windows.Data.Binding;
using DataGrid = System.Windows.Controls.DataGrid;

namespace LightningProtection.Views
{
    /// <summary>
    /// Логика взаимодействия для View_ВставкаКомпенсатора.xaml
    /// </summary>
    public partial class View_ВставкаКомпенсатора : Window
    {
        /// <summary>
        ///Handle - окна Revit для последующего связывания с ним через user32.dll
        /// </summary>
        public static nint REVIT_WINDOW { get; set; }

        /// <summary>
        ///Инстанция окна
        /// </summary>
        public static View_ВставкаКомпенсатора Instance { get; set; } = null;

        /// <summary>
        ///Окно выше остальных
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hWnd);

        /// <summary>
        ///Окно вверху остальных но не имеющее фокуса
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(nint hWnd, int nCmdShow);

        /// <summary>
        ///IRevitTask из RevitAsync
        /// </summary>
        private IRevitTask ScopedRevitTask { get; }
        private FamilySymbol CurrentFamilySymbol { get; set; }
        private double AngleToX { get; set; }
        private double AngleToZ { get; set; }
        /// <summary>
        /// Starts at 400 mm, converted with MMIntoFeet.
        /// </summary>
        private double DistanceBtwConnectors { get; set; } = DoubleIntExtension.MMIntoFeet(400);
        
        public View_ВставкаКомпенсатора()
        {
            InitializeComponent();

            // The click handler only runs Action while the data context is still this type; any
            // other object makes the button do nothing.
            this.DataContext = new View_ВставкаКомпенсатора_DC();
            this.Title = AppMain.VELTETEC + " | МЗиЗ - Установить компенсатор на проводник";

            // Centering happens here, before the window is shown.
            this.RestorePositionOnScreen();

            this.Closed += View_Closed;
            // Other code can reach the open window through Instance until it closes.
            Instance = this;

            BtnAction.Click += BtnAction_Click;
        }

        private void BringToFront(nint window)
        {
            // The handle passed in, such as REVIT_WINDOW, is brought to the foreground.
            SetForegroundWindow(window);
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ВставкаКомпенсатора_DC dataContext)
            {
                // Action runs first, so the work finishes even when the window then closes.
                dataContext.Action();
            }

            if (AppMain.CloseWindows)
            {
                // Closing raises Closed, which also resets Instance.
                Close();
                Instance = null;
            }
        }

        /// <summary>
        ///Событие закрытия окна
        /// </summary>
        private void View_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Размещает окно по центру экрана, на котором находится курсор
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                // The screen is picked by the cursor position, so the window opens on the monitor
                // the user is working on.
                var screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);

                if (screen != null)
                {
                    //Получаем высоту и ширину окна
                    double thisWindowWidth = Width;
                    double thisWindowHeight = Height;

                    // Получаем границы экрана
                    var rect = screen.WorkingArea;

                    // WorkingArea is in device pixels; convert to device-independent units used by Left/Top.
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);

                    // Example at a 1.25 scale: a 2560×1440 working area at 0,0 becomes 2048×1152
                    // units, so a 400×300 window gets Left 1024−200=824 and Top 576−150=426.
                    double screenWidth = screen.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double screenHeight = screen.WorkingArea.Size.Height / dpi.DpiScaleY;
                    this.Left = rect.Left / dpi.DpiScaleX + (screenWidth / 2) - (thisWindowWidth / 2);
                    this.Top = rect.Top / dpi.DpiScaleY + (screenHeight / 2) - (thisWindowHeight / 2);

                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the window keeps its markup position.
                AppMain.LoggerShow(ex.ToString());
            }
        }
    }
}
