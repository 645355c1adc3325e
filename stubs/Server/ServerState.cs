// Stands in for the pharmacy's back office behind the web API: the in-memory state the endpoints
// work on, seeded from one data file (seed.json): company brand and features, stores, patients with
// their prescriptions and PINs, logins; plus what the app sends (contacts, refill batches, transfers,
// push tokens, sessions, mails and texts the server "sends"). The areas live in the *Api.cs files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    public sealed class Login
    {
        public string Username, Password, Email, Phone;
        public Guid idUserToken;
        public bool TemporaryPassword, SmsEnabled, SmsConfirmed;
        public List<Guid> Patients = new List<Guid>();
        /// <summary>Patients authorised (PIN validated, or proven when added); the others are
        /// listed but locked.</summary>
        public List<Guid> Activated = new List<Guid>();
    }

    public sealed class Session
    {
        public Guid Id, idUserToken;
        public DateTime Expires;
    }

    public sealed class Batch
    {
        public int iBatchID;
        public Guid ContactId, idPatientToken;
        public int iSourceStoreID, iTargetStoreID;
        public bool bIsInternalTransfer, Submitted, MedSyncLead;
        public string dtRefillDate;
        public JArray RxSet = new JArray();
        public JArray PushTokens = new JArray();
        public JObject Result;
    }

    /// <summary>A mail or text message the server sent (PINs, recovered user names, passwords).</summary>
    public sealed class Message
    {
        public DateTime Time;
        public string To, Subject, Body;
    }

    public sealed partial class ServerState
    {
        public const int SessionExpired = -122;

        // Seeded
        public JObject Company;
        public string Features;
        public List<JObject> Documents = new List<JObject>();
        public List<JObject> Pages = new List<JObject>();
        public Dictionary<string, string> Images = new Dictionary<string, string>();
        public Dictionary<string, double[]> Zips = new Dictionary<string, double[]>();
        public List<JObject> Stores = new List<JObject>();
        public List<JObject> Patients = new List<JObject>();
        public List<Login> Logins = new List<Login>();
        public List<JObject> Drugs = new List<JObject>();
        public double SessionMinutes = 30, StoreRadiusMiles = 60;

        // Sent by the app or made by the server
        public List<RequestRecord> Requests = new List<RequestRecord>();
        public Dictionary<Guid, Session> Sessions = new Dictionary<Guid, Session>();
        public Dictionary<Guid, JObject> Contacts = new Dictionary<Guid, JObject>();
        public List<Batch> Refills = new List<Batch>();
        public List<JObject> Transfers = new List<JObject>();
        public List<JObject> CancelRequests = new List<JObject>();
        public List<JObject> SmsLinks = new List<JObject>();
        public List<Message> Outbox = new List<Message>();

        readonly Dictionary<string, Func<Call, object>> routes = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase);
        readonly Random random = new Random();

        public static ServerState Load(string seedFile)
        {
            var seed = (JObject)Data.Parse(File.ReadAllText(seedFile));
            var s = new ServerState();
            s.Company = (JObject)seed["company"];
            s.Features = Data.S(seed, "features") ?? "0";
            s.SessionMinutes = Data.ToDouble(seed["sessionMinutes"]) ?? s.SessionMinutes;
            s.StoreRadiusMiles = Data.ToDouble(seed["storeRadiusMiles"]) ?? s.StoreRadiusMiles;
            s.Documents = List(seed["documents"]);
            s.Pages = List(seed["pages"]);
            s.Images = seed["images"]?.ToObject<Dictionary<string, string>>() ?? s.Images;
            s.Stores = List(seed["stores"]);
            s.Patients = List(seed["patients"]);
            s.Drugs = List(seed["drugs"]);
            foreach (var z in (JObject)seed["zips"] ?? new JObject())
            {
                s.Zips[z.Key] = z.Value.ToObject<double[]>();
            }
            s.Logins = seed["logins"]?.ToObject<List<Login>>() ?? new List<Login>();
            s.RegisterCompany();
            s.RegisterStore();
            s.RegisterAccount();
            s.RegisterRefill();
            return s;
        }

        static List<JObject> List(JToken t) => t == null ? new List<JObject>() : t.Children<JObject>().ToList();

        void Route(string path, Func<Call, object> handler) => routes[path] = handler;

        public object Dispatch(Call call)
        {
            if (!routes.TryGetValue(call.Controller + "/" + call.Method, out var handler))
            {
                throw new KeyNotFoundException();
            }
            return handler(call);
        }

        /// <summary>The JSON of one part of the state, for GET /_state/{name}.</summary>
        public string Show(string name)
        {
            lock (this)
            {
                object part;
                switch (name.ToLowerInvariant())
                {
                    case "requests": part = Requests; break;
                    case "contacts": part = Contacts; break;
                    case "refills": part = Refills; break;
                    case "transfers": part = Transfers; break;
                    case "sessions": part = Sessions.Values; break;
                    case "logins": part = Logins; break;
                    case "patients": part = Patients; break;
                    case "stores": part = Stores; break;
                    case "cancelrequests": part = CancelRequests; break;
                    case "smslinks": part = SmsLinks; break;
                    case "outbox": part = Outbox; break;
                    case "company": part = Company; break;
                    default: part = new { error = "unknown part", parts = "requests contacts refills transfers sessions logins patients stores cancelrequests smslinks outbox company" }; break;
                }
                return JsonConvert.SerializeObject(part, Formatting.Indented);
            }
        }

        /// <summary>Ends every session at once, so a test can see how the app takes an expired one.</summary>
        public void ExpireSessions()
        {
            lock (this)
            {
                foreach (var s in Sessions.Values) s.Expires = DateTime.Now.AddSeconds(-1);
            }
        }

        // ---- sessions ----

        Session NewSession(Login login)
        {
            var s = new Session { Id = Guid.NewGuid(), idUserToken = login.idUserToken, Expires = DateTime.Now.AddMinutes(SessionMinutes) };
            Sessions[s.Id] = s;
            return s;
        }

        /// <summary>The login of a live session (sliding expiry); -122 when missing or expired.</summary>
        Login RequireSession(Guid? sessionId)
        {
            if (sessionId == null || !Sessions.TryGetValue(sessionId.Value, out var s) || s.Expires < DateTime.Now)
            {
                throw new ApiError(SessionExpired, "Your session has expired. Please log in again.");
            }
            s.Expires = DateTime.Now.AddMinutes(SessionMinutes);
            return Logins.First(l => l.idUserToken == s.idUserToken);
        }

        /// <summary>The user a call names (idUserToken) with its session: the X-SessionId header, or
        /// idSessionToken in the body, or else any live session of that user; -122 without one.</summary>
        Login RequireUser(Call c)
        {
            Guid user = c.Guid("idUserToken");
            Guid? sessionId = c.SessionId ?? (c.Guid("idSessionToken") != Guid.Empty ? c.Guid("idSessionToken") : (Guid?)null);
            sessionId = sessionId ?? Sessions.Values.Where(s => s.idUserToken == user && s.Expires >= DateTime.Now).OrderBy(s => s.Expires).LastOrDefault()?.Id;
            var login = RequireSession(sessionId);
            if (user != Guid.Empty && user != login.idUserToken)
            {
                throw new ApiError(-1, "This request does not belong to the logged-in user.");
            }
            return login;
        }

        // ---- geography ----

        static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            double r = 3958.8, dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * r * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        JObject FindStore(int id) => Stores.FirstOrDefault(s => Data.ToInt(s["iStoreID"]) == id);

        static string NewCode(Random r, int digits) => string.Concat(Enumerable.Range(0, digits).Select(_ => r.Next(10)));
    }
}
