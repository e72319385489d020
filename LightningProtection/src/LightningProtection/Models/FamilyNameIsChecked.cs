/*
 * Pairs a family name with a checked flag, each kept in a private field behind a plain get/set
 * property.
 */
namespace LightningProtection.Models
{
    public class FamilyNameIsChecked
    {
        string fName;
        bool ic;
        public string FamilyName
        {
            get
            {
                return fName;
            }
            set
            {
                fName = value;
            }
        }
        public bool IsChecked
        {
            get
            {
                return ic;
            }
            set
            {
                ic = value;
            }
        }
    }
}
