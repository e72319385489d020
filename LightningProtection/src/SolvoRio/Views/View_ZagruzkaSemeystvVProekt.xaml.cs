/*
 * Hosts a window over a Revit family-loading view model. The user picks a folder of families,
 * narrows the list by a search text and a family-type tag, ticks families, conductor types and
 * duct types, and then starts load or delete actions. All list data and Revit work goes through
 * View_ЗагрузкаСемействВПроект_DC, set as DataContext. The window itself keeps only the family
 * filter state (SearchString, SearchType1, SearchType2) and passes it to InitRevitFamilies
 * whenever the text, the folder or the combo filter changes. A static Instance points to the open
 * window and is cleared when the window closes. Switching tabs only dims or brightens the tab
 * headers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Microsoft.WindowsAPICodePack.Dialogs;
using LightningProtection;
using LightningProtection.Views;
using LightningProtection.Views.ViewModel;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Window = System.Windows.Window;

namespace LightningProtection.Views
{
    public partial class View_ЗагрузкаСемействВПроект : Window
    {
        #region Поля

        /// <summary>
        /// Mirror of TBSearchString.Text, kept in step change by change in
        /// TBSearchString_TextChanged. It must be non-null before the first TextChanged event,
        /// because Insert and Remove are called on it directly, which is why the constructor
        /// assigns it before subscribing.
        /// </summary>
        private string SearchString { get; set; }
        /// <summary>
        /// Family type filters passed to InitRevitFamilies. They are set only in
        /// CBFamilyFileFilter_SelectionChanged, where SearchType2 is always reset to "". Until that
        /// handler runs, both stay null.
        /// </summary>
        private string SearchType1 { get; set; }
        private string SearchType2 { get; set; }
        private string SearchString1 { get; set; }
        private string SearchString2 { get; set; } 
        private string SearchString3 { get; set; }

        #endregion

        #region Свойства

        /// <summary>
        /// Экземпляр окна
        /// </summary>
        public static View_ЗагрузкаСемействВПроект Instance { get; private set; }

        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent must run first so the named controls exist.
        /// DataContext must be assigned before FilterLVRevitFamilyListViewItemCollection, which
        /// does nothing while DataContext is not the view model.
        /// </summary>
        public View_ЗагрузкаСемействВПроект()
        {
            InitializeComponent();

            // Other code can reach the open window through Instance. OnClosed sets it back to
            // null.
            Instance = this;
            this.Closed += OnClosed;
            
            this.RestorePositionOnScreen();

            this.Title = AppMain.VELTETEC + " | МЗиЗ - Загрузка типов проводников и семейств (" + AppMain.CurrentVersionText + ")";

            this.TControl.SelectionChanged += TControl_SelectionChanged;

            // The second tab starts dimmed to 0.5, the same state TControl_SelectionChanged
            // produces when TI01 is selected, so the headers look right before any tab switch.
            this.TBTI0202.Text = AppMain.VELTETEC;
            this.TBTI0201.Opacity = 0.5;
            this.TBTI0202.Opacity = 0.5;

            this.TBHeaderLoadFamilies.Text = "Загрузить семейства " + AppMain.VELTETEC + " в проект";
            this.TBHeaderConductors.Text = "Типы проводников " + AppMain.VELTETEC;
            this.TBConductorsInDoc.Text = "Типы проводников " + AppMain.VELTETEC + " в проекте";

            // Every handler below reaches the view model through a type pattern on DataContext. If
            // DataContext is replaced by anything else, those handlers silently do nothing.
            this.DataContext = new View_ЗагрузкаСемействВПроект_DC();

            this.BtnFamiliesFolderPath.Click += BtnFamiliesFolderPath_Click;
            // The default folder path is built from the current user name, and the folder picker
            // opens at the same place.
            this.TBFamiliesFolderPath.Text = @"C:\Users\" + System.Environment.UserName + @"\Downloads";
            this.SearchString = string.Empty;
            this.TBSearchString.TextChanged += TBSearchString_TextChanged;
            // Fills the family list once at startup with an empty search text.
            this.FilterLVRevitFamilyListViewItemCollection();

            this.BtnCheckAllRevitFamilies.Click += BtnCheckAllRevitFamilies_Click;
            this.BtnUnCheckAllRevitFamilies.Click += BtnUnCheckAllRevitFamilies_Click;

            this.BtnCheckAllConductorTypes.Click += BtnCheckAllConductorTypes_Click;
            this.BtnUnCheckAllConductorTypes.Click += BtnUnCheckAllConductorTypes_Click;

            this.BtnCheckAllDuctTypesInDoc.Click += BtnCheckAllDuctTypesInDoc_Click;
            this.BtnUnCheckAllDuctTypesInDoc.Click += BtnUnCheckAllDuctTypesInDoc_Click;

            this.BtnAddFamiliesIntoProject.Click += BtnAddFamiliesIntoProject_Click;
            this.BtnAddDuctTypeIntoDoc.Click += BtnAddDuctTypeIntoDoc_Click;
            this.BtnDeleteDuctTypeFromDoc.Click += BtnDeleteDuctTypeFromDoc_Click;
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selections inside combo boxes and list views on
        /// the tabs can bubble up here too. Because the handler reads TControl.SelectedItem rather
        /// than the event source, those events just reapply the current tab's opacity.
        /// </summary>
        private void TControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.TControl.SelectedItem is TabItem selectedTabItem)
            {
                // The selected tab's two text blocks and image get full opacity, and the other
                // tab's get 0.5.
                if(selectedTabItem == this.TI01)
	            {
                    this.TBTI0101.Opacity = 1.00;
                    this.TBTI0102.Opacity = 1.00;
                    this.ImgTI01.Opacity = 1.00;

                    this.TBTI0201.Opacity = 0.5;
                    this.TBTI0202.Opacity = 0.5;
                    this.ImgTI02.Opacity = 0.5;
	            }
                
                if(selectedTabItem == this.TI02)
                {
                    this.TBTI0101.Opacity = 0.5;
                    this.TBTI0102.Opacity = 0.5;
                    this.ImgTI01.Opacity = 0.5;

                    this.TBTI0201.Opacity = 1.00;
                    this.TBTI0202.Opacity = 1.00;
                    this.ImgTI02.Opacity = 1.00;
                }
            }
        }

        #region Обрабочики событий загрузки семейств и типов проволников

        private void BtnDeleteDuctTypeFromDoc_Click(object sender, RoutedEventArgs e)
        {
            if(this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
            {
                dc.DeleteDuctTypesFromDoc();
            }
        }

        private void BtnAddDuctTypeIntoDoc_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
            {
                dc.LoadDuctTypeIntoDoc();
            }
        }

        /// <summary>
        /// Clears IsChecked on every family item the view model exposes. Any exception is shown
        /// through AppMain.LoggerShow instead of leaving the click handler.
        /// </summary>
        private void BtnUnCheckAllRevitFamilies_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                {
                    foreach (var item in dc.RevitFamilyListItemViewModels)
                    {
                        item.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Sets IsChecked on every family item in dc.RevitFamilyListItemViewModels, with the same
        /// error logging as the clear-all handler.
        /// </summary>
        private void BtnCheckAllRevitFamilies_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                {
                    foreach (var item in dc.RevitFamilyListItemViewModels)
                    {
                        item.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Conductor type rows use IsInProject as their tick state, not IsChecked, so this clears
        /// IsInProject on every item.
        /// </summary>
        private void BtnUnCheckAllConductorTypes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                {
                    foreach (var item in dc.ConductorTypeListItemViewModels)
                    {
                        item.IsInProject = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        private void BtnCheckAllConductorTypes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                {
                    foreach (var item in dc.ConductorTypeListItemViewModels)
                    {
                        item.IsInProject = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppMain.LoggerShow(ex.ToString());
            }
        }

        /// <summary>
        /// Duct types already in the document are ticked through IsInProject. This sets it to false
        /// on every item in DuctTypeListItemViewModelsInDoc.
        /// </summary>
        private void BtnUnCheckAllDuctTypesInDoc_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
            {
                foreach (var item in dc.DuctTypeListItemViewModelsInDoc)
                {
                    item.IsInProject = false;
                }
            }
        }

        private void BtnCheckAllDuctTypesInDoc_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
            {
                foreach (var item in dc.DuctTypeListItemViewModelsInDoc)
                {
                    item.IsInProject = true;
                }
            }
        }

        private void BtnAddFamiliesIntoProject_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
            {
                dc.LoadFamiliesIntoDoc();
            }
        }

        #endregion

        /// <summary>
        /// Реакция на событие ввода текста на панели фильтра
        /// </summary>
        private void TBSearchString_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each TextChange gives an Offset, an AddedLength and a RemovedLength. Added text is
            // read back from the box's current Text at that offset. Example: SearchString "abc"
            // and a typed "x" at offset 1 gives "axbc", and deleting 2 characters at offset 1 of
            // "abcd" gives "ad".
            foreach (TextChange change in e.Changes)
            {
                if (change.AddedLength > 0 && change.RemovedLength == 0) //ввод 
                {
                    if (change.AddedLength == 1) //ввод 1 символа
                    {
                        string newChar = this.TBSearchString.Text[change.Offset].ToString();
                        this.SearchString = this.SearchString.Insert(change.Offset, newChar);
                    }
                    else //ввод нескольких символов
                    {
                        string newChar = this.TBSearchString.Text.Substring(change.Offset, change.AddedLength).ToString();
                        this.SearchString = this.SearchString.Insert(change.Offset, newChar);
                    }
                }
                else if (change.AddedLength == 0 && change.RemovedLength > 0) //удаление 
                {
                    if (change.RemovedLength == 1) //удаление 1 символа
                    {
                        this.SearchString = this.SearchString.Remove(change.Offset, 1);
                    }
                    else //удаление нескольких символов
                    {
                        this.SearchString = this.SearchString.Remove(change.Offset, change.RemovedLength);
                    }
                }
                else if (change.AddedLength == 1 & change.RemovedLength == 1) //замена 1 символа
                {
                    this.SearchString = this.SearchString.Remove(change.Offset, 1);
                    string newChar = this.TBSearchString.Text[change.Offset].ToString();
                    this.SearchString = this.SearchString.Insert(change.Offset, newChar);
                }
                else //замена нескольких символов
                {
                    this.SearchString = this.SearchString.Remove(change.Offset, change.RemovedLength);
                    string newChar = this.TBSearchString.Text.Substring(change.Offset, change.AddedLength).ToString();
                    this.SearchString = this.SearchString.Insert(change.Offset, newChar);
                }
            }

            // The list is rebuilt once per TextChanged event, after all changes in it are applied.
            this.FilterLVRevitFamilyListViewItemCollection();
        }

        /// <summary>
        /// Реакция на кнопку открытия контрола для указания расположения папки с семействами
        /// </summary>
        private void BtnFamiliesFolderPath_Click(object sender, RoutedEventArgs e)
        {
            // With IsFolderPicker set, FileName holds the chosen folder path. A cancelled dialog
            // leaves both the path text and the list unchanged.
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.InitialDirectory = @"C:\Users\" + System.Environment.UserName + @"\Downloads";
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                this.TBFamiliesFolderPath.Text = dialog.FileName;
                // Rebuilds the family list after a new folder is chosen, keeping the current
                // search text and type filters.
                this.FilterLVRevitFamilyListViewItemCollection();
            }
        }
        
        /// <summary>
        /// Выполнить предварительную обработку папок и файлов, выполнить фильтрацию коллекции файлов
        /// </summary>
        private void FilterLVRevitFamilyListViewItemCollection()
        {
            // Any exception from InitRevitFamilies is shown through AppMain.LoggerShow and not
            // rethrown, so the calling event handler and the window carry on.
            try
            {
                if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                {
                    dc.InitRevitFamilies(this.SearchString, this.SearchType1, this.SearchType2);
                }
            }
            catch (Exception e)
            {
                AppMain.LoggerShow(e.ToString());
            }
        }

        /// <summary>
        /// Включить/выключить контрол выбора файла
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere on a family row flips the IsChecked of the item bound to that row.
            // This is the Preview event and e.Handled is not set, so the ListView's own selection
            // handling still runs afterwards.
            try
            {
                if (sender is ListViewItem listViewItem)
                {

                    if (listViewItem.DataContext is RevitFamilyListItemViewModel item)
                    {
                        var isChecked = item.IsChecked;
                        item.IsChecked = !isChecked;
                    }
                }
            }
            catch (Exception e1)
            {

                AppMain.LoggerShow(e1.ToString());
            }
        }

        /// <summary>
        /// Восстановить положение окна
        /// </summary>
        public void RestorePositionOnScreen()
        {
            try
            {
                // Chooses the monitor under the mouse cursor, so the window opens where the user
                // is working.
                var scr = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
                if (scr != null)
                {
                    // Fixed window size in device-independent units. The same values are used to
                    // centre the window and to set Width and Height.
                    double maxWidth = 1100;
                    double maxHigth = 600;

                    var c = scr.WorkingArea;
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    // WorkingArea is in physical pixels, so it is divided by the DPI scale to get
                    // WPF units. Example at 150% scale: a 2880×1560 working area at (0,0) becomes
                    // 1920×1040, giving Left = 0 + 960 − 550 = 410 and Top = 0 + 520 − 300 = 220.
                    double screenWidth = scr.WorkingArea.Size.Width / dpi.DpiScaleX;
                    double screenHegth = scr.WorkingArea.Size.Height / dpi.DpiScaleY;

                    this.Left = c.Left / dpi.DpiScaleX + screenWidth / 2 - maxWidth / 2;
                    this.Top = c.Top / dpi.DpiScaleY + screenHegth / 2 - maxHigth / 2;

                    this.Width = maxWidth;
                    this.Height = maxHigth;

                    // Left, Top, Width and Height describe the normal state, so the window is
                    // forced to Normal for them to take effect.
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception e)
            {
                AppMain.LoggerShow(e.ToString());
            }
        }

        /// <summary>
        /// очистка статического свойства при закрытии окна
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            // Clears the static reference so nothing keeps using a closed window. It also
            // unsubscribes this handler from Closed.
            Instance = null;
            this.Closed -= OnClosed;
        }

        #region Обработчики событий на изменение фильтров

        /// <summary>
        /// Реакция на изменение фильтра семейств в папке
        /// </summary>
        private void CBFamilyFileFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items without a string Tag are ignored. An empty tag clears SearchType1, and any
            // other tag becomes SearchType1. Both branches reset SearchType2 and rebuild the list.
            // If this runs before the constructor assigns DataContext, only the fields are stored,
            // and the constructor's own refresh later uses them.
            if (sender is ComboBox comboBox)
            {
                if (comboBox.SelectedItem is ComboBoxItem comboBoxItem)
                {
                    if (comboBoxItem.Tag is string tag)
                    {
                        if (tag.Equals(""))
                        {
                            this.SearchType1 = "";
                            this.SearchType2 = "";
                            this.FilterLVRevitFamilyListViewItemCollection();
                        }
                        else
                        {
                            this.SearchType1 = tag;
                            this.SearchType2 = "";
                            this.FilterLVRevitFamilyListViewItemCollection();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Реакция на изменение фильтра типов проволников
        /// </summary>
        private void CBConductorTypesFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the family filter, the conductor filter value is stored on the view model,
            // and InitConductorTypes reads it from there. Only the tags "flat" and "round" are
            // passed through. An empty tag and any unknown tag both map to "".
            try
            {
                if (sender is ComboBox comboBox)
                {
                    if (comboBox.SelectedItem is ComboBoxItem comboBoxItem)
                    {
                        if (comboBoxItem.Tag is string tag)
                        {
                            if (this.DataContext is View_ЗагрузкаСемействВПроект_DC dc)
                            {
                                if (tag.Equals(""))
                                {
                                    dc.SearchStringComboBoxConductorTypes = "";
                                    dc.InitConductorTypes();
                                }
                                else if (tag.Equals("flat"))
                                {
                                    dc.SearchStringComboBoxConductorTypes = "flat";
                                    dc.InitConductorTypes();
                                }
                                else if (tag.Equals("round"))
                                {
                                    dc.SearchStringComboBoxConductorTypes = "round";
                                    dc.InitConductorTypes();
                                }
                                else
                                {
                                    dc.SearchStringComboBoxConductorTypes = "";
                                    dc.InitConductorTypes();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                AppMain.LoggerShow(e1.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Clicking a conductor type row flips IsInProject on its bound item, just as family rows
        /// flip IsChecked.
        /// </summary>
        private void ListViewConductorTypesItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ListViewItem listViewItem)
                {

                    if (listViewItem.DataContext is ConductorTypeListItemViewModel item)
                    {
                        if(item != null)
                        {
                            bool isChecked = item.IsInProject;
                            item.IsInProject = !isChecked;
                        }
                    }
                }
            }
            catch (Exception e1)
            {

                AppMain.LoggerShow(e1.ToString());
            }
        }

        /// <summary>
        /// Clicking a row in the list of duct types already in the document flips that item's
        /// IsInProject. Errors are shown through AppMain.LoggerShow.
        /// </summary>
        private void ListViewDuctTypesInProjectItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ListViewItem listViewItem)
                {

                    if (listViewItem.DataContext is DuctTypeListItemViewModel item)
                    {
                        if (item != null)
                        {
                            bool isChecked = item.IsInProject;
                            item.IsInProject = !isChecked;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                AppMain.LoggerShow(e1.ToString());
            }
        }
    }
}
