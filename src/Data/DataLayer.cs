/*
 * Wraps the two HTTP handlers of the events web service and turns their replies into typed values:
 * a DateTime for the last change of the events table, lists of MobileEventsDTO, bools and ints.
 * The two events calls go through ReturnJsonFromHttpWebRequest, which uses HttpClient and gunzips
 * the event list itself. IsOnline and every participation call go through ServerRequest, a
 * synchronous HttpWebRequest with a three-second timeout. Participation calls first encrypt the
 * user, password and description with AESCryptoHelper, using the key from CryptoSecretPassword,
 * and only then put them into the query string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;

namespace beldato.Data
{
    /// <summary>
    /// All members are static. The only shared input is the service address, which the
    /// expression-bodied ServiceUrl reads from the environment again on every access.
    /// </summary>
    public class DataLayer
    {
        //Adressen på vores webserver, kan sættes med SERVICE_URL
        static string ServiceUrl => Environment.GetEnvironmentVariable("SERVICE_URL") ?? "https://service.gigcalendar.example/";

        //Dette er metoden der sender et HTTP-webrequest
        //Hvis eventsTableAltered er 'true' - Og events tabellen er opdateret, så hentes JSON for events
        //Hvis eventsTableAltered er 'false' - Og events tabellen ikke er opdateret, så henter vi ikke JSON
        public static DateTime  EventsTableAltered()
        {
            // Sends EventsTableAltered together with the stored user guid. The reply body must be
            // JSON that Json.NET can read as a DateTime, or DeserializeObject throws.
            return JsonConvert.DeserializeObject<DateTime>(ReturnJsonFromHttpWebRequest(true, false));
        }

        //Dette er metoden der sender et HTTP-webrequest
        //Hvis getEvents er 'true' - Og events tabellen er opdateret, så hentes JSON for events
        //Hvis getEvents er 'false' - Og events tabellen ikke er opdateret, så henter vi ikke JSON
        public static List<MobileEventsDTO> GetEvents()
        {
            // Sets only getEvents, so the query carries GetEvents and compress, and the body is
            // gunzipped before it is parsed. A JSON null body gives a null list here, whereas
            // SkipTakeEventsUserHasParticipatedByYear swaps null for an empty list.
            return JsonConvert.DeserializeObject<List<MobileEventsDTO>>(ReturnJsonFromHttpWebRequest(false, true));
        }

        //Tjekker hvis vi har forbindelse til server
        public static bool IsOnline()
        {
            // Calls the handler with no query at all. The server counts as reachable only if the
            // reply text contains Hello World.
            string url = ServiceUrl + "MobileEventsHandler.ashx";
            string Json = "";

            // Any failure in ServerRequest, including the three-second timeout, leaves Json empty,
            // so the Contains check below yields false instead of throwing.
            try
            {
                Json = ServerRequest(url);
            }
            catch (Exception)
            {
                //Ignorer
            }

            if (!Json.Contains("Hello World"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the events handler URL from the two flags and returns the raw reply text. If both
        /// flags are true, eventsTableAltered wins; if both are false, only the validation guid is
        /// sent. For the event list the body is unpacked by Compression.GUnZipToString, and every
        /// other reply is read as plain text.
        /// </summary>
        private static string ReturnJsonFromHttpWebRequest(bool eventsTableAltered, bool getEvents)
        {
            string urlPrefix = "";
            //Hvis events tabellen er ændret eller skal hentes bygger vi urlPrefix op
            if (eventsTableAltered)
            {
                //Får brugerens guid, som vi gemmer i preferences
                UserGuidPreferences tmpPreferences = new UserGuidPreferences();
                // When no guid is stored yet, a new one is created and assigned to UserGuid, and
                // that same property is then read into the query.
                if (string.IsNullOrEmpty(tmpPreferences.UserGuid))
                {
                    //Vi laver en ny guid for brugeren og gemmer i preferences
                    tmpPreferences.UserGuid = Guid.NewGuid().ToString();
                }
                urlPrefix = "&EventsTableAltered=true&platform=android_native&userGuid=" + tmpPreferences.UserGuid;
            }
            else if (getEvents)
            {
                urlPrefix = "&GetEvents=true";
                // compress=true pairs with the GUnZipToString call in the getEvents branch further
                // down.
                urlPrefix = urlPrefix + "&compress=true";
            }

            //Her laver vi vores webrequest inkl. vores GUID som valideringskode og vores urlPrefix
            string url = ServiceUrl + "MobileEventsHandler.ashx?guid=YOUR_API_GUID" + urlPrefix;
            string Json = "";

            //HACK: need to force TLS1.3, trust the pitfall comment: https://msdn.microsoft.com/en-us/library/system.net.ssl(v=vs.110).aspx
#pragma warning disable CS0618 // Type or member is obsolete
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
#pragma warning restore CS0618 // Type or member is obsolete

            // The handler decodes gzip or deflate content encoding, goes through the system
            // default proxy and sends the default credentials of the process. SecurityProtocol,
            // set just above, is process-wide static state.
            var handler = new System.Net.Http.HttpClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            handler.Proxy = WebRequest.DefaultWebProxy;
            handler.UseDefaultCredentials = true;

            using (var client = new System.Net.Http.HttpClient(handler))
            {
                // Each .Result blocks the calling thread. ResponseHeadersRead returns as soon as
                // the headers arrive, so the body is streamed rather than buffered first.
                Stream responseStream = client.GetAsync(new Uri(url),
                      HttpCompletionOption.ResponseHeadersRead).Result.Content.ReadAsStreamAsync().Result;
                if (getEvents)
                {
                    // Returning from inside the using block still disposes the client and its
                    // handler after the body has been unpacked.
                    Json = Compression.GUnZipToString(responseStream);
                    return Json;
                }

                //Læs respons
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    Json = sr.ReadToEnd();
                }
            }

            //Sender vi noget tilbage?
            return Json;
        }

        //Mindre webrequest
        private static string ServerRequest(string url)
        {
            //HACK: need to force TLS1.3, trust the pitfall comment: https://msdn.microsoft.com/en-us/library/system.net.ssl(v=vs.110).aspx
#pragma warning disable CS0618 // Type or member is obsolete
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
#pragma warning restore CS0618 // Type or member is obsolete

            string Json = "";
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(url);
            // Timeout is in milliseconds, so the request gives up after three seconds with a
            // WebException. The callers decide whether to swallow it.
            request.Timeout = 3000;
            request.Method = "GET";
            request.Proxy = WebRequest.DefaultWebProxy;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            // GetResponse throws a WebException for error status codes as well as for network
            // failures, so only a successful reply is read here.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(responseStream))
            {
                Json = sr.ReadToEnd();
            }
            return Json;
        }

        //Til deltaget liste
        public static bool IsLoggedIn(string user, string password)
        {
            // Sets only isLoggedIn, so the helper sends login=true with the encrypted credentials.
            // Any reply other than exactly success counts as false, including the failed returned
            // after an exception.
            if (ReturnJsonFromHttpWebRequestParticipated(true, user, password, false, 0, "", false, 0, 0, 0, 0, false, false, false) != "success")
            {
                return false;
            }
            return true;
        }

        public static bool SaveParticipated(string user, string password, long eventId, string desc)
        {
            // The description is encrypted with the same key as the credentials. A request failure
            // comes back as failed and therefore yields false.
            if (ReturnJsonFromHttpWebRequestParticipated(false, user, password, true, eventId, desc, false, 0, 0, 0, 0, false, false, false) != "success")
            {
                return false;
            }
            return true;
        }

        public static bool HasParticipated(string user, string password, long eventId)
        {
            //Hvis username og password passer så
            var value = ReturnJsonFromHttpWebRequestParticipated(false, user, password, false, eventId, "", true, 0, 0, 0, 0, false, false, false);
            bool returnValue = false;
            // TryParse leaves false for any text other than true or false, so an unexpected reply
            // counts as not participated. Request exceptions are not caught for this mode and
            // reach the caller.
            bool.TryParse(value, out returnValue);

            return returnValue;
        }

        //HTTP webrequest METODE - side
        public static int GetTotalPagesPaging(string user, string password, int year, int pageSize)
        {
            // A positive pageSize selects the page-count query. With pageSize 0, no mode flag is
            // set, so the helper returns an empty string without a request, and TryParse turns
            // that into 0.
            var value = ReturnJsonFromHttpWebRequestParticipated(false, user, password, false, 0, "", false, pageSize, year, 0, 0, false, false, false);
            int returnValue = 0;
            int.TryParse(value, out returnValue);

            return returnValue;
        }

        public static List<MobileEventsDTO> SkipTakeEventsUserHasParticipatedByYear(string user, string password, int year, int skip, int take)
        {
            // doPaging sends year, skip and take. A JSON null reply deserializes to null and is
            // replaced below by an empty list, while request exceptions propagate.
            List<MobileEventsDTO> tmp = JsonConvert.DeserializeObject<List<MobileEventsDTO>>(ReturnJsonFromHttpWebRequestParticipated(false, user, password, false, 0, "", false, 0, year, skip, take, true, false, false));
            if (tmp != null)
            {
                return tmp;
            }
            else
            {
                return new List<MobileEventsDTO>();
            }
        }

        public static bool RemoveParticipated(string user, string password, long eventId)
        {
            // A failed request is caught in the helper and reported as failed, so this returns
            // false rather than throwing.
            if (ReturnJsonFromHttpWebRequestParticipated(false, user, password, false, eventId, "", false, 0, 0, 0, 0, false, true, false) != "success")
            {
                return false;
            }

            return true;
        }

        public static string GetHasParticipatedDescription(string user, string password, long eventId)
        {
            // Returns the raw reply text unchanged. Exceptions are not mapped to failed for this
            // mode, so they reach the caller.
            return ReturnJsonFromHttpWebRequestParticipated(false, user, password, false, eventId, "", false, 0, 0, 0, 0, false, false, true);
        }

        /// <summary>
        /// Builds one ParticipatedEventHandler query from the mode flags. The first matching branch
        /// wins in the order login, save, has participated, pageSize above zero, paging, remove,
        /// get description, and all other flags are ignored. With no mode set, it returns an empty
        /// string without any request.
        /// </summary>
        private static string ReturnJsonFromHttpWebRequestParticipated(bool isLoggedIn, string user, string password, bool saveParticipated, long eventId, string desc, bool hasParticipated, int pageSize, int year, int skip, int take, bool doPaging, bool removeParticipated, bool getHasParticipatedDesc)
        {
            //Her kalder vi vores webserver
            string url = ServiceUrl + "ParticipatedEventHandler.ashx?";

            // The same key encrypts every value placed in the query.
            string secretPassword = CryptoSecretPassword();

            if (isLoggedIn)
            {
                url = url + "login=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword);
            }
            else if (saveParticipated)
            {
                //Hent svar ved HTTP-webrequest som bestemmer om viller gemme/deltage i event
                url = url + "participated=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&id=" + eventId.ToString() + "&desc=" + AESCryptoHelper.Encrypt(desc, secretPassword);
            }
            else if (hasParticipated)
            {
                url = url + "hasparticipated=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&id=" + eventId.ToString();
            }
            else if (pageSize > 0)
            {
                // The page-count query sends pagesize and year but no skip or take.
                url = url + "pagesize=" + pageSize.ToString() + "&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&year=" + year.ToString();
            }
            else if (doPaging)
            {
                url = url + "paging=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&year=" + year.ToString() + "&skip=" + skip.ToString() + "&take=" + take.ToString();
            }
            else if (removeParticipated)
            {
                url = url + "remove=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&id=" + eventId.ToString();
            }
            else if (getHasParticipatedDesc)
            {
                url = url + "getparticipated=true&user=" + AESCryptoHelper.Encrypt(user, secretPassword) + "&pass=" + AESCryptoHelper.Encrypt(password, secretPassword) + "&id=" + eventId.ToString();
            }
            else
            {
                //Forkert?
                return "";
            }

            //Ved fejl svares "failed" kun til kald der sammenligner med "success", andre får fejlen
            try
            {
                return ServerRequest(url);
            }
            catch (Exception) when (isLoggedIn || saveParticipated || removeParticipated)
            {
                // For example, a timeout during RemoveParticipated ends here as failed, and the
                // caller reports false.
                return "failed";
            }
        }

        public static string CryptoSecretPassword()
        {
            return "YOUR_CRYPTO_SECRET";
        }
    }
}
