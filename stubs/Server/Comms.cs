// Stand-in for the comms service (device registry, versions, acks, logs, notifications) and the Firebase instance-id check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;

namespace DorveLor.Server
{
    public class Broker
    {
        readonly Store _store;
        readonly object _lock = new object();
        IConnection _conn;

        public Broker(Store store) => _store = store;

        // Same cleaning the app applies to the user name in its queue name.
        public static string Clean(string v) => v.Replace("~", "_").Replace("!", "_").Replace("@", "").Replace("#", "_").Replace(";", "_")
            .Replace("%", "_").Replace("^", "_").Replace(" ", "_").Replace("*", "_").Replace("+", "_").Replace("=", "_")
            .Replace("{", "_").Replace("}", "_").Replace("|", "_").Replace("<", "_").Replace(">", "_").Replace("-", "_");

        public string RoutingKey(string user, string deviceId) => $"{_store.Seed["AppName"]}.{Clean(user)}.{deviceId}";

        public void Publish(string routingKey, JArray messages)
        {
            lock (_lock)
            {
                if (_conn == null || !_conn.IsOpen)
                {
                    var b = _store.Seed["Broker"];
                    _conn = new ConnectionFactory
                    {
                        HostName = (string)b["Host"], Port = (int)b["Port"], VirtualHost = (string)b["VirtualHost"],
                        UserName = (string)b["UserName"], Password = (string)b["Password"],
                    }.CreateConnection("dorvelor-server");
                }
                using var ch = _conn.CreateModel();
                ch.ExchangeDeclare("amq.topic", "topic", true);
                var props = ch.CreateBasicProperties();
                props.Persistent = true;
                props.ContentType = "application/json";
                ch.BasicPublish("amq.topic", routingKey, props, Encoding.UTF8.GetBytes(messages.ToString(Newtonsoft.Json.Formatting.None)));
            }
        }

        // Pushes download actions to every device registered for the users.
        public List<string> Notify(IEnumerable<string> users, JArray actions, IEnumerable<string> excludeDevices = null)
        {
            var sent = new List<string>();
            var exclude = (excludeDevices ?? new string[0]).Select(d => d.Replace("-", "")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var user in users.Distinct(StringComparer.OrdinalIgnoreCase))
                foreach (var dev in _store.List("Devices").Where(d => string.Equals((string)d["Username"], user, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    if (exclude.Contains((string)dev["DeviceId"])) continue;
                    var key = RoutingKey(user, (string)dev["DeviceId"]);
                    Publish(key, actions);
                    foreach (var a in actions) _store.Add("SentMessages", new JObject { ["Id"] = a["Id"], ["RoutingKey"] = key, ["Sent"] = DateTime.UtcNow, ["Acked"] = false });
                    sent.Add(key);
                }
            return sent;
        }
    }

    public class Comms
    {
        readonly Store _store;
        readonly Broker _broker;

        public Comms(Store store, Broker broker) { _store = store; _broker = broker; }

        static string Device(string id) => (id ?? "").Replace("-", "");

        JObject FindDevice(HttpRequest r) =>
            (JObject)_store.List("Devices").FirstOrDefault(d => (string)d["DeviceId"] == Device(r.Headers["MobileDeviceId"]) && (string)d["ProjectId"] == r.Headers["MobileProjectId"].ToString());

        public void Map(WebApplication app)
        {
            var c = app.MapGroup("/comms/api");

            // Registers (or refreshes) a device and answers its number, counted per project.
            c.MapPost("DeviceRegister", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                var id = Device(b.S("DeviceId"));
                var project = b.S("ProjectId") ?? "0";
                var dev = (JObject)_store.List("Devices").FirstOrDefault(d => (string)d["DeviceId"] == id && (string)d["ProjectId"] == project);
                if (dev == null)
                {
                    var number = _store.List("Devices").Count(d => (string)d["ProjectId"] == project) + 1;
                    dev = new JObject { ["DeviceId"] = id, ["ProjectId"] = project, ["Number"] = number };
                    _store.List("Devices").Add(dev);
                }
                dev["Username"] = b.S("Username");
                dev["DroidToken"] = b.S("DroidToken");
                dev["iOSToken"] = b.S("iOSToken");
                dev["AppVersion"] = r.Headers["MobileAppVersion"].ToString();
                dev["Registered"] = DateTime.UtcNow;
                _store.Save();
                return Results.Text(dev["Number"].ToString());
            });

            c.MapGet("DeviceRegister", (HttpRequest r) =>
            {
                var dev = FindDevice(r);
                return dev == null ? Results.NotFound() : Results.Text($"D{dev["Number"]}");
            });

            c.MapPost("DeviceUnRegister", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                _store.Take("Devices", d => (string)d["DeviceId"] == Device(b.S("DeviceId")) && (string)d["ProjectId"] == (b.S("ProjectId") ?? "0"));
                return Json.Ok(true);
            });

            // The minimum is the seeded one, lowered to the caller's own build so no update is ever forced.
            c.MapGet("project/latestVersion/{projectId:int}", (int projectId, HttpRequest r) =>
            {
                var min = int.Parse(((string)_store.Seed["MinimumAppVersion"]).Replace("v", ""));
                // The app reads a build string that is not a number as 0.
                int.TryParse(r.Headers["MobileAppVersion"].ToString().Trim(), out var mine);
                min = Math.Min(min, mine);
                var p = _store.All("App").FirstOrDefault(a => a.S("MobileProjectId") == projectId.ToString());
                return Json.Ok(new JObject
                {
                    ["MinimumRequiredAndroidAppVersion"] = min.ToString(), ["MinimumRequiredIosAppVersion"] = min.ToString(),
                    ["AndroidAppUrl"] = p?.S("AndroidAppUrl") ?? "", ["IosAppUrl"] = p?.S("IosAppUrl") ?? "",
                });
            });

            c.MapPost("FailedAPICall", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r) ?? new JObject();
                if (b.G("Id") == null) b["Id"] = Guid.NewGuid();
                _store.Add("FailedAPICalls", b);
                Console.WriteLine($"FailedAPICall {b.S("Type")} {b.S("Url")}: {b.S("Result")}");
                return Json.Ok(b["Id"]);
            });

            c.MapPost("UserDebugRequest", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                if (b == null) return Json.Bad();
                _store.Add("UserDebugRequests", b);
                return Json.Ok(true);
            });

            c.MapPost("ack", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                var id = b?.G("messageId");
                var sent = _store.List("SentMessages").Where(m => (string)m["Id"] == id?.ToString() && ((string)m["RoutingKey"]).EndsWith("." + Device(b.S("deviceId")))).ToList();
                foreach (var m in sent) { m["Acked"] = true; m["AckedAt"] = b["dateReceived"]; m["IsPush"] = b["isPush"]; }
                _store.Add("Acks", b);
                return Json.Ok(sent.Count > 0);
            });

            c.MapPost("notification", async (HttpRequest r) =>
            {
                var b = (JObject)await Json.Body(r);
                var users = (b?.P("Users") as JArray)?.Select(u => (string)u).ToList();
                if (users == null || users.Count == 0) return Json.Ok(new JObject { ["error"] = "no users" }, 400);
                var actions = new JArray(((b.P("MessageActions") as JArray) ?? new JArray()).Cast<JObject>().Select(a => new JObject
                {
                    ["MessageActionType"] = a.P("MessageActionType") ?? 0, ["AffectedId"] = a.P("AffectedId"), ["Type"] = a.P("Type"),
                    ["Route"] = a.P("Route"), ["iAffectedId"] = a.P("iAffectedId"), ["Id"] = a.G("Id") ?? Guid.NewGuid(), ["ExtraData"] = a.P("ExtraData"),
                }));
                _store.Add("Notifications", b);
                try
                {
                    var keys = _broker.Notify(users, actions, (b.P("DeviceIdsToExclude") as JArray)?.Select(d => (string)d));
                    return Json.Ok(new JObject { ["Published"] = new JArray(keys) });
                }
                catch (Exception e) { return Json.Ok(new JObject { ["error"] = e.Message }, 503); }
            });

            // Firebase instance-id check, answered from the tokens the devices registered.
            app.MapGet("/iid/info/{token}", (string token) =>
            {
                // The public Firebase instance-id info call needs the server key in an
                // Authorization header and sends the rel topics only when details=true is in the
                // query. This stub reads neither: it answers any caller and always includes rel,
                // built from the device's own registration.
                var dev = _store.List("Devices").FirstOrDefault(d => (string)d["DroidToken"] == token || (string)d["iOSToken"] == token);
                if (dev == null) return Json.Ok(new JObject { ["error"] = "InvalidToken" });
                var app = (string)_store.Seed["AppName"];
                return Json.Ok(new JObject
                {
                    ["application"] = app, ["applicationVersion"] = dev["AppVersion"], ["platform"] = (string)dev["DroidToken"] == token ? "ANDROID" : "IOS",
                    ["rel"] = new JObject { ["topics"] = new JObject { [app] = new JObject { ["addDate"] = ((DateTime)dev["Registered"]).ToString("yyyy-MM-dd") } } },
                });
            });
        }
    }
}
