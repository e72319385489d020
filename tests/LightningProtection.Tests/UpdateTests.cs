/*
 * Runs AppMain.Check against the local UpdateServer, or against a port where nothing listens, and
 * checks the event it posts and the update state it leaves in AppMain. Check is async void and
 * returns at once. The Completion context lets the test await it: each continuation runs on the
 * thread pool with the context set again, and Done completes when the method reports that it has
 * ended. After the check, the update command shows its text through the MessageBox shim.
 */
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace LightningProtection.Tests
{
    public class UpdateTests
    {
        /// <summary>Check is async void, as Revit's event calls it: run under this context, the test learns when it is done.</summary>
        private sealed class Completion : SynchronizationContext
        {
            public TaskCompletionSource Done { get; } = new TaskCompletionSource();
            /// <summary>
            /// Setting the context again on the worker thread makes Check's later awaits post their
            /// continuations back here.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) =>
                ThreadPool.QueueUserWorkItem(_ => { SetSynchronizationContext(this); d(state); });
            /// <summary>
            /// An async void method calls OperationCompleted on the context that was current when
            /// it started. That is why the context is set only around the call at 403.
            /// </summary>
            public override void OperationCompleted() => Done.TrySetResult();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener stops at once, so the port
            // is left for the server, or for nothing at all in the no-server test.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static async Task<UIApplication> Check(int port)
        {
            UIApplication uiapp = Host.Open(new Document("Project1"));
            (AppMain.IsUpdate, AppMain.NewVersion, AppMain.DownloadPathNewVersionFile) = (false, "", "");
            AppMain.UpdateServerAddress = $"http://127.0.0.1:{port}/api";
            var completion = new Completion();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(completion);
            try { AppMain.Check(uiapp, "зоны защиты"); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            // WaitAsync throws a TimeoutException if Check has not ended within 60 seconds.
            await completion.Done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            return uiapp;
        }

        /// <summary>
        /// The installed plugin shows version 1.0 and runs in Revit 2025. "1.2" for 2025 counts as
        /// newer, "1.0.0" does not, and a 2024 entry does not match the running Revit.
        /// </summary>
        [Theory]
        [InlineData("1.2", "2025", true)]
        [InlineData("1.0.0", "2025", false)]
        [InlineData("1.2", "2024", false)]
        public async Task Check_takes_a_newer_version_for_the_running_Revit_and_the_command_tells_it(string version, string revit, bool newer)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string data = Path.Combine(folder, "update.json"), log = Path.Combine(folder, "events.log");
            // With $$, single braces stay JSON and {{…}} interpolate. For example, "1.2" and
            // "2025" give CurrentVersion 1.2 with the file LP_2025.zip.
            File.WriteAllText(data, $$"""{"CurrentVersion":"{{version}}","Versions":[{"Version":"{{revit}}","FileName":"LP_{{revit}}.zip"}],"UrlPath":"http://files/"}""");
            int port = FreePort();
            UIApplication uiapp;
            // The server is disposed as soon as Check ends, and the checks below read only its log
            // file and AppMain's state.
            using (new UpdateServer.Server($"http://127.0.0.1:{port}/", data, log))
                uiapp = await Check(port);

            // The server logs the posted body, which holds the user name, the Revit version, and
            // the document title followed by the text given to Check in parentheses.
            Assert.Contains($$"""{"username":"{{Environment.UserName}}","revitVersion":"2025","info":"Project1 (зоны защиты)"}""", File.ReadAllText(log));
            Assert.Equal((newer, newer ? "1.2" : "", newer ? "http://files/LP_2025.zip" : ""),
                (AppMain.IsUpdate, AppMain.NewVersion, AppMain.DownloadPathNewVersionFile));

            Assert.Equal(Result.Succeeded, Host.Execute(new ExCom_20_Обновить(), uiapp));
            // The shim is loaded by name at run time, so its LastText is read by reflection.
            string shown = (string)Type.GetType("System.Windows.MessageBox, PresentationFramework", true)!.GetProperty("LastText")!.GetValue(null);
            Assert.Equal("Версия плагина: 1.0" + (newer ? "\nДоступна новая версия: 1.2\nСкачать: http://files/LP_2025.zip" : ""), shown);
        }

        [Fact]
        public async Task With_no_server_Check_tries_twice_and_leaves_the_update_unset()
        {
            int port = FreePort();
            await Check(port);

            // Exactly two lines of the add-in's log are expected to name this port, one for each
            // attempt.
            Assert.Equal(2, File.ReadAllLines(FileLogger.LogFilePath).Count(l => l.Contains($"127.0.0.1:{port}")));
            Assert.False(AppMain.IsUpdate);
        }
    }
}
