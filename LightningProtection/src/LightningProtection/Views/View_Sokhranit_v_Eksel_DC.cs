using Autodesk.Revit.DB;
using RevitAsync;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace LightningProtection.Views
{
    /// <summary>
    /// Data context of the window that saves a schedule of the document into an Excel file: the
    /// combo box lists the schedules, and Action saves the chosen one beside the project file.
    /// </summary>
    public class View_Сохранить_в_Эксель_DC : INotifyPropertyChanged
    {
        public View_Сохранить_в_Эксель_DC()
        {
            SetItemsToComboBox();
        }

        private ObservableCollection<string> comboBoxSchedules;
        public ObservableCollection<string> ComboBoxSchedules
        {
            get { return comboBoxSchedules; }
            set
            {
                comboBoxSchedules = value;
                OnPropertyChanged("ComboBoxSchedules");
            }
        }

        private string comboBoxSelectedSchedule;
        public string ComboBoxSelectedSchedule
        {
            get { return comboBoxSelectedSchedule; }
            set
            {
                comboBoxSelectedSchedule = value;
                OnPropertyChanged("ComboBoxSelectedSchedule");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Lists the document's schedules by name; the chosen one stays chosen while it is still there.
        /// </summary>
        public async void SetItemsToComboBox()
        {
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    ComboBoxSchedules = new ObservableCollection<string>(new FilteredElementCollector(uiapp.ActiveUIDocument.Document)
                        .OfClass(typeof(ViewSchedule)).Select(e => e.Name).OrderBy(n => n));
                    if (!ComboBoxSchedules.Contains(ComboBoxSelectedSchedule))
                        ComboBoxSelectedSchedule = ComboBoxSchedules.FirstOrDefault();
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }

        /// <summary>
        /// Saves the chosen schedule as "&lt;its name&gt;.xlsx" in the project's folder (in Documents
        /// while the project is not saved yet). SaveExcel drops the first column and hides the second
        /// row, which holds the columns' type descriptors: here each row starts with its number, and
        /// the descriptors are empty, so every cell is written as the schedule shows it.
        /// </summary>
        public async void Action()
        {
            await RevitTask.RunAsync(async (uiapp) =>
            {
                try
                {
                    Document doc = uiapp.ActiveUIDocument.Document;
                    ViewSchedule schedule = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                        .FirstOrDefault(s => s.Name == ComboBoxSelectedSchedule);
                    if (schedule == null) return;

                    TableSectionData body = schedule.GetTableData().GetSectionData(SectionType.Body);
                    List<List<string>> data = new List<List<string>>();
                    List<double> widths = new List<double> { 0 };
                    for (int row = 0; row < body.NumberOfRows; row++)
                    {
                        List<string> dataRow = new List<string> { row.ToString() };
                        for (int column = 0; column < body.NumberOfColumns; column++)
                            dataRow.Add(schedule.GetCellText(SectionType.Body, row, column));
                        data.Add(dataRow);
                        if (row == 0) data.Add(dataRow.Select(c => "").ToList());
                    }
                    for (int column = 0; column < body.NumberOfColumns; column++)
                        widths.Add(body.GetColumnWidth(column));

                    string folder = Path.GetDirectoryName(doc.PathName);
                    if (string.IsNullOrEmpty(folder))
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    ExportToXLS.SaveExcel(folder, schedule.Name, data[0], data, widths);
                    MessageBox.Show("Спецификация сохранена: " + Path.Combine(folder, schedule.Name + ".xlsx"));
                }
                catch (Exception ex) { AppMain.LoggerShow(ex.ToString()); }
            });
        }
    }
}
