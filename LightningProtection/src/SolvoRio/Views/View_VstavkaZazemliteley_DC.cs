/*
 * Drives the bound controls of a dialog that places instances of a chosen Revit family type,
 * either at picked points or along conductors. The constructor registers four handlers on a
 * private RevitTask and starts loading the family list. That load selects the first family and
 * then loads its types, which fills the type list, the two text properties and an image path taken
 * from a JSON family catalog. Action reads OnConductor and runs either the conductor handler or
 * the point handler, once or repeatedly, and disables the button while it runs. Every property
 * setter raises PropertyChanged so that bound controls refresh.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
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
using Binding = System.Windows.Data.Binding;
using DataGrid = System.Windows.Controls.DataGrid;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace LightningProtection.Views
{
    /// <summary>
    /// Exposes bindable state and commands; all model work goes through RevitTask.RunAsync and the
    /// handlers registered in the constructor.
    /// </summary>
    public class View_ВставкаЗаземлителей_DC : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds a full path built from the catalog folder and image name, or an empty string when
        /// the catalog has no entry for the selected family.
        /// </summary>
        private string _imageFileName;
        public string ImageFileName
        {
            get => _imageFileName;
            set
            {
                _imageFileName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the selected type's "ADSK_Наименование" parameter; it stays null when there
        /// is no type or the parameter is missing.
        /// </summary>
        private string _Naimenovanie;
        public string Naimenovanie
        {
            get => _Naimenovanie;
            set
            {
                _Naimenovanie = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the selected type's built-in model description parameter, or null.
        /// </summary>
        private string _Opisanie;
        public string Opisanie
        {
            get => _Opisanie;
            set
            {
                _Opisanie = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Millimetre text. In point mode it is parsed, converted with MMIntoFeet and negated, so
        /// "500" gives minus the converted 500 and "abc" gives 0. In conductor mode the raw text is
        /// passed on.
        /// </summary>
        private string _NizheUrovniaText;
        public string NizheUrovniaText { get => _NizheUrovniaText; set { _NizheUrovniaText = value; OnPropertyChanged(); } }

        /// <summary>
        /// Spacing text, passed unparsed to the conductor handler as ElementDistanceMMString; the
        /// constructor sets it to "3000".
        /// </summary>
        private string _ShagText;
        public string ShagText { get => _ShagText; set { _ShagText = value; OnPropertyChanged(); } }

        /// <summary>
        /// Set only by the OnConductor setter and the constructor, so it always matches the current
        /// mode.
        /// </summary>
        private string _ButtonText;
        public string ButtonText
        { get => _ButtonText; set { _ButtonText = value; OnPropertyChanged(); } }

        /// <summary>
        /// Setting the mode updates ButtonText first, so both changes reach the view in one
        /// assignment.
        /// </summary>
        private bool _OnConductor;
        public bool OnConductor
        {
            get { return _OnConductor; }
            set
            {
                _OnConductor = value;
                if (value == true)
                {
                    ButtonText = "Указать проводник";
                }
                else
                {
                    ButtonText = "Указать точку вставки";
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced as a whole collection by SetItemsToFamilyComboBox rather than changed item by
        /// item.
        /// </summary>
        private ObservableCollection<Family> _Families;
        public ObservableCollection<Family> Families
        {
            get { return _Families; }
            set { _Families = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The setter does not reload types; SetItemsToSymbolsCombobox has to be called to refresh
        /// FamilySymbols.
        /// </summary>
        private Family _SelectedFamily;
        public Family SelectedFamily
        {
            get { return _SelectedFamily; }
            set { _SelectedFamily = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Replaced with the collection the type handler returns, which may be null.
        /// </summary>
        private ObservableCollection<FamilySymbol> _FamilySymbols;
        public ObservableCollection<FamilySymbol> FamilySymbols
        {
            get { return _FamilySymbols; }
            set { _FamilySymbols = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Sent to both placement handlers; it is null when the selected family has no types.
        /// </summary>
        private FamilySymbol _SelectedFamilySymbol;
        public FamilySymbol SelectedFamilySymbol
        {
            get { return _SelectedFamilySymbol; }
            set { _SelectedFamilySymbol = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Read only in conductor mode, where it is copied into handler_13_1_parameter.
        /// </summary>
        private bool _Center;
        /// <summary>
        /// В центре
        /// </summary>
        public bool Center
        {
            get { return _Center; }
            set { _Center = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Read only in conductor mode, where it is copied into handler_13_1_parameter.
        /// </summary>
        private bool _StartOtherSide;
        public bool StartOtherSide
        {
            get { return _StartOtherSide; }
            set { _StartOtherSide = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Read only in conductor mode, where it is copied into handler_13_1_parameter.
        /// </summary>
        private bool _AtEndPoints;
        /// <summary>
        /// На концах
        /// </summary>
        public bool AtEndPoints
        {
            get { return _AtEndPoints; }
            set { _AtEndPoints = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Assigned once in the constructor. Every RaiseNew call must use the same parameter and
        /// result types that its handler was registered with.
        /// </summary>
        private IRevitTask _ScopedRevitTask { get; }

        public View_ВставкаЗаземлителей_DC()
        {
            ImageFileName = "";
            OnConductor = false;
            ButtonText = "Указать точку вставки";

            // The handlers are registered before the list load starts, because that load raises
            // handler_10 straight away.
            _ScopedRevitTask = new RevitTask();
            _ScopedRevitTask.Register<string, ObservableCollection<Family>>(new handler_10_get_families_in_doc());
            _ScopedRevitTask.Register<Family, ObservableCollection<FamilySymbol>>(new handler_11_get_family_types_symbols_in_family());
            _ScopedRevitTask.Register<handler_12_1_parameter, handler_12_1_result>(new handler_12_1_place_new_instance());
            _ScopedRevitTask.Register<handler_13_1_parameter, handler_13_1_result>(new handler_13_1_place_zazemliteli_on_ducts());

            // Because this method is async void, the constructor returns before the lists arrive,
            // and the defaults below are set right away.
            SetItemsToFamilyComboBox();

            Center = false;
            StartOtherSide = false;
            AtEndPoints = false;

            ShagText = "3000";
            NizheUrovniaText = "0";
            BtnActionEnabled = true;
        }

        /// <summary>
        /// Loads the families, selects the first one and then loads its types; failures inside or
        /// outside the Revit call are both logged, not thrown.
        /// </summary>
        public async void SetItemsToFamilyComboBox()
        {
            try
            {
                await RevitTask.RunAsync(async uiapp =>
                {

                    try
                    {
                        // The string argument is the family name the handler is given to search
                        // for.
                        var listfamilies = await _ScopedRevitTask.RaiseNew
                        <handler_10_get_families_in_doc, string, ObservableCollection<Family>>("Стержень заземления");

                        // Copying into a fresh collection means a null result turns into an empty
                        // list, and the setter fires once with the full set.
                        ObservableCollection<Family> _Families = new ObservableCollection<Family>();
                        if (listfamilies != null)
                        {
                            foreach (var item in listfamilies)
                            {
                                _Families.Add(item);
                            }
                        };

                        Families = _Families;
                        // With no families this is null, and the type load below then runs with a
                        // null family.
                        SelectedFamily = Families?.FirstOrDefault();
                        // The types are asked for only once the family is chosen.
                        SetItemsToSymbolsCombobox();

                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                });
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the types of SelectedFamily, picks the first one and fills the name, description
        /// and image path from it.
        /// </summary>
        public async void SetItemsToSymbolsCombobox()
        {
            try
            {
                await RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // SelectedFamily is passed as it is, including null.
                        ObservableCollection<FamilySymbol> NewFamilySymbols =
                        await _ScopedRevitTask.RaiseNew
                            <handler_11_get_family_types_symbols_in_family, Family, ObservableCollection<FamilySymbol>>(SelectedFamily);

                        FamilySymbols = NewFamilySymbols;
                        SelectedFamilySymbol = FamilySymbols?.FirstOrDefault();

                        Naimenovanie = SelectedFamilySymbol?.LookupParameter("ADSK_Наименование")?.AsString();
                        Opisanie = SelectedFamilySymbol?.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString();

                        try
                        {
                            // The catalog file is read and parsed again on every call. An entry
                            // matches when its Name equals the selected type's FamilyName, or the
                            // literal "null" when no type is selected.
                            var TargetReuslt = JsonConvert.DeserializeObject<List<RevitFamily>>(File.ReadAllText(AppMain.RevitFamiliesJSONFilePath))?.
                            Where(rf => rf.Name.Equals(SelectedFamilySymbol?.FamilyName ?? "null"))?.FirstOrDefault();

                            string dddd = "";

                            // With no match, the path stays empty, which clears any image shown
                            // for an earlier family.
                            if (TargetReuslt != null)
                            {
                                dddd = Path.Combine(AppMain.RevitFamiliesFolderPath, TargetReuslt.ImageName) ?? "path null";
                            }
                            ImageFileName = dddd;
                        }
                        catch (Exception Exc)
                        {
                            // Catalog errors are caught here, so the type list and texts set above
                            // stay in place.
                            AppMain.LoggerShow(Exc.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Bound to the action button so that it cannot start a second run while one is in
        /// progress.
        /// </summary>
        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get { return _BtnActionEnabled; }
            set
            {
                _BtnActionEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Disables the button, runs the branch chosen by OnConductor, and re-enables the button
        /// once the awaited work has returned.
        /// </summary>
        public async void Action()
        {
            BtnActionEnabled = false;
            if (OnConductor)
            {
                //Установка заземлителей на проводник
                await RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        double OpuskValue;
                        if (double.TryParse(NizheUrovniaText, out OpuskValue))
                        {
                            OpuskValue = (OpuskValue).MMIntoFeet();
                            OpuskValue = -OpuskValue;
                        }
                        else
                        {
                            OpuskValue = 0;
                        }

                        // The minimal conductor length is fixed at "1000". Spacing and the offset
                        // are passed as text, and null text becomes empty.
                        var parameter = new handler_13_1_parameter()
                        {
                            ElementDistanceMMString = ShagText ?? "",
                            MinimalConductorLenghtMMString = "1000",
                            OpuskMMString = NizheUrovniaText ?? "",
                            FamilySymbol = SelectedFamilySymbol,
                            Center = Center,
                            StartOtherSide = StartOtherSide,
                            AtEndPoints = AtEndPoints,
                        };

                        // Counts passes. With RepeatCount 3 and a second result that contains
                        // "esc", two passes run; with RepeatCount 0, none run.
                        var i = 0;
                        // Proceed is shared through AppMain and is reset here, so a cancel in an
                        // earlier run does not stop this one.
                        AppMain.Proceed = true;
                        if (AppMain.RepeatApply)
                        {
                            while (AppMain.Proceed)
                            {
                                if (i >= AppMain.RepeatCount)
                                {
                                    break;
                                }
                                else
                                {
                                    // Each call is one placement pass with the same parameter object;
                                    // a cancel at the pick ends the loop.
                                    var StringResult = await _ScopedRevitTask.RaiseNew<handler_13_1_place_zazemliteli_on_ducts, handler_13_1_parameter, handler_13_1_result>(parameter);
                                    // Only a result text containing "esc" stops the loop early;
                                    // any other result lets the next pass run.
                                    if (StringResult.handlerResult.Contains("esc")) AppMain.Proceed = false;
                                }
                                i++;
                            }
                        }
                        else
                        {
                            // With repeats turned off, exactly one pass runs and its result is not
                            // checked.
                            var StringResult = await _ScopedRevitTask.RaiseNew<handler_13_1_place_zazemliteli_on_ducts, handler_13_1_parameter, handler_13_1_result>(parameter);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }

                });
            }
            else
            {
                //вставка заземлителей в точках.
                await RevitTask.RunAsync(async uiapp =>
                {
                    try
                    {
                        // In feet after conversion and negated, this becomes the instance's free
                        // host offset; text that fails to parse gives 0.
                        double offset;
                        if (double.TryParse(NizheUrovniaText, out offset))
                        {
                            offset = (offset).MMIntoFeet();
                            offset = -offset;
                        }
                        else
                        {
                            offset = 0;
                        }

                        var i = 0;
                        AppMain.Proceed = true;
                        if (AppMain.RepeatApply)
                        {
                            while (AppMain.Proceed)
                            {
                                if (i >= AppMain.RepeatCount)
                                {
                                    break;
                                }
                                else
                                {
                                    // A new parameter object is built for each pass, with the same
                                    // type and offset.
                                    var newElement = await _ScopedRevitTask.RaiseNew
                                        <handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>
                                        (
                                            new handler_12_1_parameter()
                                            {
                                                FamilySymbol = SelectedFamilySymbol,
                                                INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                                            }
                                        );
                                    // The same "esc" rule as in conductor mode ends further picks.
                                    if (newElement.handlerResult.Contains("esc")) AppMain.Proceed = false;
                                }
                                i++;
                            }
                        }
                        else
                        {
                            var newElement = await _ScopedRevitTask.RaiseNew
                                        <handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>
                                        (
                                            new handler_12_1_parameter()
                                            {
                                                FamilySymbol = SelectedFamilySymbol,
                                                INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                                            }
                                        );
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                });
            }
            // This line is reached after either branch has returned, since errors inside them are
            // logged rather than thrown.
            BtnActionEnabled = true;
        }

        /// <summary>
        /// Uses the same test as the catalog lookup: an entry's Name against the selected type's
        /// FamilyName, or "null".
        /// </summary>
        bool fp(RevitFamily rf)
        {
            return rf.Name.Equals(SelectedFamilySymbol?.FamilyName ?? "null");
        }
    }
}
