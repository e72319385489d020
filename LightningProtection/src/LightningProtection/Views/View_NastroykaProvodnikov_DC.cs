/*
 * View model for a settings window. It holds two lists of duct type names with a selected name for
 * each, a height and two step values kept as text, and two flags that are mirrored into AppMain.
 * The constructor registers two handlers on its own RevitTask, copies the flags from AppMain and
 * starts InitGetData. InitGetData fills the lists through handler_07 and loads the saved values
 * for the active document from GlobalParameters, storing defaults where none is saved.
 * SetDefaultDuctTypeAndParameters writes the selections and parsed numbers back, and
 * SetDefaultDuctType passes the Молниезащита selection to handler_08.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using LightningProtection.Classes;
using LightningProtection.Handlers;
using LightningProtection.Views;
using MeshingGraph.Classes.Extensions;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Line = Autodesk.Revit.DB.Line;

namespace LightningProtection.Views
{
    public class View_НастройкаПроводников_DC : INotifyPropertyChanged
    {

        /// <summary>
        /// Scoped task that holds the handler instances registered in the constructor; every
        /// RaiseNew call in this class goes through it and resolves one of those two handlers.
        /// </summary>
        private IRevitTask ScopedRevitTask { get; }

        public View_НастройкаПроводников_DC()
        {
            ScopedRevitTask = new RevitTask();
            // Both handlers are registered before InitGetData starts, because InitGetData raises
            // handler_07 on this same task.
            ScopedRevitTask.Register(new handler_07_get_duct_type_names_in_doc());
            ScopedRevitTask.Register(new handler_08_set_default_duct_type2());

            // Assigning through the properties rather than the fields writes the same values back
            // to AppMain and raises PropertyChanged, so the bound controls start in line with
            // AppMain.
            CloseWindows = AppMain.CloseWindows;
            RepeatApply = AppMain.RepeatApply;
            // InitGetData is async void, so the constructor returns before the lists and texts are
            // filled; the bindings pick up the values later through PropertyChanged.
            InitGetData();
        }

        /// <summary>
        /// Replaced as a whole collection by InitGetData, so the setter's PropertyChanged is what
        /// makes the combo box rebind.
        /// </summary>
        private ObservableCollection<string> comboBox_Молниезащита_DuctTypes;
        public ObservableCollection<string> ComboBox_Молниезащита_DuctTypes
        {
            get { return comboBox_Молниезащита_DuctTypes; }
            set
            {
                comboBox_Молниезащита_DuctTypes = value;
                OnPropertyChanged("ComboBox_Молниезащита_DuctTypes");
            }
        }

        /// <summary>
        /// InitGetData sets this only when the saved name exactly matches an entry in the list, so
        /// otherwise it keeps its previous value; both Set methods skip it when it is null or
        /// empty.
        /// </summary>
        private string comboBoxSelected_Молниезащита_DuctType;
        public string ComboBoxSelected_Молниезащита_DuctType
        {
            get { return comboBoxSelected_Молниезащита_DuctType; }
            set
            {
                comboBoxSelected_Молниезащита_DuctType = value;
                OnPropertyChanged("ComboBoxSelected_Молниезащита_DuctType");
            }
        }

        private ObservableCollection<string> comboBox_Заземление_DuctTypes;
        public ObservableCollection<string> ComboBox_Заземление_DuctTypes
        {
            get { return comboBox_Заземление_DuctTypes; }
            set
            {
                comboBox_Заземление_DuctTypes = value;
                OnPropertyChanged("ComboBox_Заземление_DuctTypes");
            }
        }

        private string comboBoxSelected_Заземление_DuctType;
        public string ComboBoxSelected_Заземление_DuctType
        {
            get { return comboBoxSelected_Заземление_DuctType; }
            set
            {
                comboBoxSelected_Заземление_DuctType = value;
                OnPropertyChanged("ComboBoxSelected_Заземление_DuctType");
            }
        }

        // DuctHeightAboveLevelText
        private string ductHeightAboveLevelText;
        /// <summary>
        /// Kept as text for the text box and parsed with int.TryParse only on save, so a value that
        /// is not a whole number is never stored.
        /// </summary>
        public string DuctHeightAboveLevelText
        {
            get { return ductHeightAboveLevelText; }
            set
            {
                ductHeightAboveLevelText = value;
                OnPropertyChanged("DuctHeightAboveLevelText");
            }
        }

        //StepHorizontalText
        private string stepHorizontalText;
        public string StepHorizontalText
        {
            get { return stepHorizontalText; }
            set
            {
                stepHorizontalText = value;
                OnPropertyChanged("StepHorizontalText");
            }
        }

        //StepVerticalText
        private string stepVerticalText;
        public string StepVerticalText
        {
            get { return stepVerticalText; }
            set
            {
                stepVerticalText = value;
                OnPropertyChanged("StepVerticalText");
            }
        }

        private bool _CloseWindows;
        /// <summary>
        /// The setter also writes to AppMain.CloseWindows, which window code such as
        /// View_ПоворотДержателей reads after an action to decide whether to close.
        /// </summary>
        public bool CloseWindows
        {
            get { return _CloseWindows; }
            set
            {
                _CloseWindows = value;
                AppMain.CloseWindows = value;
                OnPropertyChanged("CloseWindows");
            }
        }

        private bool _RepeatApply;
        /// <summary>
        /// Written through to AppMain.RepeatApply in the same way as CloseWindows.
        /// </summary>
        public bool RepeatApply
        {
            get { return _RepeatApply; }
            set
            {
                _RepeatApply = value;
                AppMain.RepeatApply = value;
                OnPropertyChanged("RepeatApply");
            }
        }

        /// <summary>
        /// Same notify-on-set pattern for the Tokootvod type list, selection, height and step
        /// texts; none of the methods in this class reads or writes them.
        /// </summary>
        private ObservableCollection<string> comboBoxTokootvodTypes;
        public ObservableCollection<string> ComboBoxTokootvodTypes
        {
            get { return comboBoxTokootvodTypes; }
            set
            {
                comboBoxTokootvodTypes = value;
                OnPropertyChanged("ComboBoxTokootvodTypes");
            }
        }
        private string comboBoxSelectedTokootvod;
        public string ComboBoxSelectedTokootvod
        {
            get { return comboBoxSelectedTokootvod; }
            set
            {
                comboBoxSelectedTokootvod = value;
                OnPropertyChanged("ComboBoxSelectedTokootvod");
            }
        }

        private string heightAboveLevelTokootvodText;
        public string HeightAboveLevelTokootvodText
        {
            get { return heightAboveLevelTokootvodText; }
            set
            {
                heightAboveLevelTokootvodText = value;
                OnPropertyChanged("HeightAboveLevelTokootvodText");
            }
        }

        private string stepHorizontalTokootvodText;
        public string StepHorizontalTokootvodText
        {
            get { return stepHorizontalTokootvodText; }
            set
            {
                stepHorizontalTokootvodText = value;
                OnPropertyChanged("StepHorizontalTokootvodText");
            }
        }

        private string stepVerticalTokootvodText;
        public string StepVerticalTokootvodText
        {
            get { return stepVerticalTokootvodText; }
            set
            {
                stepVerticalTokootvodText = value;
                OnPropertyChanged("StepVerticalTokootvodText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter in this class passes its property name explicitly, so CallerMemberName
        /// never supplies it here; the null check skips raising when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Runs its body in the Revit API context through RevitTask.RunAsync. Any exception is
        /// logged and not rethrown, and because the method is async void, callers cannot await it
        /// or see a failure.
        /// </summary>
        public async void InitGetData()
        {

            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    // Loading is skipped with a message box while the document is modifiable and
                    // not read-only, which in Revit means a transaction is open. Otherwise the
                    // lists and values are read.
                    if (uiapp.ActiveUIDocument.Document.IsModifiable && !uiapp.ActiveUIDocument.Document.IsReadOnly)
                    {
                        MessageBox.Show("Документ занят");
                    }
                    else
                    {
                        // Types bridge - DuctType
                        ComboBox_Молниезащита_DuctTypes = await ScopedRevitTask.RaiseNew<
                            handler_07_get_duct_type_names_in_doc,
                            string,
                            ObservableCollection<string>>("");
                        AppMain.LoggerShow("ComboBox_Молниезащита_DuctTypes.Count: " + ComboBox_Молниезащита_DuctTypes.Count.ToString());


                        // The saved name is compared to each entry with a case-sensitive Equals.
                        // If several entries match, the last one is selected. If none match, the
                        // selection is not changed.
                        if (ComboBox_Молниезащита_DuctTypes != null && ComboBox_Молниезащита_DuctTypes.Count > 0)
                        {
                            string name = GlobalParameters.GetSavedCurrentDuctType_Молниезащита_Name(uiapp.ActiveUIDocument.Document);
                            foreach (string typeName in ComboBox_Молниезащита_DuctTypes)
                            {
                                if (name.Equals(typeName))
                                {
                                    ComboBoxSelected_Молниезащита_DuctType = typeName;
                                }
                            }
                        }
                        // Types bridge - DuctType
                        ComboBox_Заземление_DuctTypes = await ScopedRevitTask.RaiseNew<
                            handler_07_get_duct_type_names_in_doc,
                            string,
                            ObservableCollection<string>>("");
                        AppMain.LoggerShow("ComboBox_Заземление_DuctTypes.Count: " + ComboBox_Заземление_DuctTypes.Count.ToString());

                        // The second list comes from a separate handler_07 call, so the two combo
                        // boxes hold separate collections even when they list the same names.
                        if (ComboBox_Заземление_DuctTypes != null && ComboBox_Заземление_DuctTypes.Count > 0)
                        {
                            string name = GlobalParameters.GetSavedCurrentDuctType_Заземление_Name(uiapp.ActiveUIDocument.Document);
                            foreach (string typeName in ComboBox_Заземление_DuctTypes)
                            {
                                if (name.Equals(typeName))
                                {
                                    ComboBoxSelected_Заземление_DuctType = typeName;
                                }
                            }
                        }

                        // A stored value of zero or less counts as missing. For example, a stored
                        // 0 leads to SaveDuctHeightAboveLevel(doc, 800) and the text "800", so the
                        // default is also saved to the document.
                        int ductHeightAboveLevel = GlobalParameters.GetSavedDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document);
                        if (ductHeightAboveLevel > 0)
                        {
                            DuctHeightAboveLevelText = ductHeightAboveLevel.ToString();
                        }
                        else
                        {
                            GlobalParameters.SaveDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document, 800);
                            DuctHeightAboveLevelText = "800";
                        }

                        // Same rule as the height, with 10000 as the default. A stored -5 becomes
                        // a saved and displayed 10000.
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
                        // Vertical step follows the same rule and uses the same 10000 default.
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
                    }
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }

        /// <summary>
        /// Sends only the Молниезащита selection to handler_08 and waits for it inside RunAsync.
        /// Nothing happens when no type is selected, and errors are logged.
        /// </summary>
        public async void SetDefaultDuctType()
        {
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(ComboBoxSelected_Молниезащита_DuctType))
                    {
                        await ScopedRevitTask.RaiseNew<handler_08_set_default_duct_type2, string, string>(ComboBoxSelected_Молниезащита_DuctType);
                    }
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }

        /// <summary>
        /// Each value is saved independently. Empty selections and texts that do not parse as int
        /// are skipped, and the value already stored stays. For example, a height text of "8.5"
        /// fails TryParse and the old height remains.
        /// </summary>
        public async void SetDefaultDuctTypeAndParameters()
        {
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(ComboBoxSelected_Молниезащита_DuctType))
                    {
                        GlobalParameters.SaveCurrentDuctType_Молниезащита_Name(uiapp.ActiveUIDocument.Document, ComboBoxSelected_Молниезащита_DuctType);
                    }
                    if (!string.IsNullOrEmpty(ComboBoxSelected_Заземление_DuctType))
                    {
                        GlobalParameters.SaveCurrentDuctType_Заземление_Name(uiapp.ActiveUIDocument.Document, ComboBoxSelected_Заземление_DuctType);
                    }
                    // Zero or negative numbers parse and are saved here, but InitGetData replaces
                    // them with the defaults the next time it loads.
                    if (int.TryParse(DuctHeightAboveLevelText, out int height))
                        GlobalParameters.SaveDuctHeightAboveLevel(uiapp.ActiveUIDocument.Document, height);
                    if (int.TryParse(StepVerticalText, out int stepV))
                        GlobalParameters.SaveVerticalStep(uiapp.ActiveUIDocument.Document, stepV);
                    if (int.TryParse(StepHorizontalText, out int stepH))
                        GlobalParameters.SaveHorizontalStep(uiapp.ActiveUIDocument.Document, stepH);

                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }

    }
}
