// Small working replacement for the event service that src/Data/DataLayer.cs calls:
// MobileEventsHandler.ashx and ParticipatedEventHandler.ashx on 127.0.0.1, serving events.json and
// users.json from a data folder. Participations are kept in memory while it runs.
// Usage: EventService PORT DATAFOLDER
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using Newtonsoft.Json;

namespace EventService
{
    public class EventService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        // user -> event id -> description
        readonly Dictionary<string, Dictionary<long, string>> participated = new Dictionary<string, Dictionary<long, string>>();

        public EventService(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new EventService(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Event service on http://127.0.0.1:" + args[0] + "/ with data in " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => listener.Close();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                var query = context.Request.QueryString;
                string path = context.Request.Url.AbsolutePath;
                byte[] body = path.EndsWith("/MobileEventsHandler.ashx") ? Events(query)
                    : path.EndsWith("/ParticipatedEventHandler.ashx") ? Encoding.UTF8.GetBytes(Participated(query))
                    : null;
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.OutputStream.Write(body ?? new byte[0]);
                context.Response.Close();
            }
        }

        string EventsFile => Path.Combine(folder, "events.json");

        byte[] Events(NameValueCollection query)
        {
            if (query.Count == 0)
            {
                return Encoding.UTF8.GetBytes("Hello World");
            }
            if (query["guid"] != "YOUR_API_GUID")
            {
                return new byte[0];
            }
            if (query["EventsTableAltered"] == "true")
            {
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(File.GetLastWriteTimeUtc(EventsFile)));
            }
            if (query["GetEvents"] == "true")
            {
                if (query["compress"] != "true")
                {
                    return File.ReadAllBytes(EventsFile);
                }
                var zipped = new MemoryStream();
                Compression.GZip(zipped, File.ReadAllText(EventsFile));
                return zipped.ToArray();
            }
            return new byte[0];
        }

        string Participated(NameValueCollection query)
        {
            string secret = DataLayer.CryptoSecretPassword();
            string user = AESCryptoHelper.Decrypt(query["user"] ?? "", secret);
            string password = AESCryptoHelper.Decrypt(query["pass"] ?? "", secret);
            var users = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "users.json")));
            if (user == null || !users.TryGetValue(user, out var known) || known != password)
            {
                return query["paging"] == "true" ? "[]" : "failed";
            }
            lock (participated)
            {
                if (!participated.TryGetValue(user, out var events))
                {
                    participated[user] = events = new Dictionary<long, string>();
                }
                long.TryParse(query["id"], out long id);
                if (query["login"] == "true")
                {
                    return "success";
                }
                if (query["participated"] == "true")
                {
                    events[id] = AESCryptoHelper.Decrypt(query["desc"], secret);
                    return "success";
                }
                if (query["hasparticipated"] == "true")
                {
                    return events.ContainsKey(id) ? "true" : "false";
                }
                if (query["getparticipated"] == "true")
                {
                    return events.TryGetValue(id, out var desc) ? desc : "";
                }
                if (query["remove"] == "true")
                {
                    events.Remove(id);
                    return "success";
                }
                int.TryParse(query["year"], out int year);
                var inYear = JsonConvert.DeserializeObject<List<MobileEventsDTO>>(File.ReadAllText(EventsFile))
                    .Where(e => events.ContainsKey(e.Id) && e.DateTime.Year == year).OrderBy(e => e.DateTime).ToList();
                if (int.TryParse(query["pagesize"], out int size) && size > 0)
                {
                    return ((inYear.Count + size - 1) / size).ToString();
                }
                if (query["paging"] == "true")
                {
                    // skip is the page index.
                    int.TryParse(query["skip"], out int page);
                    int.TryParse(query["take"], out int take);
                    return JsonConvert.SerializeObject(inYear.Skip(page * take).Take(take));
                }
                return "failed";
            }
        }
    }
}
