using Autodesk.Revit.DB.Mechanical;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LightningProtection
{
    /// <summary>
    /// The rows of the lists of the family-loading window: each shows its item's name and a check box that
    /// the user's click toggles.
    /// </summary>
    public abstract class ListItemViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A conductor type of the catalogue; IsInProject is the user's tick for loading it.
    /// </summary>
    public class ConductorTypeListItemViewModel : ListItemViewModel
    {
        public ConductorType ConductorType { get; set; }
        public string Name => ConductorType?.Name;

        bool isInProject;
        public bool IsInProject
        {
            get { return isInProject; }
            set { isInProject = value; OnPropertyChanged(); }
        }
    }

    /// <summary>
    /// A duct type of the project; IsInProject is the user's tick for removing it.
    /// </summary>
    public class DuctTypeListItemViewModel : ListItemViewModel
    {
        public DuctType DuctType { get; set; }
        public string Name => DuctType?.Name;

        bool isInProject;
        public bool IsInProject
        {
            get { return isInProject; }
            set { isInProject = value; OnPropertyChanged(); }
        }
    }

    /// <summary>
    /// A family of the catalogue; IsChecked is the user's tick for loading it, and the check box is hidden
    /// once the family is in the project.
    /// </summary>
    public class RevitFamilyListItemViewModel : ListItemViewModel
    {
        public RevitFamily RevitFamily { get; set; }
        public string Name => RevitFamily?.Name;

        bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(); }
        }

        Visibility isCheckedVisibility;
        public Visibility IsCheckedVisibility
        {
            get { return isCheckedVisibility; }
            set { isCheckedVisibility = value; OnPropertyChanged(); }
        }
    }
}
