/*
 * A WPF data context for placing holders on ducts in Revit. It loads three groups of families and
 * their types from the open document: one for flat roofs, one for the Naklon case and one for
 * vertical conductors. It also holds the distance, margin and mode inputs the user enters. The
 * constructor registers three handlers on a scoped RevitTask; each later query or placement is
 * raised through that instance inside RevitTask.RunAsync. BtnActionEnabled is shared state: it is
 * cleared while the initial load or Apply runs, and the SetSymbols_* methods do nothing while it
 * is false.
 */
using Autodesk.Revit.DB;
using DelaunatorSharp;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LightningProtection.Views
{
    /// <summary>
    /// Every bound property raises PropertyChanged with its own name through OnPropertyChanged, so
    /// the view refreshes on each assignment even when the value is unchanged.
    /// </summary>
    public class View_ВставкаДержателей_DC : System.ComponentModel.INotifyPropertyChanged
    {

        private string _imageFileName;
        public string ImageFileName
        {
            get => _imageFileName;
            set { _imageFileName = value; OnPropertyChanged(nameof(ImageFileName)); }
        }

        /// <summary>
        /// Filled by SetFamiliesInComboBox or SetFamilies_Horizontal with the result of handler_10
        /// for the flat-roof family name; it may be null if that call fails before assignment.
        /// </summary>
        private ObservableCollection<Family> _Families_Horizontal;
        public ObservableCollection<Family> Families_Horizontal
        {
            get => _Families_Horizontal;
            set { _Families_Horizontal = value; OnPropertyChanged(nameof(Families_Horizontal)); }
        }

        /// <summary>
        /// Set to the first family of Families_Horizontal, or null when the list is empty or null;
        /// SetSymbols_Horizontal reads it to query the types.
        /// </summary>
        private Family _SelectedFamily_Horizontal;
        public Family SelectedFamily_Horizontal
        {
            get => _SelectedFamily_Horizontal;
            set { _SelectedFamily_Horizontal = value; OnPropertyChanged(nameof(SelectedFamily_Horizontal)); }
        }

        private ObservableCollection<FamilySymbol> _FamilySymbols_Horizontal;
        public ObservableCollection<FamilySymbol> FamilySymbols_Horizontal
        {
            get => _FamilySymbols_Horizontal;
            set { _FamilySymbols_Horizontal = value; OnPropertyChanged(nameof(FamilySymbols_Horizontal)); }
        }

        /// <summary>
        /// Passed to the placement handler as FamilySymbolForPloskayaKrovla; it is null when no
        /// type was found.
        /// </summary>
        private FamilySymbol _SelectedFamilySymbol_Horizontal;
        public FamilySymbol SelectedFamilySymbol_Horizontal
        {
            get => _SelectedFamilySymbol_Horizontal;
            set { _SelectedFamilySymbol_Horizontal = value; OnPropertyChanged(nameof(SelectedFamilySymbol_Horizontal)); }
        }

        private ObservableCollection<Family> _Families_Naklon;
        public ObservableCollection<Family> Families_Naklon
        {
            get => _Families_Naklon;
            set { _Families_Naklon = value; OnPropertyChanged(nameof(Families_Naklon)); }
        }

        private Family _SelectedFamily_Naklon;
        public Family SelectedFamily_Naklon
        {
            get => _SelectedFamily_Naklon;
            set { _SelectedFamily_Naklon = value; OnPropertyChanged(nameof(SelectedFamily_Naklon)); }
        }

        private ObservableCollection<FamilySymbol> _FamilySymbols_Naklon;
        public ObservableCollection<FamilySymbol> FamilySymbols_Naklon
        {
            get => _FamilySymbols_Naklon;
            set { _FamilySymbols_Naklon = value; OnPropertyChanged(nameof(FamilySymbols_Naklon)); }
        }

        private FamilySymbol _SelectedFamilySymbol_Naklon;
        public FamilySymbol SelectedFamilySymbol_Naklon
        {
            get => _SelectedFamilySymbol_Naklon;
            set { _SelectedFamilySymbol_Naklon = value; OnPropertyChanged(nameof(SelectedFamilySymbol_Naklon)); }
        }

        private ObservableCollection<Family> _Families_Vertical;
        public ObservableCollection<Family> Families_Vertical
        {
            get => _Families_Vertical;
            set { _Families_Vertical = value; OnPropertyChanged(nameof(Families_Vertical)); }
        }

        private Family _SelectedFamily_Vertical;
        public Family SelectedFamily_Vertical
        {
            get => _SelectedFamily_Vertical;
            set { _SelectedFamily_Vertical = value; OnPropertyChanged(nameof(SelectedFamily_Vertical)); }
        }

        private ObservableCollection<FamilySymbol> _FamilySymbols_Vertical;
        public ObservableCollection<FamilySymbol> FamilySymbols_Vertical
        {
            get => _FamilySymbols_Vertical;
            set { _FamilySymbols_Vertical = value; OnPropertyChanged(nameof(FamilySymbols_Vertical)); }
        }

        private FamilySymbol _SelectedFamilySymbol_Vertical;
        public FamilySymbol SelectedFamilySymbol_Vertical
        {
            get => _SelectedFamilySymbol_Vertical;
            set { _SelectedFamilySymbol_Vertical = value; OnPropertyChanged(nameof(SelectedFamilySymbol_Vertical)); }
        }

        /// <summary>
        /// Check_Vibor and Check_Vse form an exclusive pair; exactly one of them is true after
        /// either setter runs.
        /// </summary>
        private bool _Check_Vibor;
        public bool Check_Vibor
        {
            get
            {
                return _Check_Vibor;
            }
            set
            {
                // The other flag is written through its backing field rather than its property, so
                // the two setters do not call each other endlessly; both notifications are then
                // raised by hand.
                _Check_Vibor = value;
                _Check_Vse = !value;
                OnPropertyChanged(nameof(Check_Vse));
                OnPropertyChanged(nameof(Check_Vibor));

                // Example: Check_Vibor = true gives Vis_Img_Vibor and Vis_Text_Vibor Visible and
                // the two Vse values Hidden; Hidden still reserves layout space in WPF, unlike
                // Collapsed.
                this.Vis_Img_Vibor = value ? Visibility.Visible : Visibility.Hidden;
                this.Vis_Text_Vibor = value ? Visibility.Visible : Visibility.Hidden;
                this.Vis_Img_Vse = value ? Visibility.Hidden : Visibility.Visible;
                this.Vis_Text_Vse = value ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private bool _Check_Vse;
        public bool Check_Vse
        {
            get
            {
                return _Check_Vse;
            }
            set
            {
                // Mirror of the Check_Vibor setter. Setting Check_Vse = false is equivalent to
                // setting Check_Vibor = true.
                _Check_Vse = value;
                _Check_Vibor = !value;
                OnPropertyChanged(nameof(Check_Vse));
                OnPropertyChanged(nameof(Check_Vibor));

                this.Vis_Img_Vibor = value ? Visibility.Hidden : Visibility.Visible;
                this.Vis_Text_Vibor = value ? Visibility.Hidden : Visibility.Visible;
                this.Vis_Img_Vse = value ? Visibility.Visible : Visibility.Hidden;
                this.Vis_Text_Vse = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Visibility _Vis_Img_Vibor;
        public Visibility Vis_Img_Vibor
        {
            get => _Vis_Img_Vibor;
            set { _Vis_Img_Vibor = value; OnPropertyChanged(nameof(Vis_Img_Vibor)); }
        }

        private Visibility _Vis_Img_Vse;
        public Visibility Vis_Img_Vse
        {
            get => _Vis_Img_Vse;
            set { _Vis_Img_Vse = value; OnPropertyChanged(nameof(Vis_Img_Vse)); }
        }


        private Visibility _Vis_Text_Vibor;
        public Visibility Vis_Text_Vibor
        {
            get => _Vis_Text_Vibor;
            set { _Vis_Text_Vibor = value; OnPropertyChanged(nameof(Vis_Text_Vibor)); }
        }

        private Visibility _Vis_Text_Vse;
        public Visibility Vis_Text_Vse
        {
            get => _Vis_Text_Vse;
            set { _Vis_Text_Vse = value; OnPropertyChanged(nameof(Vis_Text_Vse)); }
        }

        /// <summary>
        /// The four text fields are kept as raw strings and passed to the handler unparsed as the
        /// *MMString fields; no validation happens here.
        /// </summary>
        private string _MinimalText;
        public string MinimalText
        {
            get => _MinimalText;
            set { _MinimalText = value; OnPropertyChanged(nameof(MinimalText)); }
        }

        private string _ShagText;
        public string ShagText
        {
            get => _ShagText;
            set { _ShagText = value; OnPropertyChanged(nameof(ShagText)); }
        }

        private string _OtstupText;
        public string OtstupText
        {
            get => _OtstupText;
            set { _OtstupText = value; OnPropertyChanged(nameof(OtstupText)); }
        }

        private string _OpuskText;
        public string OpuskText
        {
            get => _OpuskText;
            set { _OpuskText = value; OnPropertyChanged(nameof(OpuskText)); }
        }

        private bool _Center;
        public bool Center
        {
            get => _Center;
            set { _Center = value; OnPropertyChanged(nameof(Center)); }
        }

        private bool _StartOtherSide;
        public bool StartOtherSide
        {
            get => _StartOtherSide;
            set { _StartOtherSide = value; OnPropertyChanged(nameof(StartOtherSide)); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller passes nameof explicitly, so the CallerMemberName default is never used
        /// here.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Assigned once in the constructor; all handler calls in this class go through this
        /// instance, so the handlers registered there are the only ones it can raise.
        /// </summary>
        IRevitTask ScopedRevitTask { get; }

        /// <summary>
        /// Cleared at the start of Apply and SetFamiliesInComboBox and set again after their await;
        /// the SetSymbols_* guards read it to ignore calls made meanwhile.
        /// </summary>
        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get => _BtnActionEnabled;
            set { _BtnActionEnabled = value; OnPropertyChanged(nameof(BtnActionEnabled)); }
        }


        public View_ВставкаДержателей_DC()
        {
            this.ImageFileName = "";

            // The handlers are registered before SetFamiliesInComboBox, which raises handler_10
            // and handler_11.
            this.ScopedRevitTask = new RevitTask();
            this.ScopedRevitTask.Register(new handler_10_get_families_in_doc());
            this.ScopedRevitTask.Register(new handler_11_get_family_types_symbols_in_family());
            this.ScopedRevitTask.Register(new handler_13_place_derzhateli_on_ducts());

            // SetFamiliesInComboBox is async void, so the constructor does not wait for the load.
            // It continues at the first await that does not finish synchronously, and the defaults
            // below may be set before the families arrive.
            this.SetFamiliesInComboBox();
            // Setting Check_Vibor also sets Check_Vse to false and initialises all four visibility
            // values.
            this.Check_Vibor = true;
            this.ShagText = "1500";
            this.OtstupText = "100";
            this.MinimalText = "1000";
            this.OpuskText = "0";
        }


        /// <summary>
        /// Builds one handler_13_parameter from the current inputs and raises the placement handler
        /// once or several times. Because the method is async void, callers cannot await it;
        /// BtnActionEnabled is the visible signal that it finished.
        /// </summary>
        public async void Apply()
        {
            try { BtnActionEnabled = false; } catch { }

            // A null OtstupText becomes "100" while the other null texts become empty strings; the
            // ! operators only silence nullable warnings and do not stop nulls from reaching the
            // handler. AllDucts carries Check_Vse.
            var parameter = new handler_13_parameter()
            {
                ElementDistanceMMString = this.ShagText ?? "",
                MinimalConductorLenghtMMString = this.MinimalText ?? "",
                OpuskMMString = this.OpuskText ?? "",
                OtstupMMString = this.OtstupText ?? "100",
                FamilySymbolForPloskayaKrovla = this.SelectedFamilySymbol_Horizontal!,
                FamilySymbolForNaklonnayaKrovla = this.SelectedFamilySymbol_Naklon!,
                FamilySymbolForVertikalniiTokovod = this.SelectedFamilySymbol_Vertical!,
                Center = Center,
                StartOtherSide = StartOtherSide,
                AllDucts = this.Check_Vse
            };

            // The repeat loop is only reachable in the Check_Vibor mode; in the Check_Vse mode the
            // handler runs exactly once regardless of AppMain.RepeatApply.
            if (this.Check_Vibor is true)
            {
                await RevitTask.RunAsync(async app =>
                {
                    try
                    {
                        int i = 0;
                        // Proceed is reset before the loop so a stop from an earlier run does not
                        // block this one; the handler result can clear it below.
                        AppMain.Proceed = true;
                        if (AppMain.RepeatApply)
                        {
                            // Runs at most AppMain.RepeatCount times with the same parameter
                            // object. Example: RepeatCount = 3 and the second result contains
                            // "esc" gives two runs, then the loop ends. A RepeatCount of 0 or less
                            // runs nothing.
                            while (AppMain.Proceed && i < AppMain.RepeatCount)
                            {
                                var result = await this.ScopedRevitTask.RaiseNew<handler_13_place_derzhateli_on_ducts, handler_13_parameter, handler_13_result>(parameter);
                                // A null or empty handlerResult is ignored and the loop continues;
                                // only text containing "esc" stops it.
                                if (string.IsNullOrEmpty(result.handlerResult) is false)
                                {
                                    if (result.handlerResult.Contains("esc"))
                                    {
                                        AppMain.LoggerShow("ESC", null);
                                        AppMain.Proceed = false;
                                    }
                                }
                                i++;
                            }
                        }
                        else
                        {
                            // выполняем вставку!
                            var result = await this.ScopedRevitTask.RaiseNew<handler_13_place_derzhateli_on_ducts, handler_13_parameter, handler_13_result>(parameter);
                        }
                    }
                    catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
                });
            }
            else
            {
                // The Check_Vse mode: a single placement call, with errors logged rather than
                // thrown.
                await RevitTask.RunAsync(async app =>
                {
                    try
                    {
                        // выполняем вставку!
                        var result = await this.ScopedRevitTask.RaiseNew<handler_13_place_derzhateli_on_ducts, handler_13_parameter, handler_13_result>(parameter);
                    }
                    catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
                });
            }
            // Re-enabled after the RunAsync await returns. Because exceptions are caught inside
            // the lambda, a failed placement still reaches this line.
            try { BtnActionEnabled = true; } catch { }
        }



        /// <summary>
        /// Loads the three family lists and, for each, the types of the first family. Every call is
        /// in its own try block, so one failure is logged and the remaining queries still run.
        /// </summary>
        public async void SetFamiliesInComboBox()
        {
            try { BtnActionEnabled = false; } catch { }
            // Within each pair the families are queried first, because the type query reads the
            // SelectedFamily_* value that this step assigns.
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    // handler_10 receives a family-name string; the first match becomes the
                    // selection, or null when the list is empty or null.
                    Families_Horizontal = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатель проводника плоская кровля");
                    SelectedFamily_Horizontal = Families_Horizontal?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }

                try
                {
                    // If the family query above threw, SelectedFamily_Horizontal keeps its earlier
                    // value, null on first load, and that value is still passed here.
                    FamilySymbols_Horizontal = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Horizontal);
                    SelectedFamilySymbol_Horizontal = FamilySymbols_Horizontal?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }



                try
                {
                    // Same steps as the flat-roof pair, with the family-name string for the Naklon
                    // list.
                    Families_Naklon = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатель на наклонную кровлю");
                    SelectedFamily_Naklon = Families_Naklon?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }

                try
                {
                    FamilySymbols_Naklon = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Naklon);
                    SelectedFamilySymbol_Naklon = FamilySymbols_Naklon?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }




                try
                {
                    // Same steps again for the vertical-conductor list, with its own family-name
                    // string.
                    Families_Vertical = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатели вертикальных токоотводов");
                    SelectedFamily_Vertical = Families_Vertical?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }

                try
                {
                    FamilySymbols_Vertical = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Vertical);
                    SelectedFamilySymbol_Vertical = FamilySymbols_Vertical?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
            // Only from here on do the SetSymbols_* methods respond, so selection changes made
            // during the load do not start extra type queries.
            try { BtnActionEnabled = true; } catch { }
        }




        /// <summary>
        /// Reloads only the flat-roof families and selects the first. Unlike SetFamiliesInComboBox,
        /// it neither touches BtnActionEnabled nor reloads the types.
        /// </summary>
        public async void SetFamilies_Horizontal()
        {
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    Families_Horizontal = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатель проводника плоская кровля");
                    SelectedFamily_Horizontal = Families_Horizontal?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }

        /// <summary>
        /// Requeries the types for the current SelectedFamily_Horizontal and selects the first. It
        /// returns at once while BtnActionEnabled is false, which is the case during the initial
        /// load and Apply.
        /// </summary>
        public async void SetSymbols_Horizontal()
        {
            if (this.BtnActionEnabled is false) return;
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    FamilySymbols_Horizontal = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Horizontal);
                    SelectedFamilySymbol_Horizontal = FamilySymbols_Horizontal?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }



        /// <summary>
        /// Reloads only the Naklon families; the types are left as they are until SetSymbols_Naklon
        /// runs.
        /// </summary>
        public async void SetFamilies_Naklon()
        {
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    Families_Naklon = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатель на наклонную кровлю");
                    SelectedFamily_Naklon = Families_Naklon?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }

        /// <summary>
        /// Guarded by BtnActionEnabled like the other SetSymbols_* methods; it replaces the Naklon
        /// type list and resets its selection to the first entry, or null.
        /// </summary>
        public async void SetSymbols_Naklon()
        {if (this.BtnActionEnabled is false) return;
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    FamilySymbols_Naklon = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Naklon);
                    SelectedFamilySymbol_Naklon = FamilySymbols_Naklon?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }




        /// <summary>
        /// Reloads only the vertical-conductor families and selects the first, without changing
        /// BtnActionEnabled.
        /// </summary>
        public async void SetFamilies_Vertical()
        {
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    Families_Vertical = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>(@"Держатели вертикальных токоотводов");
                    SelectedFamily_Vertical = Families_Vertical?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }

        /// <summary>
        /// Requeries the types for SelectedFamily_Vertical; a null family is passed through to
        /// handler_11 unchanged, and any exception is logged.
        /// </summary>
        public async void SetSymbols_Vertical()
        {
            if (this.BtnActionEnabled is false) return;
            await RevitTask.RunAsync(async app =>
            {
                try
                {
                    FamilySymbols_Vertical = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily_Vertical);
                    SelectedFamilySymbol_Vertical = FamilySymbols_Vertical?.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString(), null); }
            });
        }

    }
}
