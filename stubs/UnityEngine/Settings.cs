// Stand-in settings of the engine's host: where saves live, where the game's Resources data files are,
// the application version, the host map WWW uses, and the log the game writes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Setting: the folder of Application.persistentDataPath (env GAME_DATA_PATH, else ./gamedata).</summary>
        public static string DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "gamedata");

        /// <summary>Setting: the game's Resources folder, copied beside the assemblies.</summary>
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Setting: Application.version.</summary>
        public static string Version = "1.0.0";

        /// <summary>Setting: host name (or "*" for every host) to the base address WWW sends it to.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The game's log, newest last; echoed to the console when EchoLog is on.</summary>
        public static readonly List<string> Log = new List<string>();
        public static bool EchoLog = true;

        internal static Uri MapHost(Uri uri)
        {
            string target;
            if (!HostMap.TryGetValue(uri.Host, out target) && !HostMap.TryGetValue("*", out target)) return uri;
            var targetUri = new Uri(target);
            return new UriBuilder(uri) { Scheme = targetUri.Scheme, Host = targetUri.Host, Port = targetUri.Port }.Uri;
        }
    }
}
