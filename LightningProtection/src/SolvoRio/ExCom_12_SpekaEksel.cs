/*
 * Opens the single View_Сохранить_в_Эксель window, or brings back the one already open, without
 * changing the document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LightningProtection
{
    [Transaction( TransactionMode. Manual )]
    [Regeneration( RegenerationOption. Manual )]

    public class ExCom_12_СпекаЭксель : IExternalCommand
    {
        public Result Execute( ExternalCommandData commandData, ref string message, ElementSet eSet )
        {
            if( AppMain.Expired() ) return Result.Succeeded;

            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;

            // A non-null static Instance means a window already exists, so it is restored on
            // screen instead of a second window being created.
            if( Views.View_Сохранить_в_Эксель.Instance != null)
            {
                Views.View_Сохранить_в_Эксель. Instance. RestorePositionOnScreen()
                    ;
            }
            else
            {
                Views.View_Сохранить_в_Эксель view = new Views.View_Сохранить_в_Эксель();
                view.Show();
            }

            return Result.Succeeded;
        }
    }
}
