/*
 * Lets the user drag a rectangle over elements, then writes one line to the add-in's log for each
 * distinct combination of category, family name, element name and type comment, in sorted order.
 * It opens no transaction and leaves the model unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using GeometryObject = Autodesk.Revit.DB.GeometryObject;
using Newtonsoft.Json;
using System.IO;

namespace LightningProtection {
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_4_Test : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Takes every element inside the drawn box; nothing is filtered by category here.
            IList<Element> colSelection = uiDoc.Selection.PickElementsByRectangle();

            HashSet<string> hsName = new HashSet<string>();

            foreach(Element element in colSelection) {
                string elementName = "";
                string elementCategory = "";

                string elementFamilyName = "";
                string elementFamilyTypeName = "";

                string elementTypeComment = "";

                if(element == null) {
                    continue;
                }

                elementName = element.Name;
                elementCategory = element.Category.Name;

                // For a family instance, the family name and the type comment come from its type;
                // a type without "Комментарии к типоразмеру" gives an empty comment.
                if(element is FamilyInstance familyInstance) {
                    elementFamilyName = familyInstance.Symbol.FamilyName;
                    elementFamilyTypeName = familyInstance.Symbol.Name;
                    elementTypeComment = familyInstance.Symbol.LookupParameter("Комментарии к типоразмеру")?.AsString() ?? "";
                } else {
                    // Any other element gets a family name only when its type is a DuctType, and
                    // its comment always stays empty.
                    DuctType ductType = doc.GetElement(element.GetTypeId()) as DuctType;
                    if(ductType != null) {
                        elementFamilyName = ductType.FamilyName;
                    }
                }

                // The fields are joined with semicolons: category "C", family "F", name "N" and no
                // comment give "C;F;N;", and a second element with the same four values adds
                // nothing to the set.
                hsName.Add($"{elementCategory};{elementFamilyName};{elementName};{elementTypeComment}");
            }

            foreach(string name in hsName.OrderBy(s => s).ToList()) {
                AppMain.LoggerShow(name ?? "");
            }

            return Result.Succeeded;
        }
    }
}
