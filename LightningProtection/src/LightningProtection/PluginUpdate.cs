using System.Collections.Generic;

namespace LightningProtection
{
    /// <summary>What AppMain.Check posts to the update server: who runs the add-in, in which Revit, and where.</summary>
    public class EventMessage
    {
        public EventMessage(string username, string revitVersion, string info)
        {
            this.username = username;
            this.revitVersion = revitVersion;
            this.info = info;
        }

        public string username { get; set; }
        public string revitVersion { get; set; }
        public string info { get; set; }
    }

    /// <summary>The server's reply; when ok, message holds a PluginUpdate as JSON.</summary>
    public class ResponseMessage
    {
        public bool ok { get; set; }
        public string? message { get; set; }
    }

    /// <summary>The newest version of the add-in and the files of it for each Revit version.</summary>
    public class PluginUpdate
    {
        public string CurrentVersion { get; set; } = "";
        public List<PluginVersion?> Versions { get; set; } = new List<PluginVersion?>();
        public string UrlPath { get; set; } = "";
    }

    public class PluginVersion
    {
        public string Version { get; set; } = "";
        public string FileName { get; set; } = "";
    }
}
