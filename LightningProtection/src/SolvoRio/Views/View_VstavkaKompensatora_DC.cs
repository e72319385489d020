/*
 * A Revit window's state object that finds a compensator family in the open document, lists its
 * types with their default spacing and angles, and on request runs a placement handler once or
 * repeatedly. Three handlers are registered on one scoped task object in the constructor, and both
 * async methods reach them only through it. GetSymbols runs first and fills the angles and
 * connector distance that Action later passes to placement, so Action before GetSymbols completes
 * sends zero angles. A JSON catalogue of families supplies the preview image path.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Newtonsoft.Json;

using SolvoRio.Handlers;


using RevitAsync;
using RevitAsync.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

using System.Collections.ObjectModel;

namespace SolvoRio.Views {
    /// <summary>
    /// Every property setter assigns its field and then raises PropertyChanged with the property's
    /// own name, even when the value is unchanged, so bound controls refresh on each assignment.
    /// </summary>
    public class View_ВставкаКомпенсатора_DC : INotifyPropertyChanged {
        private string _imageFileName = "";
        public string ImageFileName {
            get {
                return _imageFileName;
            }
            set {
                _imageFileName = value;
                OnPropertyChanged(nameof(ImageFileName));
            }
        }

        private string _Naimenovanie;
        public string Naimenovanie {
            get {
                return _Naimenovanie;
            }
            set {
                _Naimenovanie = value;
                OnPropertyChanged(nameof(Naimenovanie));
            }
        }

        private string _Opisanie;
        public string Opisanie {
            get {
                return _Opisanie;
            }
            set {
                _Opisanie = value;
                OnPropertyChanged(nameof(Opisanie));
            }
        }

        private ObservableCollection<Family> _Families;
        public ObservableCollection<Family> Families {
            get {
                return _Families;
            }
            set {
                _Families = value;
                OnPropertyChanged(nameof(Families));
            }
        }

        private Family _SelectedFamily;
        public Family SelectedFamily {
            get {
                return _SelectedFamily;
            }
            set {
                _SelectedFamily = value;
                OnPropertyChanged(nameof(SelectedFamily));
            }
        }

        private ObservableCollection<FamilySymbol> _FamilySymbols;
        public ObservableCollection<FamilySymbol> FamilySymbols {
            get {
                return _FamilySymbols;
            }
            set {
                _FamilySymbols = value;
                OnPropertyChanged(nameof(FamilySymbols));
            }
        }

        private FamilySymbol _SelectedFamilySymbol;
        public FamilySymbol SelectedFamilySymbol {
            get {
                return _SelectedFamilySymbol;
            }
            set {
                _SelectedFamilySymbol = value;
                OnPropertyChanged(nameof(SelectedFamilySymbol));
            }
        }

        /// <summary>
        /// Kept as text, not a number; Action parses it with double.TryParse under the current
        /// culture and uses 400 mm when parsing fails, e.g. for "" or "abc".
        /// </summary>
        private string distanceBtwConnectorsText;
        public string DistanceBtwConnectorsMMText {
            get {
                return distanceBtwConnectorsText;
            }
            set {
                distanceBtwConnectorsText = value;
                OnPropertyChanged(nameof(DistanceBtwConnectorsMMText));
            }
        }

        /// <summary>
        /// Starts as "6000" from the constructor; if the text cannot be parsed, Action falls back
        /// to 1000 mm.
        /// </summary>
        private string distanceBtwFittingsText;
        public string DistanceBtwFittingsMMText {
            get {
                return distanceBtwFittingsText;
            }
            set {
                distanceBtwFittingsText = value;
                OnPropertyChanged(nameof(DistanceBtwFittingsMMText));
            }

        }


        private Family compensatorFamily;
        public Family CompensatorFamily {
            get {
                return compensatorFamily;
            }
            set {
                compensatorFamily = value;
                OnPropertyChanged(nameof(CompensatorFamily));
            }
        }

        /// <summary>
        /// Center and StartOtherSide are copied unchanged into the placement parameter; they have
        /// no effect in this class.
        /// </summary>
        private bool _Center;
        public bool Center {
            get {
                return _Center;
            }
            set {
                _Center = value;
                OnPropertyChanged(nameof(Center));
            }
        }

        private bool _StartOtherSide;
        public bool StartOtherSide {
            get {
                return _StartOtherSide;
            }
            set {
                _StartOtherSide = value;
                OnPropertyChanged(nameof(StartOtherSide));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// The registered input and output types must match the type arguments later given to
        /// RaiseNew for each handler.
        /// </summary>
        private IRevitTask ScopedRevitTask { get; }

        /// <summary>
        /// Registration must come before GetSymbols, which raises two of these handlers. GetSymbols
        /// is async void, so the constructor returns before the family, types and image are filled
        /// in.
        /// </summary>
        public View_ВставкаКомпенсатора_DC() {
            ImageFileName = "";
            DistanceBtwFittingsMMText=6000.ToString();
            ScopedRevitTask = new RevitTask();
            ScopedRevitTask.Register<string, Family>(new handler_15_2_get_compensator_family_in_doc());
            ScopedRevitTask.Register<Family, handler_16_result>(new handler_16_get_family_types_symbols_in_family());
            ScopedRevitTask.Register<handler_17_parameter, string>(new handler_17_place_compensators());
            BtnActionEnabled = true;
            Center = false;
            StartOtherSide = false;
            GetSymbols();
        }

        private bool _BtnActionEnabled;
        public bool BtnActionEnabled {
            get {
                return _BtnActionEnabled;
            }
            set {
                _BtnActionEnabled = value;
                OnPropertyChanged(nameof(BtnActionEnabled));
            }
        }

        /// <summary>
        /// Written only by GetSymbols from the type query result; they remain 0 until that query
        /// succeeds.
        /// </summary>
        private double AngleToX { get; set; }
        private double AngleToZ { get; set; }

        /// <summary>
        /// The button is disabled for the whole run and enabled again after RunAsync finishes.
        /// Exceptions inside the lambda are logged rather than thrown, because an async void method
        /// gives its caller nothing to await.
        /// </summary>
        public async void Action() {
            BtnActionEnabled = false;
            await RevitTask.RunAsync(async app => {
                try {
                    // Both distances end up in feet, the unit passed to placement; e.g. text "500"
                    // becomes 500.MMIntoFeet().
                    if (double.TryParse(DistanceBtwConnectorsMMText, out double distanceMM)) {
                        distanceMM = distanceMM.MMIntoFeet();
                    } else {
                        distanceMM = 400.MMIntoFeet();
                    }
                    if (double.TryParse(DistanceBtwFittingsMMText, out double distanceFittingsMM)) {
                        distanceFittingsMM = distanceFittingsMM.MMIntoFeet();
                    } else {
                        distanceFittingsMM = 1000.MMIntoFeet();
                    }
                    int countPlacementRepeat = 0;
                    // Proceed is reset to true before every run, so a stop from an earlier run
                    // does not block this one; code elsewhere can set it false to end the repeat
                    // loop early.
                    AppMain.Proceed = true;
                    // One parameter object is built and reused for every repeat, so all placements
                    // in a run get the same symbol, spacing and angles.
                    handler_17_parameter parameter = new handler_17_parameter() {
                        FamilySymbolFitting = SelectedFamilySymbol,
                        DistanceBtwConnectors = distanceMM,
                        DistanceBtwFittings = distanceFittingsMM,
                        Center = this.Center,
                        StartOtherSide = this.StartOtherSide,
                        AngleToXAxis = this.AngleToX,
                        AngleToZAxis = this.AngleToZ
                    };
                    if (AppMain.RepeatApply) {
                        // With RepeatCount 3 and Proceed left true, placement runs three times,
                        // each awaited before the next; with RepeatCount 0 it does not run at all.
                        while (AppMain.Proceed && countPlacementRepeat < AppMain.RepeatCount) {
                            await ScopedRevitTask.RaiseNew<handler_17_place_compensators, handler_17_parameter, string>(parameter);
                            countPlacementRepeat++;
                        }
                    } else {
                        await ScopedRevitTask.RaiseNew<handler_17_place_compensators, handler_17_parameter, string>(parameter);
                    }
                } catch (Exception e) {
                    AppMain.LoggerShow(e.ToString());
                }
            });
            BtnActionEnabled = true;
        }

        /// <summary>
        /// Queries run in a fixed chain: the family is found with an empty string argument, its
        /// types and geometry are read from that family, and then the display fields are set from
        /// the first type.
        /// </summary>
        public async void GetSymbols() {
            await RevitTask.RunAsync(async app => {
                try {
                    this.CompensatorFamily = await ScopedRevitTask.RaiseNew<handler_15_2_get_compensator_family_in_doc, string, Family>("");
                    handler_16_result fittings_result = await ScopedRevitTask.RaiseNew<handler_16_get_family_types_symbols_in_family, Family, handler_16_result>(this.CompensatorFamily);
                    this.FamilySymbols = fittings_result.FamilySymbols;
                    AngleToX = fittings_result.AngleToXAxis;
                    AngleToZ = fittings_result.AngleToZAxis;

                    // The connector distance comes back in feet and is turned back into
                    // millimetres for the text box, replacing whatever the user typed.
                    DistanceBtwConnectorsMMText = DoubleIntExtension.FeetIntoMM(fittings_result.DistanceBtwConnecors).ToString();
                    // First throws on an empty collection; the outer catch logs it and the name,
                    // description and image stay as they were. A null collection gives a null
                    // selection instead.
                    this.SelectedFamilySymbol = this.FamilySymbols?.Cast<FamilySymbol>().First();
                    FamilySymbol fs = this.SelectedFamilySymbol;
                    // LookupParameter matches by parameter name; a missing parameter or null
                    // symbol leaves Naimenovanie null.
                    Naimenovanie = fs?.LookupParameter("ADSK_Наименование")?.AsString();
                    Opisanie = fs?.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString();
                    // The image lookup has its own try so a missing or unreadable catalogue file
                    // is logged without undoing the fields already set.
                    try {
                        List<RevitFamily> families = JsonConvert.DeserializeObject<List<RevitFamily>>(File.ReadAllText(AppMain.RevitFamiliesJSONFilePath));
                        // Family names are compared with Equals, which is case-sensitive; when no
                        // entry matches, rf is null, the next line throws, and ImageFileName keeps
                        // its earlier value.
                        var rf = families?.Where(family => family.Name.Equals(fs?.FamilyName))?.FirstOrDefault();
                        string imageFilePath = System.IO.Path.Combine(AppMain.RevitFamiliesFolderPath, rf.ImageName) ?? "path null";
                        ImageFileName = imageFilePath;
                    } catch (Exception e) {
                        AppMain.LoggerShow(e.ToString());
                    }
                } catch (Exception e) {
                    AppMain.LoggerShow(e.ToString());
                }
            });
        }
    }
}
