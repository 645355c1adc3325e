// Stands in for the pharmacy's web API server (the host behind AppConfigs.ProductionUrl, StagingUrl
// and DebugUrl): the HTTP side. It answers /{level}/{Controller}/{Method} for the levels production,
// staging and debug over one in-memory state (ServerState), wraps replies in the ApiResponse
// envelope the client parses (BaseApi.cs), logs every call with its level and headers, and shows
// the state read-only under GET /_state/{name} for tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    /// <summary>An API failure: answered as HTTP 200 with success=false, error=true.</summary>
    public sealed class ApiError : Exception
    {
        public int Code { get; }
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>A reply with a message besides its data (the envelope's errorMessage/message).</summary>
    public sealed class Reply
    {
        public object Data;
        public string ErrorMessage;
        public string Message;
    }

    /// <summary>A file body (downloads); errors of downloads are envelopes.</summary>
    public sealed class FileReply
    {
        public byte[] Bytes;
        public string ContentType;
    }

    /// <summary>One call as the client sent it: JSON body (Json.NET default names), headers, query.</summary>
    public sealed class Call
    {
        public string Level, Controller, Method, HttpMethod;
        public JToken RawBody;
        public JObject Body => RawBody as JObject;
        public Guid? SessionId, ContactId;
        public int? ProductionLevel;
        public IQueryCollection Query;

        /// <summary>A body field, matched case-insensitively as Json.NET does; a bare JSON value
        /// body (e.g. a plain number) answers any name.</summary>
        public JToken Get(params string[] names)
        {
            if (RawBody is JValue v) return v;
            foreach (var name in names)
            {
                var t = Body?.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (t != null && t.Type != JTokenType.Null) return t;
            }
            return null;
        }
        public string Str(params string[] names) => Get(names)?.ToString()?.Trim();
        public int Int(params string[] names) => Data.ToInt(Get(names));
        public bool Bool(params string[] names) => Data.ToBool(Get(names));
        public Guid Guid(params string[] names) => System.Guid.TryParse(Str(names), out var g) ? g : System.Guid.Empty;
    }

    /// <summary>Token helpers shared by the areas.</summary>
    public static class Data
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        public static JToken Parse(string json) => JsonConvert.DeserializeObject<JToken>(json, Settings);
        public static int ToInt(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return 0;
            if (t.Type == JTokenType.Boolean) return (bool)t ? 1 : 0;
            return int.TryParse(t.ToString(), out var i) ? i : (double.TryParse(t.ToString(), out var d) ? (int)d : 0);
        }
        public static bool ToBool(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return false;
            if (t.Type == JTokenType.Boolean) return (bool)t;
            var s = t.ToString().Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        public static double? ToDouble(JToken t) =>
            t == null || t.Type == JTokenType.Null || !double.TryParse(t.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (double?)null : d;
        public static string S(JToken o, string name) => o?[name]?.Type == JTokenType.Null ? null : o?[name]?.ToString();
        /// <summary>A copy without the server-only keys (those starting with "_").</summary>
        public static JObject Public(JObject o)
        {
            var c = new JObject();
            foreach (var p in o.Properties().Where(p => !p.Name.StartsWith("_")))
                c.Add(p.Name, p.Value.DeepClone());
            return c;
        }
        public static Guid G(JToken o, string name) => Guid.TryParse(S(o, name), out var g) ? g : Guid.Empty;
        public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
        public static bool SameText(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>One logged call, so a test can see which URL (level) and headers were used.</summary>
    public sealed class RequestRecord
    {
        public DateTime Time;
        public string Level, HttpMethod, Path, Query, SessionId, ContactId, ProductionLevel, Body;
        public int Status;
        public bool Success;
        public int ErrorCode;
        public string ErrorMessage;
    }

    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        static readonly string[] Levels = { "production", "staging", "debug" };

        /// <summary>The state of the server started last (for in-process tests).</summary>
        public static ServerState State { get; private set; }

        /// <summary>Starts the server on url (loopback only) with the state seeded from seedFile
        /// (default: seed.json beside the assembly) and returns once it listens.</summary>
        public static WebApplication Start(string url = DefaultUrl, string seedFile = null)
        {
            if (!new Uri(url).IsLoopback)
            {
                throw new ArgumentException("The server binds to 127.0.0.1 only: " + url);
            }
            var state = ServerState.Load(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = new[] { "--hostBuilder:reloadConfigOnChange=false" } }); // no config file watcher (inotify) per start
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.MapGet("/_state/{name}", (string name) => Results.Text(state.Show(name), "application/json"));
            app.Map("/{level}/{controller}/{method}", ctx => Handle(ctx, state));
            app.StartAsync().GetAwaiter().GetResult();
            State = state;
            return app;
        }

        static async Task Handle(HttpContext ctx, ServerState state)
        {
            var rq = ctx.Request;
            var call = new Call
            {
                Level = ((string)rq.RouteValues["level"]).ToLowerInvariant(),
                Controller = (string)rq.RouteValues["controller"],
                Method = (string)rq.RouteValues["method"],
                HttpMethod = rq.Method,
                Query = rq.Query,
                SessionId = Guid.TryParse(rq.Headers["X-SessionId"], out var sid) ? sid : (Guid?)null,
                ContactId = Guid.TryParse(rq.Headers["X-ContactId"], out var cid) ? cid : (Guid?)null,
                ProductionLevel = int.TryParse(rq.Headers["X-ProductionLevel"], out var pl) ? pl : (int?)null,
            };
            string body = await new StreamReader(rq.Body, Encoding.UTF8).ReadToEndAsync();
            var record = new RequestRecord
            {
                Time = DateTime.Now, Level = call.Level, HttpMethod = rq.Method, Path = call.Controller + "/" + call.Method,
                Query = rq.QueryString.Value, SessionId = rq.Headers["X-SessionId"], ContactId = rq.Headers["X-ContactId"],
                ProductionLevel = rq.Headers["X-ProductionLevel"], Body = body,
            };
            int status = 200;
            string contentType = "application/json";
            byte[] output;
            try
            {
                if (!Levels.Contains(call.Level)) throw new KeyNotFoundException();
                call.RawBody = string.IsNullOrWhiteSpace(body) ? null : Data.Parse(body);
                object result;
                lock (state)
                {
                    result = state.Dispatch(call);
                }
                if (result is FileReply file)
                {
                    output = file.Bytes;
                    contentType = file.ContentType;
                    record.Success = true;
                }
                else
                {
                    var reply = result as Reply ?? new Reply { Data = result };
                    output = Envelope(true, reply.Data, 0, reply.ErrorMessage, reply.Message);
                    record.Success = true;
                    record.ErrorMessage = reply.ErrorMessage;
                }
            }
            catch (ApiError e)
            {
                output = Envelope(false, null, e.Code, e.Message, null);
                record.ErrorCode = e.Code;
                record.ErrorMessage = e.Message;
            }
            catch (KeyNotFoundException)
            {
                status = 404;
                contentType = "text/plain";
                output = Encoding.UTF8.GetBytes("No such endpoint: " + rq.Path);
            }
            catch (JsonException e)
            {
                status = 400;
                contentType = "text/plain";
                output = Encoding.UTF8.GetBytes("Malformed JSON body: " + e.Message);
            }
            catch (Exception e)
            {
                status = 500;
                contentType = "text/plain";
                output = Encoding.UTF8.GetBytes(e.ToString());
            }
            record.Status = status;
            lock (state)
            {
                state.Requests.Add(record);
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            await ctx.Response.Body.WriteAsync(output, 0, output.Length);
        }

        /// <summary>The ApiResponse envelope; "success" must come first (the GET download sniff). Null
        /// fields are left out, so an error's missing data reads as the default of its type (0 for an int).</summary>
        static byte[] Envelope(bool ok, object data, int code, string errorMessage, string message) =>
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { success = ok, error = !ok, errorCode = code, errorMessage, message, data }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
    }
}
