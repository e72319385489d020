using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SolvoRio.Models
{
    /// <summary>
    /// Выбранный элемент: Опора
    /// Class: 0 - обычный столб одностержневой; 1 - угловая; 2 - Т1; 3 - Т2, 9 - выделенная опора; 10 - невыделенная опора
    /// Точка выбора опоры.
    /// Отметка опоры. Координата Z - это абсолютная отметка. Для БРУ.
    /// </summary>
    public class PickedElement
    {
        public int Id { get; set; }
        public Element Element { get; set; }
        /// <summary>
        /// Only the codes 0, 1, 2, 3, 9 and 10 listed above are described.
        /// </summary>
        public int Class { get; set; }
        public XYZ Point { get; set; }
        /// <summary>
        /// Kept apart from Point, whose Z is an absolute elevation.
        /// </summary>
        public double H { get; set; }
    }
}
