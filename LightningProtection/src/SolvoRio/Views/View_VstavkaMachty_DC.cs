/*
 * A view model for a placement window. It lists families, lists the types of the chosen family,
 * shows two of the chosen type's parameters and an image path, and places instances of that type.
 * Loading starts in the constructor and runs as a chain: the family list, then the first family's
 * types, then an image lookup in a JSON file. Action reads the offset in millimetres, converts it
 * to feet, and raises handler_12_1 once, or repeatedly while AppMain.RepeatApply is set. The
 * action button is disabled while Action runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LightningProtection.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;
using RvtDynamyc = Autodesk.Revit.DB;

namespace LightningProtection.Views;
public class View_ВставкаМачты_DC : INotifyPropertyChanged
{
    /// <summary>
    /// This holds the full path built from AppMain.RevitFamiliesFolderPath and the image name found
    /// in the JSON file; it is empty until a lookup succeeds.
    /// </summary>
    private string _imageFileName;
    public string ImageFileName
    {
        get { return _imageFileName; } 
        set { _imageFileName = value; OnPropertyChanged(nameof(ImageFileName)); }
    }

    #region _Naimenovanie
    private string _Naimenovanie;
    public string Naimenovanie
    {
        get { return _Naimenovanie; } 
        set { _Naimenovanie = value; OnPropertyChanged(nameof(Naimenovanie)); }
    }
    #endregion

    #region _Opisanie
    private string _Opisanie;
    public string Opisanie
    {
        get { return _Opisanie; } 
        set { _Opisanie = value; OnPropertyChanged(nameof(Opisanie)); }
    }
    #endregion

    #region _Families

    private ObservableCollection<RvtDynamyc.Family> _Families;
    public ObservableCollection<RvtDynamyc.Family> Families
    { 
        get { return _Families; }
        set { _Families = value; OnPropertyChanged(nameof(Families)); }
    }

    private RvtDynamyc.Family _SelectedFamily;
    public RvtDynamyc.Family SelectedFamily
    {
        get { return _SelectedFamily; }
        set { _SelectedFamily = value; OnPropertyChanged(nameof(SelectedFamily)); }
    }
    #endregion

    #region _FamilySymbols
    private ObservableCollection<FamilySymbol> _FamilySymbols;
    public ObservableCollection<FamilySymbol> FamilySymbols
    {
        get { return _FamilySymbols; }
        // The string literal passed here must match the property name, so renaming the property
        // means editing this literal too.
        set { _FamilySymbols = value; OnPropertyChanged("FamilySymbols"); }
    }

    private FamilySymbol _SelectedFamilySymbol;
    public FamilySymbol SelectedFamilySymbol
    {
        get { return _SelectedFamilySymbol; }
        set { _SelectedFamilySymbol = value; OnPropertyChanged("SelectedFamilySymbol"); }
    }
    #endregion

    #region VisheUrovnia
    /// <summary>
    /// The value is in millimetres and is parsed by Action.
    /// </summary>
    private string _VisheUrovniaText;
    public string VisheUrovniaText
    {
        get { return _VisheUrovniaText; }
        set { _VisheUrovniaText = value; OnPropertyChanged("VisheUrovniaText"); }
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));


    #region handlers
    IRevitTask ScopedRevitTask { get; }
    #endregion

    #region props
    private bool _BtnActionEnabled;
    /// <summary>
    /// Action sets this to false for the duration of a run so the button cannot start a second run
    /// at the same time.
    /// </summary>
    public bool BtnActionEnabled
    {
        get { return _BtnActionEnabled; }
        set { _BtnActionEnabled = value; OnPropertyChanged(nameof(BtnActionEnabled)); }
    }
    #endregion

    /// <summary>
    /// Handlers are registered before the fill call because both fill methods raise them through
    /// ScopedRevitTask. The fill methods are async void, so the constructor returns before the
    /// lists arrive. SetItemsToSymbolsCombobox reads SelectedFamily, so SetItemsToFamilyComboBox
    /// starts it once it has set it.
    /// </summary>
    public View_ВставкаМачты_DC()
    {
        ImageFileName = "";
        ScopedRevitTask = new RevitTask();
        ScopedRevitTask.Register(new handler_10_get_families_in_doc());
        ScopedRevitTask.Register(new handler_11_get_family_types_symbols_in_family());
        ScopedRevitTask.Register(new handler_12_1_place_new_instance());

        SetItemsToFamilyComboBox();

        VisheUrovniaText = "0";
        BtnActionEnabled = true;
    }
    /// <summary>
    /// Action is async void. Exceptions raised inside the lambda are caught there, and the button
    /// is re-enabled only after the whole run, including every repeat, has finished.
    /// </summary>
    public async void Action()
    {
        BtnActionEnabled = false;
        await RevitTask.RunAsync(async uiapp =>
        {
            try
            {
                // For example, "1500" is read as 1500 mm and converted with MMIntoFeet; text that
                // fails to parse gives an offset of 0. Parsing follows the current culture's
                // decimal separator.
                if (double.TryParse(VisheUrovniaText, out double offset))
                {
                    offset = offset.MMIntoFeet();
                }
                else
                {
                    offset = 0;
                }

                int i = 0;
                // Proceed is reset before each run, so a cancel from an earlier run does not stop
                // this one.
                AppMain.Proceed = true;
                if (AppMain.RepeatApply)
                {
                    // The loop ends after RepeatCount placements or once a result contains "esc".
                    // For example, with RepeatCount 3 and "esc" returned on the second call, two
                    // placements are made.
                    while(AppMain.Proceed && i < AppMain.RepeatCount)
                    {
                        var result = await ScopedRevitTask.RaiseNew<handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>(new handler_12_1_parameter
                        {
                            FamilySymbol = SelectedFamilySymbol,
                            INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                            ONLEVEL = ONLEVEL.MAX
                        });
                        if (result.handlerResult.Contains("esc")) AppMain.Proceed = false;

                        i++;
                    }
                }
                else
                {
                    // A single placement whose result is not checked.
                    await ScopedRevitTask.RaiseNew<handler_12_1_place_new_instance, handler_12_1_parameter, handler_12_1_result>(new handler_12_1_parameter
                    {
                        FamilySymbol = SelectedFamilySymbol,
                        INSTANCE_FREE_HOST_OFFSET_PARAM = offset,
                        ONLEVEL = ONLEVEL.MAX
                    });
                }
            }
            catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        });
        BtnActionEnabled = true;
    }

    /// <summary>
    /// The handler gets the fixed string shown. The results are copied into a new collection, so
    /// Families is an empty collection rather than null when the handler returns null.
    /// </summary>
    public async void SetItemsToFamilyComboBox()
    {
        try
        {
            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    var list = await ScopedRevitTask.RaiseNew<handler_10_get_families_in_doc, 
                    string, 
                    ObservableCollection<RvtDynamyc.Family>>("Мачта молниеприемная");
                    ObservableCollection<RvtDynamyc.Family> collection = [];
                    if (list != null)
                    {
                        foreach(var item in list)
                        {
                            collection.Add(item);
                        }
                    }
                    Families = collection;
                    // On an empty list FirstOrDefault gives null, and that null is then passed on
                    // to the types request.
                    SelectedFamily = Families?.Cast<RvtDynamyc.Family>().FirstOrDefault();
                    // The types are asked for only once the family is chosen.
                    SetItemsToSymbolsCombobox();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }
        catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
    }

    /// <summary>
    /// The handler receives SelectedFamily as it stands at the moment of the call.
    /// </summary>
    public async void SetItemsToSymbolsCombobox()
    {
        try
        {
            await RevitTask.RunAsync(async uiapp =>
            {
                try
                {
                    var list = await ScopedRevitTask.RaiseNew<handler_11_get_family_types_symbols_in_family,
                    RvtDynamyc.Family,
                    ObservableCollection<FamilySymbol>>(SelectedFamily);

                    FamilySymbols = list;
                    SelectedFamilySymbol = FamilySymbols?.Cast<FamilySymbol>().First();
                    // The type parameter is looked up by its name; if the type or the parameter is
                    // absent, Naimenovanie becomes null.
                    Naimenovanie = SelectedFamilySymbol?.LookupParameter("ADSK_Наименование")?.AsString();
                    Opisanie = SelectedFamilySymbol?.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.AsString();
                    // The inner catch means an image lookup failure leaves the list, selection and
                    // text already set, and ImageFileName keeps its previous value.
                    try
                    {
                        // The JSON file is read and parsed again each time the types are loaded.
                        List<RevitFamily>? revitFamiliesJson = JsonConvert.DeserializeObject<List<RevitFamily>?>(File.ReadAllText(AppMain.RevitFamiliesJSONFilePath));
                        // The entry is matched by comparing its Name with the selected type's
                        // family name, using "null" as the value to compare when there is no type.
                        RevitFamily? rf = revitFamiliesJson?
                        .Where(rf => rf.Name.Equals(SelectedFamilySymbol?.FamilyName?? "null"))
                        .FirstOrDefault();
                        string path = Path.Combine(AppMain.RevitFamiliesFolderPath, rf.ImageName)?? "path null";

                        ImageFileName = path;
                    }
                    catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }
        catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
    }

    /// <summary>
    /// This is the same match rule as the lookup above, written as a method.
    /// </summary>
    private bool fx(RevitFamily rf) => rf.Name.Equals(SelectedFamilySymbol?.FamilyName ?? "null");
}
