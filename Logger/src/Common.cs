/*
 * Opens debug windows, each on its own STA thread with its own dispatcher loop, and records them
 * in shared static properties so later calls can reach the newest one. DebugWindow_CreateNew sets
 * both properties, while DebugWindow_AddMessage and DebugWindow_Close move their work onto the
 * thread that owns the target window, because WPF windows may only be touched from that thread.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Logger.Views;

namespace Logger
{
    public static class Common
    {
        public static List<DebugWindow> DebugWindows { get; set; }
        /// <summary>
        /// Newest window made by DebugWindow_CreateNew, and null until the first call.
        /// </summary>
        public static DebugWindow DebugWindow { get; set; }

        private static void DebugWindow_Close(Window w)
        {
            if(w.Dispatcher.CheckAccess())
            {
                w.Close();
            }
            else
            {
                // Invoke blocks until the owning thread has closed the window.
                w.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(w.Close));
            }
        }

        public static void DebugWindow_CreateNew(string message)
        {
            var thread = new Thread(() =>{
                var view = new DebugWindow();
                var viewModel = new DebugWindowViewModel();
                view.DataContext = viewModel;
                // Shutting down this thread's dispatcher ends Dispatcher.Run below, so the thread
                // finishes once its window is closed.
                view.Closed += (s, a) => view.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    
                viewModel.DebugInfo = message;

                view.Show();
                DebugWindow = view;

                if (DebugWindows is null)
                    DebugWindows = new List<DebugWindow> { view };
                else
                    DebugWindows.Add(view);

                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread, so open windows do not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void DebugWindow_AddMessage(string message)
        {
            if (DebugWindow.Dispatcher.CheckAccess())
            {
                var viewModel = DebugWindow.DataContext as DebugWindowViewModel;
                string val = viewModel.DebugInfo + "\n" + message;
                viewModel.DebugInfo = val;
            }
            else
            {
                DebugWindow.Dispatcher.Invoke(() => {
                    var viewModel = DebugWindow.DataContext as DebugWindowViewModel;
                    string val = viewModel.DebugInfo + "\n" + message;
                    viewModel.DebugInfo = val;
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MethodName()
        {
            // Frame 0 is MethodName itself, which NoInlining keeps as a separate frame, and frame
            // 1 is its caller, so a call from Foo returns "Foo".
            return new StackTrace().GetFrame(1).GetMethod().Name;
        }
    }
}
