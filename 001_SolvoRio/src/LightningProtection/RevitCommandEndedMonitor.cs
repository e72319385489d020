using Autodesk.Revit.UI;

namespace LightningProtection
{
    /// <summary>
    /// The sender OnCommandEnded reads the session from. The grounding contour command builds on
    /// Idling instead, so nothing makes one or raises that handler.
    /// </summary>
    public class RevitCommandEndedMonitor
    {
        public readonly UIApplication _revitUiApplication;
    }
}
