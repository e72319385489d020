/*
 * A settings view model for conductors that loads its values from the active Revit document and
 * writes them back. It holds two duct-type lists with their selections, a height above level, and
 * horizontal and vertical step values, all as bindable properties. The constructor registers two
 * handlers on ScopedRevitTask and copies two flags from AppMain. It then starts InitGetData, which
 * fills the lists through handler_07, preselects the names saved in GlobalParameters, and loads
 * the numbers, storing defaults when none are set. SetDefaultDuctTypeAndParameters saves the
 * current values back to GlobalParameters, and SetDefaultDuctType passes the Молниезащита
 * selection to handler_08.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolvoRio.Handlers;
using RevitAsync;
using RevitAsync.Interfaces;

namespace SolvoRio.Views;
public class View_НастройкаПроводников_DC : INotifyPropertyChanged
{
    #region ДобавитьМолниепроводник
    /// <summary>
    /// Each list is paired with a selected name; the selection is set during loading only when a
    /// saved name equals one of the list items, and otherwise stays null.
    /// </summary>
    private ObservableCollection<string> comboBox_Молниезащита_DuctTypes;
    private string comboBoxSelected_Молниезащита_DuctType;
    private ObservableCollection<string> comboBox_Заземление_DuctTypes;
    private string comboBoxSelected_Заземление_DuctType;
    /// <summary>
    /// The three text fields hold whole numbers as typed; they are parsed only when saved.
    /// </summary>
    private string ductHeightAboveLevelText;
    private string stepHorizontalText;
    private string stepVerticalText;

    public ObservableCollection<string> ComboBox_Молниезащита_DuctTypes
    {
        get { return comboBox_Молниезащита_DuctTypes; }
        set { comboBox_Молниезащита_DuctTypes = value; OnPropertyChanged(nameof(ComboBox_Молниезащита_DuctTypes)); }
    }

    public string ComboBoxSelected_Молниезащита_DuctType
    {
        get { return comboBoxSelected_Молниезащита_DuctType; }
        set { comboBoxSelected_Молниезащита_DuctType = value; OnPropertyChanged(nameof(ComboBoxSelected_Молниезащита_DuctType)); }
    }

    public ObservableCollection<string> ComboBox_Заземление_DuctTypes
    {
        get { return comboBox_Заземление_DuctTypes; }
        set { comboBox_Заземление_DuctTypes = value; OnPropertyChanged(nameof(ComboBox_Заземление_DuctTypes)); }
    }

    public string ComboBoxSelected_Заземление_DuctType
    {
        get { return comboBoxSelected_Заземление_DuctType; }
        set { comboBoxSelected_Заземление_DuctType = value; OnPropertyChanged(nameof(ComboBoxSelected_Заземление_DuctType)); }
    }

    public string DuctHeightAboveLevelText
    {
        get { return ductHeightAboveLevelText; }
        set { ductHeightAboveLevelText = value; OnPropertyChanged(nameof(DuctHeightAboveLevelText)); }
    }

    public string StepHorizontalText
    {
        get { return stepHorizontalText; }
        set { stepHorizontalText = value; OnPropertyChanged(nameof(StepHorizontalText)); }
    }

    public string StepVerticalText
    {
        get { return stepVerticalText; }
        set { stepVerticalText = value; OnPropertyChanged(nameof(StepVerticalText)); }
    }

    private bool _CloseWindows;
    /// <summary>
    /// The setter also writes AppMain.CloseWindows, so this flag and the AppMain value stay in
    /// step.
    /// </summary>
    public bool CloseWindows
    {
        get { return _CloseWindows; }
        set { _CloseWindows = value; AppMain.CloseWindows = value; OnPropertyChanged(nameof(CloseWindows)); }
    }

    private bool _RepeatApply;
    /// <summary>
    /// The setter writes through to AppMain.RepeatApply in the same way as CloseWindows.
    /// </summary>
    public bool RepeatApply
    {
        get { return _RepeatApply; }
        set { _RepeatApply = value; AppMain.RepeatApply = value; OnPropertyChanged(nameof(RepeatApply)); }
    }
    #endregion

    #region Токоотводы
    private ObservableCollection<string> comboBoxTokootvodTypes;
    private string comboBoxSelectedTokootvod;
    private string heightAboveLevelTokootvodText;
    private string stepHorizontalTokootvodText;
    private string stepVerticalTokootvodText;

    public ObservableCollection<string> ComboBoxTokootvodTypes
    {
        get { return comboBoxTokootvodTypes; }
        set { comboBoxTokootvodTypes = value; OnPropertyChanged(nameof(ComboBoxTokootvodTypes)); }
    }

    public string ComboBoxSelectedTokootvod
    {
        get { return comboBoxSelectedTokootvod; }
        set { comboBoxSelectedTokootvod = value; OnPropertyChanged(nameof(ComboBoxSelectedTokootvod)); }
    }

    public string HeightAboveLevelTokootvodText
    {
        get { return heightAboveLevelTokootvodText; }
        set { heightAboveLevelTokootvodText = value; OnPropertyChanged(nameof(HeightAboveLevelTokootvodText)); }
    }

    public string StepHorizontalTokootvodText
    {
        get { return stepHorizontalTokootvodText; }
        set { stepHorizontalTokootvodText = value; OnPropertyChanged(nameof(StepHorizontalTokootvodText)); }
    }

    public string StepVerticalTokootvodText
    {
        get { return stepVerticalTokootvodText; }
        set { stepVerticalTokootvodText = value; OnPropertyChanged(nameof(StepVerticalTokootvodText)); } 
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Every setter in this class calls this after each assignment, even when the new value equals
    /// the old one.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));


    #region handlers
    /// <summary>
    /// The handlers called by RaiseNew in this class must be registered here first, which the
    /// constructor does before InitGetData runs.
    /// </summary>
    IRevitTask ScopedRevitTask { get; }
    #endregion

    public View_НастройкаПроводников_DC()
    {
        #region Handlers
        // Registration must come before InitGetData, because its lambda raises handler_07 through
        // this task.
        ScopedRevitTask = new RevitTask();
        ScopedRevitTask.Register(new handler_07_get_duct_type_names_in_doc());
        ScopedRevitTask.Register(new handler_08_set_default_duct_type2());
        #endregion

        #region props init
        // Reading from AppMain and assigning through the setters writes the same values back to
        // AppMain and raises change notifications.
        CloseWindows = AppMain.CloseWindows;
        RepeatApply = AppMain.RepeatApply;
        #endregion

        // InitGetData is not awaited, so the constructor returns before the lists and numbers
        // arrive.
        InitGetData();
    }

    public void InitGetData()
    {
        // Any exception inside the lambda is caught and logged, so nothing reaches the caller and
        // fields not yet loaded keep their prior values.
        RevitTask.RunAsync(async uiapp =>
        {
            try
            {
                // Молниезащита
                #region Получение списка размеров воздуховода
                ComboBox_Молниезащита_DuctTypes = await ScopedRevitTask.RaiseNew<handler_07_get_duct_type_names_in_doc, string, ObservableCollection<string>>("");
                // The list comes from handler_07 raised with an empty string.
                AppMain.LoggerShow("ComboBox_Молниезащита_DuctTypes.Count: " + ComboBox_Молниезащита_DuctTypes.Count);

                // The loop checks every item, so if the saved name appears more than once, the
                // last match is selected.
                if (ComboBox_Молниезащита_DuctTypes != null && ComboBox_Молниезащита_DuctTypes.Count > 0)
                {
                    // The saved name is read from the document currently active in the UI.
                    string savedDuctTypeName = GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(uiapp.ActiveUIDocument.Document);
                    foreach (var item in ComboBox_Молниезащита_DuctTypes)
                    {
                        if (savedDuctTypeName.Equals(item))
                        {
                            ComboBoxSelected_Молниезащита_DuctType = item;
                        }
                    }
                }

                #endregion

                // Заземление
                #region Получение списка размеров воздуховода
                ComboBox_Заземление_DuctTypes = await ScopedRevitTask.RaiseNew<handler_07_get_duct_type_names_in_doc, string, ObservableCollection<string>>("");
                AppMain.LoggerShow("ComboBox_Заземление_DuctTypes.Count: " + ComboBox_Заземление_DuctTypes.Count);

                // A second handler_07 call fills this list, and its selection is matched against
                // the separately saved Заземление name.
                if (ComboBox_Заземление_DuctTypes != null && ComboBox_Заземление_DuctTypes.Count > 0)
                {
                    string savedDuctTypeName = GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(uiapp.ActiveUIDocument.Document);
                    foreach (var item in ComboBox_Заземление_DuctTypes)
                    {
                        if (savedDuctTypeName.Equals(item))
                        {
                            ComboBoxSelected_Заземление_DuctType = item;
                        }
                    }
                }

                #endregion

                #region Уровень проводника
                // A stored value of zero or less counts as unset. For example, a stored 0 makes
                // the code save 800 and show "800", while a stored 1200 is shown as "1200".
                int ductHeight = GlobalParameters.GetSavedDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document);
                if (ductHeight > 0)
                {
                    DuctHeightAboveLevelText = ductHeight.ToString();
                }
                else
                {
                    // The default is written to the document as soon as the window loads, not only
                    // when the user saves.
                    GlobalParameters.SaveDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document, 800);
                    DuctHeightAboveLevelText = "800";
                }
                #endregion

                #region StepHorizontalText
                // Same rule as the height, with 10000 as the default.
                int stepHorizontal = GlobalParameters.GetSavedHorizontalStep(uiapp.ActiveUIDocument.Document);
                if (stepHorizontal > 0)
                {
                    StepHorizontalText = stepHorizontal.ToString();
                }
                else
                {
                    GlobalParameters.SaveHorizontalStep(uiapp.ActiveUIDocument.Document, 10000);
                    StepHorizontalText = "10000";
                }
                #endregion

                #region StepVerticalText
                // Same rule again for the vertical step, also defaulting to 10000.
                int stepVertical = GlobalParameters.GetSavedVerticalStep(uiapp.ActiveUIDocument.Document);
                if (stepVertical > 0)
                {
                    StepVerticalText = stepVertical.ToString();
                }
                else
                {
                    GlobalParameters.SaveVerticalStep(uiapp.ActiveUIDocument.Document, 10000);
                    StepVerticalText = "10000";
                }
                #endregion


            }
            catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        });
    }

    /// <summary>
    /// Only the Молниезащита selection is sent; a null or empty selection sends nothing.
    /// </summary>
    public void SetDefaultDuctType()
    {
        RevitTask.RunAsync(async uiapp =>
        {
            try
            {
                if (!string.IsNullOrEmpty(ComboBoxSelected_Молниезащита_DuctType))
                {
                    string? result = await ScopedRevitTask.RaiseNew<handler_08_set_default_duct_type2, string, string>(ComboBoxSelected_Молниезащита_DuctType);
                }
            }
            catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        });
    }

    /// <summary>
    /// Each value is saved on its own, so one bad entry does not stop the others from being saved.
    /// </summary>
    public void SetDefaultDuctTypeAndParameters()
    {
        RevitTask.RunAsync(async uiapp =>
        {
            try
            {
                // Молниезащита
                if (!string.IsNullOrEmpty(ComboBoxSelected_Молниезащита_DuctType))
                {
                    // A null or empty selection is skipped, which leaves the previously saved name
                    // in place.
                    GlobalParameters.SaveCurrentDuctType_Молниезащита_Name(uiapp.ActiveUIDocument.Document, ComboBoxSelected_Молниезащита_DuctType);
                }

                // Заземление
                if (!string.IsNullOrEmpty(ComboBoxSelected_Заземление_DuctType))
                {
                    GlobalParameters.SaveCurrentDuctType_Заземление_Name(uiapp.ActiveUIDocument.Document, ComboBoxSelected_Заземление_DuctType);
                }


                // Text that is not a whole number, such as "" or "800.5", is skipped and leaves
                // the stored value unchanged. Zero or negative numbers are saved as typed; for
                // example, "0" saved here becomes 800 the next time InitGetData runs.
                if (int.TryParse(DuctHeightAboveLevelText, out int ductHeight))
                {
                    GlobalParameters.SaveDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document, ductHeight);
                }

                if (int.TryParse(StepVerticalText, out int verticalStep))
                {
                    GlobalParameters.SaveVerticalStep(uiapp.ActiveUIDocument.Document, verticalStep);
                }

                if (int.TryParse(StepHorizontalText, out int horizontalStep))
                {
                    GlobalParameters.SaveHorizontalStep(uiapp.ActiveUIDocument.Document, horizontalStep);
                }
            }
            catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
        });
    }
}
