// Stand-in host setting (not part of Unity): maps the hosts the game names to the stub servers on this machine (env STUB_HOSTS).
using System;

namespace StandIn
{
    public static class StubHosts
    {
        // Listed host -> "http://127.0.0.1:port" + path and query; anything else is returned unchanged.
        public static string Map(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                return url;
            }
            string target = Lookup(uri.Host);
            return target == null ? url : "http://" + target + uri.PathAndQuery;
        }

        public static (string host, int port) Map(string host, int port)
        {
            string target = Lookup(host);
            if (target == null)
            {
                return (host, port);
            }
            int colon = target.LastIndexOf(':');
            return (target.Substring(0, colon), int.Parse(target.Substring(colon + 1)));
        }

        // Reads STUB_HOSTS at each call ("host=127.0.0.1:port;host2=127.0.0.1:port2"), so a setting made in-process counts.
        private static string Lookup(string host)
        {
            string setting = Environment.GetEnvironmentVariable("STUB_HOSTS") ?? "";
            foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry.Substring(0, eq).Trim(), host, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Substring(eq + 1).Trim();
                }
            }
            return null;
        }
    }
}
