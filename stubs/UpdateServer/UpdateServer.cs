// Replacement of the add-in's update server, which can't be had: a small HTTP server on this machine. It answers the
// POST of AppMain.Check with the update record kept in its data file and logs each event it receives.
using System.Net;
using System.Text;
using System.Text.Json;

namespace UpdateServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;
        private readonly string logFile;

        /// <param name="prefix">Where it listens, e.g. http://127.0.0.1:5080/</param>
        /// <param name="dataFile">The update record: a PluginUpdate as JSON, read anew for each request.</param>
        /// <param name="logFile">Each event received is appended to it, one line each.</param>
        public Server(string prefix, string dataFile, string logFile)
        {
            this.dataFile = dataFile;
            this.logFile = logFile;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { return; }
                try { Answer(context); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        /// <summary>Logs the event posted and answers {ok, message} with the record as the message.</summary>
        private void Answer(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 405;
                context.Response.Close();
                return;
            }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {context.Request.RemoteEndPoint} {body}";
            File.AppendAllText(logFile, line + Environment.NewLine);
            Console.WriteLine(line);

            byte[] reply = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { ok = true, message = File.ReadAllText(dataFile) }));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }

    public static class Program
    {
        /// <summary>Arguments: [prefix] [data file]; by default http://127.0.0.1:5080/ and update.json beside it. Logs to events.log beside the data file.</summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "update.json"));
            string logFile = Path.Combine(Path.GetDirectoryName(dataFile)!, "events.log");
            using var server = new Server(prefix, dataFile, logFile);
            Console.WriteLine($"Update server on {prefix}, record {dataFile}, events to {logFile}. Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
