using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace LightningProtection
{
    /// <summary>
    /// Raises CommandEnded once the command posted through PostCommand has ended: Revit idles
    /// only when no command runs, so the first Idling after the post marks its end.
    /// </summary>
    public class RevitCommandEndedMonitor
    {
        public readonly UIApplication _revitUiApplication;

        public event EventHandler CommandEnded;

        public RevitCommandEndedMonitor(UIApplication revitUiApplication)
        {
            _revitUiApplication = revitUiApplication;
            _revitUiApplication.Idling += OnIdling;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            _revitUiApplication.Idling -= OnIdling;
            CommandEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
