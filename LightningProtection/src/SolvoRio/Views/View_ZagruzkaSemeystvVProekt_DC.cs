/*
 * Backs a WPF window that lists Revit families and conductor types read from JSON files, loads the
 * chosen ones into the active document as families and duct types, and removes duct types from it.
 * Bindable collections and button-enabled flags raise PropertyChanged so the view follows each
 * rebuild. Work that touches the document runs inside RevitTask.RunAsync and calls handlers that
 * the constructor registers on a private RevitTask. Those handlers are awaited through RaiseNew in
 * a fixed order: parameters, then families, then duct types and their routing preferences. After
 * each load or delete, the document's duct types are read again first and the conductor list is
 * rebuilt from them, so types already in the project drop out of the offer list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using LightningProtection.Handlers;
using LightningProtection.Models;
using LightningProtection.Views.Windows;
using RevitAsync;
using RevitAsync.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LightningProtection.Views
{
    /// <summary>
    /// Data context for the window; the collections are replaced whole on each refresh rather than
    /// edited in place.
    /// </summary>
    public class View_ЗагрузкаСемействВПроект_DC : INotifyPropertyChanged
    {
        #region dc
        string searchStringComboBoxConductorTypes;
        /// <summary>
        /// Filter key read by InitConductorTypes: "flat" keeps rectangular types, "round" keeps
        /// round ones, and empty or any other value keeps both. Setting it only raises
        /// PropertyChanged, so the list changes only when InitConductorTypes next runs.
        /// </summary>
        public string SearchStringComboBoxConductorTypes
        {
            get { return searchStringComboBoxConductorTypes; }
            set { searchStringComboBoxConductorTypes = value; OnPropertyChanged("SearchStringComboBoxConductorTypes"); }
        }


        ObservableCollection<ConductorTypeListItemViewModel> counductorsTypes;
        /// <summary>
        /// Conductor types from the JSON file that are not yet present as duct types. IsInProject
        /// on an item marks it for LoadDuctTypeIntoDoc.
        /// </summary>
        public ObservableCollection<ConductorTypeListItemViewModel> ConductorTypeListItemViewModels
        {
            get { return counductorsTypes; }
            set { counductorsTypes = value; OnPropertyChanged("ConductorTypeListItemViewModels"); }
        }

        ObservableCollection<RevitFamilyListItemViewModel> revitFamilyListItemViewModels;
        /// <summary>
        /// Families from the family JSON that pass the current search. Items whose family already
        /// exists in the document are shown with a hidden, unchecked box.
        /// </summary>
        public ObservableCollection<RevitFamilyListItemViewModel> RevitFamilyListItemViewModels
        {
            get { return revitFamilyListItemViewModels; }
            set { revitFamilyListItemViewModels = value; OnPropertyChanged("RevitFamilyListItemViewModels"); }
        }

        ObservableCollection<DuctTypeListItemViewModel> ductTypesInDoc;
        /// <summary>
        /// Duct types read from the document. Items flagged IsInProject are what
        /// DeleteDuctTypesFromDoc removes, and InitConductorTypes uses this list to hide conductor
        /// types that are already present.
        /// </summary>
        public ObservableCollection<DuctTypeListItemViewModel> DuctTypeListItemViewModelsInDoc
        {
            get { return ductTypesInDoc; }
            set { ductTypesInDoc = value; OnPropertyChanged("DuctTypeListItemViewModelsInDoc"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Private RevitTask instance that the handlers are registered on. RaiseNew calls on it
        /// name a handler type together with the parameter and result types it was registered with
        /// here.
        /// </summary>
        private readonly IRevitTask ScopedRevitTask;
        #endregion


        public View_ЗагрузкаСемействВПроект_DC()
        {
            // Handlers are registered before anything raises them, so this block comes before the
            // init calls below.
            ScopedRevitTask = new RevitTask();
            #region регистрация обработчиков событий
            ScopedRevitTask.Register<string, string>(new handler_00_add_parameters());
            ScopedRevitTask.Register<System.Collections.Generic.List<FamilyPath>, string[]>(new handler_01_load_family());
            ScopedRevitTask.Register<string, List<string>>(new handler_02_get_familyNames());
            ScopedRevitTask.Register<ConductorType, DuctType>(new handler_03_load_duct_type());
            ScopedRevitTask.Register<ConductorType, string>(new handler_04_set_routing_preferences_for_duct_type());
            ScopedRevitTask.Register<string, ObservableCollection<DuctTypeListItemViewModel>>(new handler_05_get_duct_types_in_doc());
            ScopedRevitTask.Register<List<DuctType>, string>(new handler_06_remove_duct_types_from_doc());
            ScopedRevitTask.Register<string, string>(new handler_07_set_duct_type_names_in_combobox());
            #endregion
            // Not awaited: the duct-type and conductor lists fill in later, after the constructor
            // has returned.
            InitDuctTypesInDoc();
            // All three filters are null, so they become empty strings, and Contains("") is true;
            // the first fill therefore lists every family in the JSON file. This call is async
            // void, so it is not waited for either.
            InitRevitFamilies(null, null, null);

            // Buttons start enabled. Each action below disables its own buttons for its run and
            // enables them again afterwards.
            BtnLoadFamiliesEnabled = true;
            BtnLoadDuctTypeEnabled = true;
            BtnDeleteDuctTypeEnabled = true;
        }

        #region Загрузка, удаление семейств, типоразмеров
        bool _BtnLoadFamiliesEnabled;
        public bool BtnLoadFamiliesEnabled
        {
            get
            {
                return _BtnLoadFamiliesEnabled;
            }

            set
            {
                _BtnLoadFamiliesEnabled = value;
                OnPropertyChanged("BtnLoadFamiliesEnabled");
            }
        }
        /// <summary>
        /// Loads the checked families, then marks the list again against the document. Exceptions
        /// inside the lambda are logged there, so the button is enabled again after such a failure.
        /// </summary>
        public async void LoadFamiliesIntoDoc()
        {
            BtnLoadFamiliesEnabled = false;
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    // Each checked item becomes a path in the families folder: its name plus
                    // ".rfa".
                    List<FamilyPath> loadFamilyPath = new List<FamilyPath>();
                    foreach (RevitFamilyListItemViewModel revitFamilyListItemViewModel in this.RevitFamilyListItemViewModels)
                    {
                        if (revitFamilyListItemViewModel.IsChecked)
                        {
                            loadFamilyPath.Add(new FamilyPath()
                            {
                                Name = revitFamilyListItemViewModel.RevitFamily.Name,
                                Path = Path.Combine(AppMain.RevitFamiliesFolderPath, revitFamilyListItemViewModel.RevitFamily.Name + ".rfa")
                            });
                        }
                    }
                    // The families and the conductors drawn later carry the add-in's shared parameters.
                    await ScopedRevitTask.RaiseNew<handler_00_add_parameters, string, string>("");
                    // Both raises are awaited, so the collector below runs only after loading has
                    // finished.
                    await ScopedRevitTask.RaiseNew<handler_01_load_family, List<FamilyPath>, string[]>(loadFamilyPath);

                    ///обновление списка чекнутых семейств из проекта
                    var fec = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                    .OfClass(typeof(Family));
                    // Only families in the duct, fabrication ductwork and cable tray categories
                    // count as present. Names are compared exactly, case included.
                    List<string> familyNamesInDoc = new List<string>();
                    if (fec != null)
                    {
                        foreach (var item in fec)
                        {
                            var family = item as Family;
                            if (family != null)
                            {
                                if (family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_DuctCurves ||
                                    family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_FabricationDuctwork ||
                                    family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_CableTray)
                                {
                                    familyNamesInDoc.Add(item.Name);
                                }
                            }
                        }
                    }
                    // The HashSet drops duplicate names before the presence check.
                    HashSet<string> familyNames = new HashSet<string>();
                    foreach (RevitFamilyListItemViewModel revitFamily in this.RevitFamilyListItemViewModels)
                    {
                        familyNames.Add(revitFamily.RevitFamily.Name);
                    }
                    List<FamilyNameIsChecked> familyNameIsCheckeds = new List<FamilyNameIsChecked>();
                    foreach (string familyName in familyNames)
                    {
                        FamilyNameIsChecked familyNameIsChecked = new FamilyNameIsChecked();
                        familyNameIsChecked.FamilyName = familyName;
                        familyNameIsChecked.IsChecked = false;
                        foreach (string familyNameInDoc in familyNamesInDoc)
                        {
                            if (familyNameInDoc != null && familyName != null && familyNameInDoc.Equals(familyName))
                            {
                                familyNameIsChecked.IsChecked = true;
                                break;
                            }
                        }
                        familyNameIsCheckeds.Add(familyNameIsChecked);
                    }
                    //назначаем чекбоксы на форме в значение которые были найдены (и они появятся в доке)
                    foreach (RevitFamilyListItemViewModel revitFamilyListItem in RevitFamilyListItemViewModels)
                    {
                        // Every item is reset first, and only a name found in the document then
                        // gets its box hidden. Example: the list holds A and B and the document
                        // holds B, so A ends visible and unchecked while B ends hidden and
                        // unchecked.
                        revitFamilyListItem.IsChecked = false;
                        revitFamilyListItem.IsCheckedVisibility = Visibility.Visible;
                        foreach (FamilyNameIsChecked familyNameIsChecked in familyNameIsCheckeds)
                        {
                            if (familyNameIsChecked != null && familyNameIsChecked.FamilyName != null && familyNameIsChecked.FamilyName.Equals(revitFamilyListItem.RevitFamily.Name))
                            {
                                if (familyNameIsChecked.IsChecked == false)
                                    break;
                                else
                                {
                                    revitFamilyListItem.IsChecked = false;
                                    revitFamilyListItem.IsCheckedVisibility = Visibility.Hidden;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception thrown in the lambda is logged here, and the rest of the
                    // refresh is skipped.
                    AppMain.LoggerShow(e.ToString());
                }
            });
            BtnLoadFamiliesEnabled = true;
        }


        /// <summary>
        /// Rebuilds the family list from the JSON file, filtered by name and type comment, and
        /// hides items already in the document. It is async void, so callers do not wait for it.
        /// </summary>
        async public void InitRevitFamilies(string searchString, string searchType1, string searchType2)
        {
            if (searchString == null) searchString = string.Empty;
            if (searchType1 == null) searchType1 = string.Empty;
            if (searchType2 == null) searchType2 = string.Empty;
            // An empty second type filter falls back to the first, so one value can be passed
            // alone. For example, ("", "X", null) keeps families whose TypeComments contain X.
            if (string.IsNullOrEmpty(searchType2)) searchType2 = searchType1;
            try
            {
                string _jsonReadText = File.ReadAllText(AppMain.RevitFamiliesJSONFilePath);
                var jsonRead = JsonConvert.DeserializeObject<List<RevitFamily>>(_jsonReadText);
                // Sorting by TypeComments and then Name happens before nulls are replaced, so
                // entries with null TypeComments sort first.
                jsonRead = jsonRead
                .OrderBy(x => x.TypeComments)
                .ThenBy(x => x.Name)
                .ToList();
                ///обновление списка чекнутых семейств из проекта
                HashSet<string> familyNames = new HashSet<string>();
                foreach (RevitFamily revitFamily in jsonRead)
                {
                    familyNames.Add(revitFamily.Name);
                }
                List<FamilyNameIsChecked> familyNameIsCheckeds = new List<FamilyNameIsChecked>();
                // The document query runs inside RevitTask.RunAsync. If it fails, the presence
                // list stays partial or empty, and the matching items stay visible.
                await RevitTask.RunAsync(async (uiapp) =>
                {
                    try
                    {
                        var fec = new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                        .OfClass(typeof(Family));
                        List<string> familyNamesInDoc = new List<string>();
                        if (fec != null)
                        {
                            foreach (var item in fec)
                            {
                                var family = item as Family;
                                if (family != null)
                                {
                                    if (family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_DuctCurves ||
                                        family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_FabricationDuctwork ||
                                        family.FamilyCategoryId.IntegerValue == (int)BuiltInCategory.OST_CableTray)
                                    {
                                        familyNamesInDoc.Add(item.Name);
                                    }
                                }
                            }
                        }
                        foreach (string familyName in familyNames)
                        {
                            var familyNameIsChecked = new FamilyNameIsChecked();
                            familyNameIsChecked.FamilyName = familyName;
                            familyNameIsChecked.IsChecked = false;
                            foreach (string familyNameInDoc in familyNamesInDoc)
                            {
                                if (familyNameInDoc != null && familyName != null && familyNameInDoc.Equals(familyName))
                                {
                                    familyNameIsChecked.IsChecked = true;
                                    break;
                                }
                            }
                            familyNameIsCheckeds.Add(familyNameIsChecked);
                        }
                    }
                    catch (Exception e)
                    {
                        AppMain.LoggerShow(e.ToString());
                    }
                });
                // A new collection replaces the old one and raises PropertyChanged, so the bound
                // list is swapped rather than edited.
                RevitFamilyListItemViewModels = new ObservableCollection<RevitFamilyListItemViewModel>();
                foreach (RevitFamily revitFamily in jsonRead)
                {
                    // Per-item try: a failing entry is logged and skipped, and the rest are still
                    // listed.
                    try
                    {
                        // Null Name and TypeComments are set to empty strings on the deserialized
                        // objects themselves, so the matching below never sees null.
                        if (revitFamily.Name == null) revitFamily.Name = "";
                        if (revitFamily.TypeComments == null) revitFamily.TypeComments = "";
                        // The name match ignores case through ToLower, while the TypeComments
                        // match is case-sensitive. An empty search string matches every name.
                        if (revitFamily.Name.ToLower().Contains(searchString.ToLower()))
                        {
                            if (revitFamily.TypeComments.Contains(searchType1) || revitFamily.TypeComments.Contains(searchType2))
                            {
                                var revitFamilyListItemViewModel = new RevitFamilyListItemViewModel();
                                revitFamilyListItemViewModel.RevitFamily = revitFamily;
                                revitFamilyListItemViewModel.IsChecked = false;
                                revitFamilyListItemViewModel.IsCheckedVisibility = Visibility.Visible;
                                foreach (FamilyNameIsChecked familyNameIsChecked in familyNameIsCheckeds)
                                {
                                    if (familyNameIsChecked != null && familyNameIsChecked.FamilyName != null && familyNameIsChecked.FamilyName.Equals(revitFamily.Name))
                                    {
                                        if (familyNameIsChecked.IsChecked == false)
                                            break;
                                        else
                                        {
                                            revitFamilyListItemViewModel.IsChecked = false;
                                            revitFamilyListItemViewModel.IsCheckedVisibility = Visibility.Hidden;
                                            break;
                                        }
                                    }
                                }
                                RevitFamilyListItemViewModels.Add(revitFamilyListItemViewModel);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppMain.LoggerShow(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the file is missing or the JSON cannot be read or is empty. The
                // previous list stays, because the new collection is only assigned after the
                // document query.
                AppMain.LoggerShow(ex.ToString());
            }
        }
        #endregion

        #region Загрузка, удаление типоразмеров воздуховодов
        bool _BtnLoadDuctTypeEnabled;
        public bool BtnLoadDuctTypeEnabled
        {
            get
            {
                return _BtnLoadDuctTypeEnabled;
            }

            set
            {
                _BtnLoadDuctTypeEnabled = value;
                OnPropertyChanged("BtnLoadDuctTypeEnabled");
            }
        }
        bool _BtnDeleteDuctTypeEnabled;
        public bool BtnDeleteDuctTypeEnabled
        {
            get
            {
                return _BtnDeleteDuctTypeEnabled;
            }
            set
            {
                _BtnDeleteDuctTypeEnabled = value;
                OnPropertyChanged("BtnDeleteDuctTypeEnabled");
            }
        }

        /// <summary>
        /// Loads the families named by the flagged conductor types, then creates each duct type and
        /// sets its routing preferences, then refreshes both lists. Both buttons stay disabled for
        /// the whole run.
        /// </summary>
        async public void LoadDuctTypeIntoDoc()
        {
            BtnLoadDuctTypeEnabled = false;
            BtnDeleteDuctTypeEnabled = false;
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    // File names are collected from every routing preference of the flagged items.
                    // The set loads a family shared by several types only once.
                    HashSet<string> FamilyNames = new HashSet<string>();
                    int conductorCount = 0;
                    foreach (ConductorTypeListItemViewModel conductorTypeListItemViewModel in ConductorTypeListItemViewModels)
                    {
                        if (conductorTypeListItemViewModel != null)
                        {
                            if (conductorTypeListItemViewModel.IsInProject == true)
                            {
                                foreach (RoutingPreference routingPreference in conductorTypeListItemViewModel.ConductorType.Preferences)
                                {
                                    if (routingPreference.FamilyPlusTypes != null && routingPreference.FamilyPlusTypes.Count > 0)
                                    {
                                        foreach (var familyPlusType in routingPreference.FamilyPlusTypes)
                                        {
                                            string familyName = familyPlusType.FamilyName + ".rfa";
                                            FamilyNames.Add(familyName);
                                        }
                                    }
                                }
                                // conductorCount counts the flagged items and is the denominator
                                // for the progress figure below.
                                conductorCount = conductorCount + 1;
                            }
                        }
                    }
                    ///добавление семейств
                    List<FamilyPath> familyPaths = new List<FamilyPath>();
                    foreach (string familyName in FamilyNames)
                    {
                        string path = Path.Combine(AppMain.RevitFamiliesFolderPath, familyName);
                        FamilyPath familyPath = new FamilyPath() { Name = familyName, Path = path };
                        familyPaths.Add(familyPath);
                    }
                    // Parameters and families come before the duct types, whose routing
                    // preferences name those families.
                    await ScopedRevitTask.RaiseNew<handler_00_add_parameters, string, string>("");
                    await ScopedRevitTask.RaiseNew<handler_01_load_family, List<FamilyPath>, string[]>(familyPaths);

                    int i = 1;
                    ///добавление типоразмеров
                    foreach (ConductorTypeListItemViewModel conductorTypeListItemViewModel in ConductorTypeListItemViewModels)
                    {
                        if (conductorTypeListItemViewModel != null)
                        {
                            if (conductorTypeListItemViewModel.IsInProject == true)
                            {
                                DuctType ductType = await ScopedRevitTask.RaiseNew<handler_03_load_duct_type, ConductorType, DuctType>(conductorTypeListItemViewModel.ConductorType);
                                // Progress uses integer division over the flagged items: with 3
                                // flagged it shows 33, 66, 100. conductorCount is at least 1
                                // whenever this runs, since only flagged items reach it. i
                                // advances even when no type comes back, so the percentage stays
                                // in step with the item position.
                                if (ductType != null)
                                    AppMain.ShowInformView("Добавлен " + ductType.Name, 100 * i / conductorCount);
                                await ScopedRevitTask.RaiseNew<handler_04_set_routing_preferences_for_duct_type, ConductorType, string>(conductorTypeListItemViewModel.ConductorType);
                                i = i + 1;
                            }
                        }
                    }
                    // Reads the duct types again and rebuilds the conductor list so newly added
                    // types drop out of it. This call is not awaited.
                    InitDuctTypesInDoc();
                }
                catch (Exception e)
                {
                    AppMain.LoggerShow(e.ToString());
                }
            });
            BtnLoadDuctTypeEnabled = true;
            BtnDeleteDuctTypeEnabled = true;
        }
        /// <summary>
        /// Removes the duct types flagged in the document list, then refreshes both lists.
        /// </summary>
        public async void DeleteDuctTypesFromDoc()
        {
            BtnDeleteDuctTypeEnabled = false;
            BtnLoadDuctTypeEnabled = false;
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    List<DuctType> ductTypes = new List<DuctType>();
                    // An empty selection still reaches the handler, as an empty list.
                    foreach (DuctTypeListItemViewModel ductTypeListItemViewModel in DuctTypeListItemViewModelsInDoc)
                    {
                        if (ductTypeListItemViewModel != null)
                        {
                            if (ductTypeListItemViewModel.IsInProject)
                            {
                                ductTypes.Add(ductTypeListItemViewModel.DuctType);
                            }
                        }
                    }
                    await ScopedRevitTask.RaiseNew<handler_06_remove_duct_types_from_doc, List<DuctType>, string>(ductTypes);
                    InitDuctTypesInDoc();
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                }
            });
            BtnDeleteDuctTypeEnabled = true;
            BtnLoadDuctTypeEnabled = true;
        }

        /// <summary>
        /// Fire-and-forget: the task from RunAsync is discarded, so callers carry on before the
        /// lists are refreshed.
        /// </summary>
        public void InitDuctTypesInDoc()
        {
            RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    // The document list is set before InitConductorTypes runs, because that method
                    // hides conductor types by looking them up in this list.
                    DuctTypeListItemViewModelsInDoc = await ScopedRevitTask.RaiseNew<handler_05_get_duct_types_in_doc, string, ObservableCollection<DuctTypeListItemViewModel>>("");
                    InitConductorTypes();
                }
                catch (Exception ex)
                {
                    AppMain.LoggerShow(ex.ToString());
                }
            });
        }
        /// <summary>
        /// Rebuilds the conductor offer list from the conductors JSON. It keeps rectangular and
        /// round ducts only, puts them in order, removes types already in the document, and applies
        /// SearchStringComboBoxConductorTypes.
        /// </summary>
        public void InitConductorTypes()
        {
            // Finds a document duct type by exact family name and type name. It returns null when
            // the document list is not loaded yet or nothing matches, and in either case the
            // conductor type counts as absent.
            DuctType GetDuctType(string name, string familyName)
            {
                if (DuctTypeListItemViewModelsInDoc != null)
                {
                    foreach (DuctTypeListItemViewModel ductTypeListItemViewModel in DuctTypeListItemViewModelsInDoc)
                    {
                        if (ductTypeListItemViewModel.DuctType.FamilyName.Equals(familyName) &&
                            ductTypeListItemViewModel.DuctType.Name.Equals(name))
                        {
                            return ductTypeListItemViewModel.DuctType;
                        }
                    }
                }
                return null;
            }
            try
            {
                string _jsonReadText = File.ReadAllText(AppMain.ConductorsJSONFilePath);
                var jsonRead = JsonConvert.DeserializeObject<List<ConductorType>>(_jsonReadText);
                // Assigned before filling, so an exception later on leaves a partial list bound to
                // the view.
                ConductorTypeListItemViewModels = new ObservableCollection<ConductorTypeListItemViewModel>();

                List<ConductorType> faltList = new List<ConductorType>();
                List<ConductorType> roundList = new List<ConductorType>();
                // Only the two named families are kept, and conductor types of any other family
                // are dropped from the offer. A null FamilyName throws here and ends the rebuild
                // in the catch.
                foreach (ConductorType conductorType in jsonRead)
                {
                    if (conductorType.FamilyName.Equals("Воздуховод прямоугольного сечения"))
                    {
                        faltList.Add(conductorType);
                    }
                    else if (conductorType.FamilyName.Equals("Воздуховод круглого сечения"))
                    {
                        roundList.Add(conductorType);
                    }
                }
                faltList = faltList
                    .OrderBy(x => x.Name)
                    .ToList();
                // Round types sort by name in descending string order, not numeric order: names
                // 100, 200, 80 come out as 80, 200, 100. Rectangular types sort ascending.
                roundList = roundList
                    .OrderByDescending(x => x.Name)
                    .ToList();
                // The list is refilled with round types first and then rectangular ones, which is
                // the display order.
                jsonRead.Clear();
                foreach (var item in roundList)
                {
                    jsonRead.Add(item);
                }
                foreach (var item in faltList)
                {
                    jsonRead.Add(item);
                }
                foreach (var conductorType in jsonRead)
                {
                    // Types already present in the document under the same family and name are
                    // skipped.
                    if (GetDuctType(conductorType.Name, conductorType.FamilyName) == null)
                    {
                        // An empty filter keeps all types, and "flat" and "round" keep one family
                        // each. Any other value reaches the last branch and keeps all; values are
                        // compared exactly, case included.
                        if (string.IsNullOrEmpty(SearchStringComboBoxConductorTypes))
                        {
                            ConductorTypeListItemViewModels.Add(new ConductorTypeListItemViewModel()
                            {
                                ConductorType = conductorType,
                                IsInProject = false
                            });
                        }
                        else if (SearchStringComboBoxConductorTypes.Equals("flat"))
                        {
                            if (conductorType.FamilyName.Equals("Воздуховод прямоугольного сечения"))
                            {
                                ConductorTypeListItemViewModels.Add(new ConductorTypeListItemViewModel()
                                {
                                    ConductorType = conductorType,
                                    IsInProject = false
                                });
                            }
                        }
                        else if (SearchStringComboBoxConductorTypes.Equals("round"))
                        {
                            if (conductorType.FamilyName.Equals("Воздуховод круглого сечения"))
                            {
                                ConductorTypeListItemViewModels.Add(new ConductorTypeListItemViewModel()
                                {
                                    ConductorType = conductorType,
                                    IsInProject = false
                                });
                            }
                        }
                        else
                        {
                            ConductorTypeListItemViewModels.Add(new ConductorTypeListItemViewModel()
                            {
                                ConductorType = conductorType,
                                IsInProject = false
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading or parsing fails, the previous list stays; a later failure leaves the
                // partial new one.
                AppMain.LoggerShow(ex.ToString());
            }
        }
        #endregion
    }
}
