/*
 * Holds the bindable state of a WPF form that loads a family and its types from the open Revit
 * document and then places fittings with the user's settings. Every property raises
 * PropertyChanged when set, so bound controls update. All Revit work goes through
 * RevitTask.RunAsync and a ScopedRevitTask with three handlers registered in the constructor.
 * GetSymbols chains the first two, passing the family found by one into the other. Action raises
 * the third. GetSymbols also stores the connector distance and the two angles, and Action reads
 * them back, so placement uses the values from the last load.
 */
using Autodesk.Revit.DB;
using LightningProtection.Handlers;
using LightningProtection.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;


namespace LightningProtection.Views
{
    public class View_ВставкаКомпенсатора_DC :
        INotifyPropertyChanged
    {
        #region PROPERTIES
        /// <summary>
        /// Full path of the preview image, built by GetSymbols from the folder path and the image
        /// name stored in the families JSON file; the constructor starts it as an empty string.
        /// </summary>
        private string _imageFileName;
        public string ImageFileName
        {
            get { return _imageFileName; }
            set { _imageFileName = value; OnPropertyChanged(nameof(ImageFileName)); }
        }

        private string _Naimenovanie { get; set; }
        public string Naimenovanie
        {
            get { return _Naimenovanie; }
            set { _Naimenovanie = value; OnPropertyChanged(nameof(Naimenovanie)); }
        }

        private string _Opisanie { get; set; }
        public string Opisanie
        {
            get { return _Opisanie; }
            set { _Opisanie = value; OnPropertyChanged(nameof(Opisanie)); }
        }
        private ObservableCollection<Family> _Families { get; set; }
        public ObservableCollection<Family> Families
        {
            get { return _Families; }
            set { _Families = value; OnPropertyChanged(nameof(Families)); }
        }
        private Family _SelectedFamily { get; set; }
        public Family SelectedFamily
        {
            get { return _SelectedFamily; }
            set { _SelectedFamily = value; OnPropertyChanged(nameof(SelectedFamily)); }
        }
        private ObservableCollection<FamilySymbol> _FamilySymbols { get; set; }
        public ObservableCollection<FamilySymbol> FamilySymbols
        {
            get { return _FamilySymbols; }
            set { _FamilySymbols = value; OnPropertyChanged(nameof(FamilySymbols)); }
        }
        private FamilySymbol _SelectedFamilySymbol { get; set; }
        public FamilySymbol SelectedFamilySymbol
        {
            get { return _SelectedFamilySymbol; }
            set { _SelectedFamilySymbol = value; OnPropertyChanged(nameof(SelectedFamilySymbol)); }
        }

        /// <summary>
        /// Kept as text because it is bound to an editable field; Action parses it and falls back
        /// to 400 mm when parsing fails.
        /// </summary>
        private string distanceBtwConnectorsText;
        public string DistanceBtwConnectorsMMText
        {
            get { return distanceBtwConnectorsText; }
            set
            {
                distanceBtwConnectorsText = value;
                OnPropertyChanged(nameof(DistanceBtwConnectorsMMText));
            }
        }

        /// <summary>
        /// Text form of the spacing between fittings in millimetres; Action parses it and uses 1000
        /// mm when it is not a number.
        /// </summary>
        private string distanceBtwFittingsText;
        public string DistanceBtwFittingsMMText
        {
            get { return distanceBtwFittingsText; }
            set
            {
                distanceBtwFittingsText = value;
                OnPropertyChanged(nameof(DistanceBtwFittingsMMText));
            }
        }

        private Family compensatorFamily;
        public Family CompensatorFamily
        {
            get { return compensatorFamily; }
            set
            {
                compensatorFamily = value;
                OnPropertyChanged(nameof(CompensatorFamily));
            }
        }

        private bool _Center;
        public bool Center
        {
            get { return _Center; }
            set { _Center = value; OnPropertyChanged(nameof(Center)); }
        }

        private bool _StartOtherSide;
        public bool StartOtherSide
        {
            get { return _StartOtherSide; }
            set { _StartOtherSide = value; OnPropertyChanged(nameof(StartOtherSide)); }
        }



        #endregion

        #region PROPERTY CHANGED REGION

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region COMMANDS REGION
        /// <summary>
        /// Created once per form; handlers must be registered on it before RaiseNew is called with
        /// their types.
        /// </summary>
        private IRevitTask ScopedRevitTask { get; }

        /// <summary>
        /// Filled by GetSymbols from the handler 16 result and passed unchanged to the placement
        /// handler; they stay 0 if loading failed.
        /// </summary>
        private double AngleToX { get; set; } = 0;
        private double AngleToZ { get; set; } = 0;

        private bool _BtnActionEnabled;
        public bool BtnActionEnabled
        {
            get { return _BtnActionEnabled; }
            set
            {
                _BtnActionEnabled = value;
                OnPropertyChanged(nameof(BtnActionEnabled));
            }
        }


        #endregion

        #region CONSTRUCTORS REGION

        /// <summary>
        /// Registers the handlers before GetSymbols runs, because GetSymbols raises two of them at
        /// once.
        /// </summary>
        public View_ВставкаКомпенсатора_DC()
        {
            ImageFileName = "";

            // Default spacing shown to the user; if cleared or made non-numeric, Action uses 1000
            // mm instead of this value.
            DistanceBtwFittingsMMText = 6000.ToString();

            ScopedRevitTask = new RevitTask();
            ScopedRevitTask.Register<string, Family>(new handler_15_2_get_compensator_family_in_doc());
            ScopedRevitTask.Register<Family, handler_16_result>(new handler_16_get_family_types_symbols_in_family());
            ScopedRevitTask.Register<handler_17_parameter, string>(new handler_17_place_compensators());

            BtnActionEnabled = true;
            Center = false;
            StartOtherSide = false;

            GetSymbols();
        }


        #endregion

        #region METHODS REGION

        /// <summary>
        /// Returns to the caller at its first await, so the caller cannot wait for placement to
        /// finish.
        /// </summary>
        public async void Action()
        {
            #region Выключаем кнопку действия, пока не будет окончено поднятие
            try
            {
                // Disabling the bound button stops a second run from starting while this one is
                // still awaiting Revit.
                BtnActionEnabled = false;
            }
            catch { }
            #endregion
            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    double DistanceBtwConnectors;
                    if (Double.TryParse(DistanceBtwConnectorsMMText, out DistanceBtwConnectors))
                    {
                        // Example: the text "6000" parses to 6000 and is converted to Revit's
                        // internal feet by MMIntoFeet before being handed to the handler.
                        DistanceBtwConnectors = DistanceBtwConnectors.MMIntoFeet();
                    }
                    else
                    {
                        DistanceBtwConnectors = 400.MMIntoFeet();
                    }

                    #region distanceBtwFittingsMM from textbox
                    double DistanceBtwFittingsMM;
                    if (Double.TryParse(DistanceBtwFittingsMMText, out DistanceBtwFittingsMM))
                    {
                        DistanceBtwFittingsMM = DistanceBtwFittingsMM.MMIntoFeet();
                    }
                    else
                    {
                        DistanceBtwFittingsMM = 1000.MMIntoFeet();
                    }

                    #endregion

                    int i = 0;
                    // Reset before each run so that an earlier ESC stop does not block the loop
                    // below.
                    AppMain.Proceed = true;

                    // One parameter object is built and reused for every repetition, so all
                    // placements in a run share the same settings and angles.
                    handler_17_parameter parameter = new handler_17_parameter()
                    {
                        FamilySymbolFitting = SelectedFamilySymbol,
                        DistanceBtwConnectors = DistanceBtwConnectors,
                        DistanceBtwFittings = DistanceBtwFittingsMM,
                        Center = Center,
                        StartOtherSide = StartOtherSide,
                        AngleToXAxis = AngleToX,
                        AngleToZAxis = AngleToZ
                    };


                    if (AppMain.RepeatApply)
                    {

                        // Runs at most RepeatCount times. Example: with RepeatCount 3, if the
                        // second call returns text containing "esc", Proceed becomes false and the
                        // loop ends after two calls.
                        while (AppMain.Proceed && i < AppMain.RepeatCount)
                        {
                            string handlerResult = await ScopedRevitTask.RaiseNew<handler_17_place_compensators, handler_17_parameter, string>(parameter);
                            if (!String.IsNullOrEmpty(handlerResult) && handlerResult.Contains("esc"))
                            {
                                AppMain.LoggerShow("ESC", null);
                                AppMain.Proceed = false;
                            }
                            i++;
                        }
                    }
                    else
                    {
                        // Single placement; the result text is not checked in this branch.
                        string handlerResult = await ScopedRevitTask.RaiseNew<handler_17_place_compensators, handler_17_parameter, string>(parameter);
                    }

                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString(), null);
                }
            });
            #region Включаем кнопку действия после окончания поднятия
            try
            {
                // Re-enabled after the awaited work ends, including when an exception was caught
                // and logged.
                BtnActionEnabled = true;
            }
            catch { }
            #endregion
        }

        /// <summary>
        /// Async void and called from the constructor, so the form may show empty lists until the
        /// handlers finish.
        /// </summary>
        public async void GetSymbols()
        {
            await RevitTask.RunAsync(async uiapp =>
            {

                #region new async
                try
                {
                    // The empty string is the only input passed to the handler that finds the
                    // family.
                    Family family = await ScopedRevitTask.RaiseNew<handler_15_2_get_compensator_family_in_doc, string, Family>("");
                    CompensatorFamily = family;
                    handler_16_result handlerResult = await ScopedRevitTask
                                 .RaiseNew<handler_16_get_family_types_symbols_in_family, Family, handler_16_result>(family);
                    FamilySymbols = handlerResult.FamilySymbols;

                    double distanceBtwConnectors = handlerResult.DistanceBtwConnecors;
                    AngleToX = handlerResult.AngleToXAxis;
                    AngleToZ = handlerResult.AngleToZAxis;
                    // Converts the connector distance from feet back to millimetres so the text
                    // box shows it; Action converts it to feet again.
                    DistanceBtwConnectorsMMText = distanceBtwConnectors.FeetIntoMM().ToString();


                    // If FamilySymbols is null this yields null; if the collection is empty, First
                    // throws and the outer catch logs the exception.
                    SelectedFamilySymbol = FamilySymbols?.Cast<FamilySymbol>().First();

                    Element element = SelectedFamilySymbol;

                    // Both texts come from the selected type and stay null when no type is
                    // selected or the parameter is missing.
                    Naimenovanie = element?.LookupParameter("ADSK_Наименование")?.AsString();
                    Opisanie = element?.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString();
                    #region load image
                    try
                    {
                        var jsonData = File.ReadAllText(AppMain.RevitFamiliesJSONFilePath);
                        var storedShemaList = JsonConvert.DeserializeObject<List<RevitFamily>>(jsonData);
                        // Picks the first JSON entry whose Name equals the family name of the
                        // selected type; if none matches, the ImageName access below throws, this
                        // catch logs it, and ImageFileName keeps its earlier value.
                        var RevitFamily = storedShemaList
                            ?.Where(rf => rf.Name.Equals(((ElementType)SelectedFamilySymbol)?.FamilyName))
                            .FirstOrDefault();

                        string path = Path.Combine(AppMain.RevitFamiliesFolderPath, RevitFamily.ImageName) ?? "path null";
                        ImageFileName = path;
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString(), null);
                    }
                    #endregion

                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString(), null);
                }
                #endregion
            });

        }

        #endregion
    }
}
