/*
 * Holds debug text and notifies bindings on each set, even for an unchanged value.
 */
namespace Logger.Views
{
    public class DebugWindowViewModel : ObservableObject
    {
        private string debugInfo;
        public string DebugInfo
        {
            get => debugInfo;
            set
            {
                debugInfo = value;
                OnPropertyChanged(nameof(DebugInfo));
            }
        }
    }
}
