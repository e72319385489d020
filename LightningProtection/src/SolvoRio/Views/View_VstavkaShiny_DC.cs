/*
 * Backs a WPF window that places instances of a chosen family type in Revit. The constructor
 * registers three handlers and starts loading the families; the first one is selected, and from it
 * come the type list, name, description and preview image path. Action parses an offset from
 * VisheUrovniaText and sends it with the selected type to the placement handler, either once or
 * repeatedly. A repeated run ends when a result reports "esc". All Revit calls run inside
 * RevitTask.RunAsync, and errors are logged through AppMain.LoggerShow rather than rethrown.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LightningProtection.Views
{
    public class View_ВставкаШины_DC : INotifyPropertyChanged
    {
        private string _imageFileName;
        private string _Naimenovanie;
        private string _Opisanie;
        private ObservableCollection<Family> _Families;
        private Family _SelectedFamily;
        private ObservableCollection<FamilySymbol> _FamilySymbols;
        private FamilySymbol _SelectedFamilySymbol;
        /// <summary>
        /// Offset text bound to the window; Action parses it and uses 0 when it does not parse.
        /// </summary>
        private string _VisheUrovniaText;


        /// <summary>
        /// Starts as an empty string. It becomes a path under AppMain.RevitFamiliesFolderPath once
        /// the selected type's family is found in the JSON list.
        /// </summary>
        public string ImageFileName
        {
            get => _imageFileName;
            set
            {
                _imageFileName = value;
                OnPropertyChanged();
            }
        }

        public string Naimenovanie
        {
            get => _Naimenovanie;
            set
            {
                _Naimenovanie = value;
                OnPropertyChanged();
            }
        }

        public string Opisanie
        {
            get => _Opisanie;
            set
            {
                _Opisanie = value;
                OnPropertyChanged();
            }
        }


        public ObservableCollection<Family> Families
        {
            get => _Families;
            set
            {
                _Families = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this only raises PropertyChanged and does not reload FamilySymbols; the type
        /// list is refilled only by SetItemsToSymbolsCombobox.
        /// </summary>
        public Family SelectedFamily
        {
            get => _SelectedFamily;
            set
            {
                _SelectedFamily = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FamilySymbol> FamilySymbols
        {
            get => _FamilySymbols;
            set
            {
                _FamilySymbols = value;
                OnPropertyChanged();
            }
        }

        public FamilySymbol SelectedFamilySymbol
        {
            get => _SelectedFamilySymbol;
            set
            {
                _SelectedFamilySymbol = value;
                OnPropertyChanged();
            }
        }

        public string VisheUrovniaText
        {
            get => _VisheUrovniaText;
            set
            {
                _VisheUrovniaText = value;
                OnPropertyChanged();
            }
        }


        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        // Этот метод вызывается при каждом изменении свойства
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion


        #region RevitTask
        private IRevitTask ScopedRevitTask { get; }
        #endregion


        #region BtnActionEnabled

        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get => _BtnActionEnabled;
            set
            {
                _BtnActionEnabled = value;
                OnPropertyChanged();
            }
        }
        #endregion


        public View_ВставкаШины_DC()
        {
            ImageFileName = "";
            ScopedRevitTask = new RevitTask();
            ScopedRevitTask.Register<string, ObservableCollection<Family>>(new handler_10_get_families_in_doc());
            ScopedRevitTask.Register<Family, ObservableCollection<FamilySymbol>>(new handler_11_get_family_types_symbols_in_family());
            ScopedRevitTask.Register<handler_12_1_parameter, handler_12_1_result>(new handler_12_1_place_new_instance());

            // This is async void and starts without waiting. The symbol list, which reads
            // SelectedFamily, is filled once the family list has set it.
            SetItemsToFamilyComboBox();

            VisheUrovniaText = "0";
            BtnActionEnabled = true;
        }

        public async void Action()
        {
            BtnActionEnabled = false;

            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    // Text that does not parse gives 0, which needs no conversion. Otherwise, for
                    // example, "1500" parses to 1500 and is passed through MMIntoFeet before it
                    // reaches the handler.
                    if (!double.TryParse(VisheUrovniaText, out double offset))
                        offset = 0;
                    else
                        offset = offset.MMIntoFeet();

                    // Reset for each click. The loop checks it before every pass, and the "esc"
                    // check below clears it.
                    AppMain.Proceed = true;

                    if (AppMain.RepeatApply)
                    {
                        for (int i = 0; AppMain.Proceed && i < AppMain.RepeatCount; i++)
                        {

                            // A new parameter object is built on each pass from the current
                            // SelectedFamilySymbol, so a selection change shows up in later
                            // passes.
                            var result = await ScopedRevitTask.RaiseNew<handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>(new handler_12_1_parameter()
                            {
                                FamilySymbol = SelectedFamilySymbol,
                                INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                                ONLEVEL = ONLEVEL.ZERO
                            });
                            // A handlerResult containing "esc" clears Proceed, so the loop stops
                            // after this pass. With RepeatCount 5 and "esc" on the second pass,
                            // only two placement requests are made.
                            if (result.handlerResult.Contains("esc")) AppMain.Proceed = false;
                        }
                    }
                    else
                    {
                        // In single mode the result is awaited but never inspected.
                        await ScopedRevitTask.RaiseNew<handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>(new handler_12_1_parameter()
                        {
                            FamilySymbol = SelectedFamilySymbol,
                            INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                            ONLEVEL = ONLEVEL.ZERO
                        });
                    }
                }
                catch (Exception exc)
                {
                    AppMain.LoggerShow(exc.ToString());
                }
            });

            BtnActionEnabled = true;
        }

        /// <summary>
        /// Runs once from the constructor without being awaited. The outer catch logs anything that
        /// escapes RunAsync itself, and the inner catch logs handler and selection errors.
        /// </summary>
        public async void SetItemsToFamilyComboBox()
        {
            try
            {
                await RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // Asks the handler for the families that match this string. A null reply
                        // leaves the new collection empty.
                        var families = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, string, ObservableCollection<Family>>("Шина заземления");
                        var observableFamilies = new ObservableCollection<Family>();
                        if (families != null)
                        {
                            foreach (var fam in families) observableFamilies.Add(fam);
                        }
                        Families = observableFamilies;
                        // First throws on an empty list; the catch below then logs it, and the
                        // type list, name, description and image are never requested.
                        SelectedFamily = Families?.Cast<Family>().First();
                        // The types are asked for only once the family is chosen.
                        SetItemsToSymbolsCombobox();
                    }
                    catch (Exception exc)
                    {
                        AppMain.LoggerShow(exc.ToString());
                    }
                });
            }
            catch (Exception exc)
            {
                AppMain.LoggerShow(exc.ToString());
            }
        }

        /// <summary>
        /// Fills the types, name, description and image path for whatever SelectedFamily holds when
        /// it runs. Each stage keeps its own catch, so an error in one is logged without
        /// rethrowing.
        /// </summary>
        public async void SetItemsToSymbolsCombobox()
        {
            try
            {
                await RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // A null reply leaves FamilySymbols null, and the ?. chain then sets
                        // SelectedFamilySymbol, Naimenovanie and Opisanie to null. A non-null but
                        // empty list makes First throw into the outer catch.
                        FamilySymbols = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily);
                        SelectedFamilySymbol = FamilySymbols?.Cast<FamilySymbol>().First();
                        Naimenovanie = SelectedFamilySymbol?.LookupParameter("ADSK_Наименование")?.AsString();
                        Opisanie = SelectedFamilySymbol?.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString();
                        // This inner try keeps the name and description already set when the JSON
                        // file cannot be read or parsed.
                        try
                        {
                            // Entries are matched by Name against the selected type's FamilyName,
                            // or against the literal "null" when no type is selected.
                            var imgName = JsonConvert.DeserializeObject<List<RevitFamily>>(File.ReadAllText(AppMain.RevitFamiliesJSONFilePath))?
                                .Where(rf => rf.Name.Equals(SelectedFamilySymbol?.FamilyName ?? "null"))
                                .FirstOrDefault();
                            // When no entry matched, imgName is null and reading ImageName throws
                            // into the catch below, so ImageFileName keeps its earlier value.
                            var path = Path.Combine(AppMain.RevitFamiliesFolderPath, imgName.ImageName) ?? "path null";
                            ImageFileName = path;                        
                        }
                        catch (Exception exc)
                        {
                            AppMain.LoggerShow(exc.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        AppMain.LoggerShow(exc.ToString());
                    }
                });
            }
            catch (Exception exc)
            {
                AppMain.LoggerShow(exc.ToString());
            }
        }
    }
}
