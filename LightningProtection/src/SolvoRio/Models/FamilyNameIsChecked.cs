/*
 * Pairs a family name string with a checked flag, each kept in its own private backing field and
 * exposed through a plain property.
 */
using System.Windows;

namespace SolvoRio.Models
{
    /// <summary>
    /// Выбор типоразмера опоры
    /// </summary>
    public class FamilyNameIsChecked
    {
        string fName;
        bool ic;
        public string FamilyName {
            get { return fName; }
            set { fName = value; }
        }
        public bool IsChecked
        {
            get { return ic; }
            set { ic = value; }
        }
    }
}
