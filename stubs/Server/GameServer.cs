// Stand-in of the game's server: the two sync scripts the game posts to, served on 127.0.0.1 with
// data of its own. A post whose RSchksum header is not md5(fields + secret) is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// Answers form posts on a loopback HttpListener: given port 0, the constructor takes a free
    /// port by briefly binding a TcpListener, then Serve loops on a background task, counting and
    /// answering each request until Dispose stops the listener. Answer decodes the form, signs the
    /// decoded fields in posted order joined by &amp; with the secret appended, and refuses with
    /// 403 unless RSchksum equals that lowercase hex MD5; the path suffix then picks a sync or 404.
    /// Each sync compares change times to last_sync as ordinal strings: localization sends
    /// requested-language and English rows newer than it, app config sends every row once any is
    /// newer, and both answer status 0 otherwise.
    /// </summary>
    public class GameServer : IDisposable
    {
        public class Row
        {
            public string key, language, val, changed;
        }

        /// <summary>Localization rows: key, language, text, change time.</summary>
        public List<Row> localization = new List<Row>
        {
            new Row { key = "TAP TO START", language = "de", val = "ZUM STARTEN TIPPEN", changed = "2020-03-01 10:00:00" },
            new Row { key = "TAP TO START", language = "sv", val = "TRYCK FÖR ATT STARTA", changed = "2020-03-01 10:00:00" },
            new Row { key = "TAP TO RESTART", language = "de", val = "ZUM NEUSTART TIPPEN", changed = "2020-03-01 10:00:00" },
            new Row { key = "GoalPlace2", language = "en", val = "2ND PLACE", changed = "2020-03-01 10:00:00" },
            new Row { key = "GoalPlace3", language = "en", val = "3RD PLACE", changed = "2020-03-01 10:00:00" },
            new Row { key = "GoalPlace4", language = "en", val = "4TH PLACE", changed = "2020-03-01 10:00:00" },
            new Row { key = "GoalPlace5", language = "en", val = "5TH PLACE", changed = "2020-03-01 10:00:00" },
            new Row { key = "GoalPlace2", language = "de", val = "2. PLATZ", changed = "2020-03-02 09:30:00" },
            new Row { key = "p1", language = "en", val = "1st", changed = "2020-03-01 10:00:00" },
            new Row { key = "p2", language = "en", val = "2nd", changed = "2020-03-01 10:00:00" },
            new Row { key = "p3", language = "en", val = "3rd", changed = "2020-03-01 10:00:00" },
            new Row { key = "p4", language = "en", val = "4th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p5", language = "en", val = "5th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p6", language = "en", val = "6th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p7", language = "en", val = "7th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p8", language = "en", val = "8th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p9", language = "en", val = "9th", changed = "2020-03-01 10:00:00" },
            new Row { key = "p10", language = "en", val = "10th", changed = "2020-03-01 10:00:00" },
            new Row { key = "Fever", language = "fr", val = "FIÈVRE !", changed = "2020-03-02 09:30:00" },
        };

        /// <summary>app_config rows: prop, value, change time (key, val, changed).</summary>
        public List<Row> appConfig = new List<Row>
        {
            new Row { key = "interstitial_interval", val = "30", changed = "2020-03-01 10:00:00" },
            new Row { key = "review_after_sessions", val = "4", changed = "2020-03-01 10:00:00" },
            new Row { key = "support_mail", val = "support@example.com", changed = "2020-03-02 09:30:00" },
        };

        public int requests;
        public readonly int port;
        readonly string secret;
        readonly HttpListener listener = new HttpListener();

        public string Url { get { return "http://127.0.0.1:" + port + "/"; } }

        /// <summary>Serves on the given port, or a free one when it is 0.</summary>
        public GameServer(string secret, int port = 0)
        {
            this.secret = secret;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.port = port;
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                requests++;
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            List<KeyValuePair<string, string>> fields = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""))
                .ToList();
            string signed = string.Join("&", fields.Select(f => f.Key + "=" + f.Value)) + secret;
            string checksum = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))).ToLowerInvariant();
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> f in fields) form[f.Key] = f.Value;

            object answer = null;
            int status = 200;
            if (context.Request.Headers["RSchksum"] != checksum)
            {
                status = 403;
                answer = new { error = 1, message = "bad checksum" };
            }
            else if (context.Request.Url.AbsolutePath.EndsWith("/sync_localization.php"))
            {
                answer = SyncLocalization(Field(form, "language"), Field(form, "last_sync"));
            }
            else if (context.Request.Url.AbsolutePath.EndsWith("/sync_app_config.php"))
            {
                answer = SyncAppConfig(Field(form, "last_sync"));
            }
            else
            {
                status = 404;
                answer = new { error = 1, message = "not found" };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Field(Dictionary<string, string> form, string name)
        {
            string v;
            return form.TryGetValue(name, out v) ? v : "";
        }

        object SyncLocalization(string language, string lastSync)
        {
            List<Row> rows = localization
                .Where(r => (r.language == language || r.language == "en") && string.CompareOrdinal(r.changed, lastSync) > 0)
                .ToList();
            if (rows.Count == 0) return new { error = 0, status = 0 };
            return new
            {
                error = 0,
                status = 1,
                last_sync = rows.Max(r => r.changed),
                items = rows.Select(r => new { key = r.key, language = r.language, val = r.val })
            };
        }

        object SyncAppConfig(string lastSync)
        {
            if (!appConfig.Any(r => string.CompareOrdinal(r.changed, lastSync) > 0)) return new { status = 0 };
            return new
            {
                status = 1,
                last_sync = appConfig.Max(r => r.changed),
                app_config = appConfig.Select(r => new[] { r.key, r.val })
            };
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
