/*
 * A WPF window that runs the lightning protection zone calculation through Revit handlers. The
 * constructor registers four handlers on its own RevitTask, sets the checkbox defaults and centres
 * the window under the cursor. The Apply button is disabled while a run is in progress and chooses
 * a path from the selected tab. The TICO and TIRD tabs use methods CO and RD: a handler first
 * looks up family symbols by name, then a second handler receives the first symbol on the same
 * parameter object. Any other tab sends the sphere settings, taken as raw text from the text
 * boxes, to the sphere contour handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using RevitAsync;
using RevitAsync.Interfaces;
using SolvoRio.Handlers;
using System.Windows.Media.Media3D;

namespace SolvoRio.Views
{
    /// <summary>
    /// Логика взаимодействия для View_РасчетЗонЗащиты.xaml
    /// </summary>
    public partial class View_РасчетЗонЗащиты : Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static IntPtr REVIT_WINDOW { get; set; }
        /// <summary>
        /// Set in the constructor and cleared on close or when Apply closes the window.
        /// </summary>
        public static View_РасчетЗонЗащиты Instance { get; set; }
        
        private IRevitTask ScopedRevitTask { get; }
        private FamilySymbol CurrentFamilySymbol { get; set; }

        public View_РасчетЗонЗащиты()
        {
            this.InitializeComponent();
            this.Title = AppMain.VELTETEC + " | МЗиЗ - Расчет зон защиты";
            
            this.RestorePositionOnScreen();
            this.Closed += View_Closed;
            Instance = this;

            // Each RaiseNew call needs a handler registered here with matching parameter and
            // result types. Two handlers share the types handler_18_3_parameter and string, so
            // they are distinguished by handler type, and only the _2 variant is raised below.
            this.ScopedRevitTask = new RevitTask();
            this.ScopedRevitTask.Register<handler_18_parameter, ObservableCollection<FamilySymbol>>(new handler_18_1_get_family_sumbol());
            this.ScopedRevitTask.Register<handler_18_parameter, FamilyInstance>(new handler_18_2_raschet_zon_zaschiti());

            this.ScopedRevitTask.Register<handler_18_3_parameter, string>(new handler_18_3_create_kontur_for_sfera());
            this.ScopedRevitTask.Register<handler_18_3_parameter, string>(new handler_18_3_create_kontur_for_sfera_2());
            
            // Defaults: the single-sphere check is limited to the roof, and the outside-only
            // option is off.
            this.CheckOnlyRoof.IsChecked = true;
            this.CheckOnlyOutside.IsChecked = false;

            this.BtnApply.Click += BtnApply_Click;
        }

        private void BringToFront(IntPtr window)
        {
            View_РасчетЗонЗащиты.SetForegroundWindow(window);
        }

        private async void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button prevents a second click from starting another run while this
            // one is awaited. It is re-enabled at the end, after either catch has logged its
            // error.
            this.BtnApply.IsEnabled = false;

            // When AppMain.CloseWindows is set, the window closes before the calculation, and the
            // calculation still runs afterwards.
            if (AppMain.CloseWindows)
            {
                this.Close();
                Instance = null;
            }
            try
            {
                // The inner catch logs errors raised by the handlers, and the outer one logs
                // errors from RunAsync itself, so neither kind of error escapes the async void
                // handler.
                await RevitTask.RunAsync(async (uiapp) =>
                {
                    try
                    {

                        // Расчет зон защиты по 3-м методам

                        if (this.TICO.IsSelected) // (при двух молниеотводах)
                        {
                            var p = new handler_18_parameter
                            {
                                BuiltInCategory = BuiltInCategory.OST_GenericModel,
                                FamilyName = "Тело_защиты_от_двух_молниеприемников_СО_153_34_21_122_2003",
                                Method = RMethod.CO
                            };
                            // fs?.FirstOrDefault leaves FamilySymbol null when the lookup returns
                            // null or an empty collection. The same parameter object then carries
                            // the chosen symbol to the zone handler.
                            var fs = await ScopedRevitTask.RaiseNew<handler_18_1_get_family_sumbol, handler_18_parameter, ObservableCollection<FamilySymbol>>(p);
                            p.FamilySymbol = fs?.FirstOrDefault();
                            _ = await ScopedRevitTask.RaiseNew<handler_18_2_raschet_zon_zaschiti, handler_18_parameter, FamilyInstance>(p);
                        }
                        else if (this.TIRD.IsSelected) // (при двух молниеотводах)
                        {
                            var p = new handler_18_parameter
                            {
                                BuiltInCategory = BuiltInCategory.OST_GenericModel,
                                FamilyName = "Тело_защиты_от_двух_молниеприемников_РД_34_21_122_87",
                                Method = RMethod.RD
                            };
                            var fs = await ScopedRevitTask.RaiseNew<handler_18_1_get_family_sumbol, handler_18_parameter, ObservableCollection<FamilySymbol>>(p);
                            p.FamilySymbol = fs?.FirstOrDefault();
                            _ = await ScopedRevitTask.RaiseNew<handler_18_2_raschet_zon_zaschiti, handler_18_parameter, FamilyInstance>(p);
                        }
                        else // (при одиночном молниеотводе)
                        {
                            //Сфера одиночная

                            var p = new handler_18_3_parameter
                            {
                                BuiltInCategory = BuiltInCategory.OST_GenericModel,
                                FamilyNameVertex = "Сфера одиночная",
                                SferaRadiusText = this.TBSferaRadius.Text,
                                SferaVisotaText = this.TBSferaVisota.Text,
                                TochnostText = this.TBTochnost.Text,
                                BorderOffsetText = this.TBBorderOffset.Text,
                                LevelOffsetText = this.TBSmeschenie.Text,
                                Method = RMethod.KS,
                                CheckOnlyRoof = this.CheckOnlyRoof.IsChecked.GetValueOrDefault(),
                                CheckOnlyOutside = this.CheckOnlyOutside.IsChecked.GetValueOrDefault()
                            };
                            // The string that the handler returns is discarded.
                            _ = await ScopedRevitTask.RaiseNew<handler_18_3_create_kontur_for_sfera_2, handler_18_3_parameter, string>(p);
                        }
                    }
                    catch (Exception exx)
                    {
                        AppMain.LoggerShow(exx.ToString());
                    }
                });
            }
            catch (System.Exception exx)
            {
                AppMain.LoggerShow(exx.ToString());
            }
            this.BtnApply.IsEnabled = true;
        }

        private void View_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        /// <summary>
        /// Uses the same centring as in the grounding window: working-area pixels are divided by
        /// the DPI scale, and half the window size is subtracted from the centre of the area.
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                var ActiveScreen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);

                if (ActiveScreen != null)
                {
                    var W = this.Width;
                    var H = this.Height;

                    var SW = ActiveScreen.WorkingArea;
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    double PSW = ActiveScreen.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double PSH = ActiveScreen.WorkingArea.Size.Height / dpi.DpiScaleY;

                    this.Left = SW.Left / dpi.DpiScaleX + PSW / 2 - W / 2;
                    this.Top = SW.Top / dpi.DpiScaleY + PSH / 2 - H / 2;
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (System.Exception e)
            {
                AppMain.LoggerShow(e.ToString());
            }
        }
    }
}
