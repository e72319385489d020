/*
 * A WPF window for the protection-zone calculation. It keeps the open window in the static
 * Instance and registers four handlers with its own RevitTask. On Apply it chooses a branch by
 * which of TICO or TIRD is selected. The first two branches fetch the symbols of a named
 * generic-model family and raise handler_18_2_raschet_zon_zaschiti with the first symbol.
 * Otherwise the sphere fields are passed as raw text, together with both checkboxes, to
 * handler_18_3_create_kontur_for_sfera_2. Errors go to AppMain.LoggerShow, and Apply stays
 * disabled until a run ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;

namespace LightningProtection.Views {

    public partial class View_РасчетЗонЗащиты : Window {
        /// <summary>
        /// Holds the open window or null. It is set in the constructor and cleared by the Closed
        /// handler and when Apply closes the window.
        /// </summary>
        public static View_РасчетЗонЗащиты Instance { get; set; }

        private IRevitTask ScopedRevitTask { get; }

        private FamilySymbol CurrentFamilySymbol { get; set; }

        public View_РасчетЗонЗащиты() {
            InitializeComponent();

            Title = AppMain.VELTETEC + " | МЗиЗ - Расчет зон защиты";
            RestorePositionOnScreen();
            Closed += View_Closed;
            Instance = this;
            // Each handler is registered with its parameter and result types. BtnApply_Click later
            // raises handlers with the same type arguments.
            this.ScopedRevitTask = new RevitTask();
            this.ScopedRevitTask.Register<handler_18_parameter, ObservableCollection<FamilySymbol>>(new handler_18_1_get_family_sumbol());
            this.ScopedRevitTask.Register<handler_18_parameter, FamilyInstance>(new handler_18_2_raschet_zon_zaschiti());
            this.ScopedRevitTask.Register<handler_18_3_parameter, string>(new handler_18_3_create_kontur_for_sfera());
            this.ScopedRevitTask.Register<handler_18_3_parameter, string>(new handler_18_3_create_kontur_for_sfera_2());

            // These are the checkbox states the sphere branch reads on the first Apply unless the
            // user changes them.
            CheckOnlyRoof.IsChecked = true;
            CheckOnlyOutside.IsChecked = false;

            BtnApply.Click += BtnApply_Click;

            // The TELVITEC colours are merged only when AppMain.VELTETEC equals that exact string;
            // otherwise the window keeps the resources from its XAML.
            if(AppMain.VELTETEC.Equals("TELVITEC"))
                AppMain.SetTelvitecColors(Resources.MergedDictionaries);
        }

        private async void BtnApply_Click(object sender, RoutedEventArgs e) {
            // Disabling the button keeps a second click from starting another run while this one
            // is awaited. The button is re-enabled after both catch blocks, whether the run failed
            // or not.
            BtnApply.IsEnabled = false;
            // When AppMain.CloseWindows is true, the window closes before the calculation runs.
            // The field values are still read afterwards from the closed window's control objects.
            if(AppMain.CloseWindows) {
                Close();
                Instance = null;
            }
            try {
                // The lambda runs through RevitTask.RunAsync, which hands it a UIApplication. Its
                // own try block logs handler failures before they reach the outer catch.
                await RevitAsync.RevitTask.RunAsync(async (Autodesk.Revit.UI.UIApplication uiapp) => {
                    try {
                        Autodesk.Revit.DB.FamilyInstance fis;
                        handler_18_3_parameter parameter_18_3;
                        if(this.TICO.IsSelected) {
                            // The two branches differ only in the family name and the RMethod
                            // value they pass.
                            var parameter = new handler_18_parameter() { BuiltInCategory = BuiltInCategory.OST_GenericModel, FamilyName = "Тело_защиты_от_двух_молниеприемников_СО_153_34_21_122_2003", Method = RMethod.CO };
                            var fsCollection = await this.ScopedRevitTask.RaiseNew<handler_18_1_get_family_sumbol, handler_18_parameter, ObservableCollection<FamilySymbol>>(parameter);
                            // An empty or null collection leaves FamilySymbol null, and the second
                            // handler is still raised with that value.
                            parameter.FamilySymbol = fsCollection?.FirstOrDefault();
                            fis = await this.ScopedRevitTask.RaiseNew<handler_18_2_raschet_zon_zaschiti, handler_18_parameter, Autodesk.Revit.DB.FamilyInstance>(parameter);
                        } else if(this.TIRD.IsSelected) {
                            var parameter = new handler_18_parameter() { BuiltInCategory = BuiltInCategory.OST_GenericModel, FamilyName = "Тело_защиты_от_двух_молниеприемников_РД_34_21_122_87", Method = RMethod.RD };
                            var fsCollection = await this.ScopedRevitTask.RaiseNew<handler_18_1_get_family_sumbol, handler_18_parameter, ObservableCollection<FamilySymbol>>(parameter);
                            parameter.FamilySymbol = fsCollection?.FirstOrDefault();
                            fis = await this.ScopedRevitTask.RaiseNew<handler_18_2_raschet_zon_zaschiti, handler_18_parameter, Autodesk.Revit.DB.FamilyInstance>(parameter);
                        } else {
                            // The text fields go out as strings, unparsed, so this window rejects
                            // no input.
                            parameter_18_3 = new handler_18_3_parameter() {
                                BuiltInCategory = BuiltInCategory.OST_GenericModel,
                                FamilyNameVertex = "Сфера одиночная",
                                SferaRadiusText = this.TBSferaRadius.Text,
                                SferaVisotaText = this.TBSferaVisota.Text,
                                TochnostText = this.TBTochnost.Text,
                                BorderOffsetText = this.TBBorderOffset.Text,
                                LevelOffsetText = this.TBSmeschenie.Text,
                                Method = RMethod.KS
                            };
                            // .Value needs IsChecked to be non-null. The constructor sets both
                            // boxes; a null would throw into the inner catch.
                            parameter_18_3.CheckOnlyRoof = this.CheckOnlyRoof.IsChecked.Value;
                            parameter_18_3.CheckOnlyOutside = this.CheckOnlyOutside.IsChecked.Value;
                            var str = await this.ScopedRevitTask.RaiseNew<handler_18_3_create_kontur_for_sfera_2, handler_18_3_parameter, string>(parameter_18_3);
                        }
                    } catch(Exception ex) {
                        AppMain.LoggerShow(ex.ToString(), null);
                    }
                });
            } catch(Exception ex) {
                AppMain.LoggerShow(ex.ToString(), null);
            }
            BtnApply.IsEnabled = true;
        }

        private void View_Closed(object sender, EventArgs e) {
            Instance = null;
        }
        /// <summary>
        /// Nothing saved is restored: the window is centred in the primary monitor's work area. For
        /// example, a 1920×1040 work area at 0,0 and a 600×400 window give Left 1920/2 − 300 = 660
        /// and Top 1040/2 − 200 = 320.
        /// </summary>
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
                Left = workArea.Left + workAreaWidth / 2 - wh / 2;
                Top = workArea.Top + workAreaHeight / 2 - hi / 2;
                // Returning to the normal state takes a minimised or maximised window out of that
                // state so the new Left and Top take effect.
                WindowState = WindowState.Normal;
            } catch(Exception ex) {
                AppMain.LoggerShow(ex.ToString(), null);
            }
        }
    }
}
