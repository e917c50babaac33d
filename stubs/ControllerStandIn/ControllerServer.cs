// Stands in for the controller device's REST API (the server behind the NSwag client) and for
// the raw calls the commissioning makes to the controller (swagger.json, the API update upload,
// the cloud connector, the KNX IoT third party API connector, automatic updates and the system
// information page). It keeps what it is sent and answers from that: PUT and POST store, GET
// returns, PATCH merges, DELETE removes, and a list path holds the collection of its items.
// It listens on 127.0.0.1 only, plain http on one port and, when asked, https with a
// self-signed certificate on another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ControllerStandIn
{
    /// <summary>
    /// The stand-in controller. The REST API lives under "/api" (so the client's BaseUrl and the
    /// ApiUrl setting are "http://127.0.0.1:{port}/api"); item paths are the list path plus the
    /// item's id, address, login or name, escaped.
    /// </summary>
    public class ControllerServer
    {
        public const string AdminUser = "admin";

        private const string CloudConnectorPath = "/apps/data/cloud-connector/api";
        private const string ConnectorConfigPath = "/apps/data/apit3/api/connector/config.lp";
        private const string AppsRequestPath = "/apps/request.lp";
        private const string AutoUpdatesPath = "/apps/autoupdate";
        private const string SysInfoPath = "/flashsys/sysinfo/main";
        private const string ApiUpdatePath = "/api/update";

        private static readonly string[] KeyNames = { "id", "address", "login", "name" };

        private readonly object _sync = new object();
        private readonly Dictionary<string, JToken> _state = new Dictionary<string, JToken>(StringComparer.Ordinal);
        private WebApplication _app;

        /// <summary>
        /// What swagger.json reports as info.version; an accepted API update package named
        /// "openapi-update-XYZ" sets it to "X.Y.Z".
        /// </summary>
        public string ApiVersion { get; set; } = "1.1.3";

        /// <summary>
        /// The admin password every request must carry (Basic, user "admin"); changed through
        /// PATCH /api/device/user/admin.
        /// </summary>
        public string AdminPassword { get; set; } = "admin";

        public ControllerServer()
        {
            // A controller as delivered: API open, its identity, its LAN, its applications, no
            // group addresses, Modbus devices, schedulers or extra users yet.
            _state["/api/device/config/api"] = new JObject { ["enabled"] = true };
            _state["/api/device/info"] = new JObject { ["brand"] = "Wiser for KNX", ["firmware"] = "2.8.0" };
            _state["/api/network/lan"] = new JObject
            {
                ["proto"] = 1, ["ipaddr"] = "127.0.0.1", ["netmask"] = "255.0.0.0", ["gateway"] = "127.0.0.1",
                ["dns"] = "127.0.0.1", ["dns_alt"] = ""
            };
            _state["/api/apps"] = new JArray
            {
                new JObject { ["name"] = "touch", ["hidden"] = true },
                new JObject { ["name"] = "trends", ["hidden"] = false },
                new JObject { ["name"] = "schedulers", ["hidden"] = false }
            };
            _state["/api/knx/grps"] = new JArray();
            _state["/api/modbus/devices"] = new JArray();
            _state["/api/schedulers"] = new JArray();
            _state["/api/users"] = new JArray();
            _state[SysInfoPath] = new JObject { ["cpu"] = "Freescale i.MX6 Ultralite (Device Tree)" };
        }

        /// <summary>
        /// Starts listening on 127.0.0.1: http on <paramref name="port"/>, and https on
        /// <paramref name="httpsPort"/> when it is not 0.
        /// </summary>
        public void Start(int port, int httpsPort = 0)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                if (httpsPort != 0)
                {
                    var certificate = CreateCertificate();
                    options.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate));
                }
            });
            _app = builder.Build();
            _app.Run(HandleAsync);
            _app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks until the host is asked to stop: its console lifetime takes Ctrl+C and a
        /// termination signal.
        /// </summary>
        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Stop()
        {
            if (_app == null)
                return;
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
            _app = null;
        }

        private static X509Certificate2 CreateCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            // Re-read from PFX so the key is usable by the TLS stack on every platform.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        private async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            if (!IsAuthorized(request))
            {
                context.Response.Headers["WWW-Authenticate"] = "Basic realm=\"controller\"";
                await Reply(context, 401, new JObject { ["error"] = "authentication required" });
                return;
            }

            // %2F stays escaped in Path, so an escaped group address is one segment.
            var path = (request.Path.Value ?? "/").TrimEnd('/');
            if (path.Length == 0)
                path = "/";
            var method = request.Method.ToUpperInvariant();

            if (method == "GET" && path.EndsWith("/swagger.json", StringComparison.Ordinal))
            {
                // The answer holds only "openapi" and "info.version", with no "paths" object,
                // unlike a real OpenAPI 3.0 document, where "paths" is required, so a client that
                // reads the document for its operations finds none here.
                await Reply(context, 200, new JObject { ["openapi"] = "3.0.1", ["info"] = new JObject { ["title"] = "Controller API", ["version"] = ApiVersion } });
                return;
            }
            if (method == "POST" && request.HasFormContentType && path != AppsRequestPath)
            {
                var form = await request.ReadFormAsync();
                if (form.Files["file"] != null && form.Files["sig"] != null || path == ApiUpdatePath)
                {
                    await Reply(context, 200, ApiUpdate(form));
                    return;
                }
            }
            if (method == "GET" && path == CloudConnectorPath)
            {
                await Reply(context, CloudConnector(request, out var answer), answer);
                return;
            }
            if (method == "PUT" && path == ConnectorConfigPath)
            {
                await Reply(context, ConnectorConfig(await ReadJson(request)), null);
                return;
            }
            if (method == "POST" && path == AppsRequestPath)
            {
                await Reply(context, 200, AppsRequest(await request.ReadFormAsync()));
                return;
            }
            if (method == "POST" && path == SysInfoPath)
            {
                JToken info;
                lock (_sync)
                    info = _state[SysInfoPath].DeepClone();
                await Reply(context, 200, info);
                return;
            }
            if (method == "PATCH" && path == "/api/device/user/admin")
            {
                var body = await ReadJson(request) as JObject;
                lock (_sync)
                {
                    if (body == null || (string)body["old_password"] != AdminPassword || string.IsNullOrEmpty((string)body["new_password"]))
                    {
                        context.Response.StatusCode = 403;
                        return;
                    }
                    AdminPassword = (string)body["new_password"];
                }
                await Reply(context, 200, new JObject { ["user"] = AdminUser });
                return;
            }

            var content = request.HasFormContentType ? FormToJson(await request.ReadFormAsync()) : await ReadJson(request);
            int status;
            JToken result;
            lock (_sync)
                status = Store(method, path, content, out result);
            await Reply(context, status, result);
        }

        private bool IsAuthorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            lock (_sync)
                return credentials == AdminUser + ":" + AdminPassword;
        }

        /// <summary>
        /// The generic store behind the REST API.
        /// </summary>
        private int Store(string method, string path, JToken body, out JToken result)
        {
            result = null;
            var slash = path.LastIndexOf('/');
            var parentPath = slash > 0 ? path.Substring(0, slash) : "/";
            var itemKey = Uri.UnescapeDataString(path.Substring(slash + 1));
            var parent = _state.TryGetValue(parentPath, out var parentToken) ? parentToken as JArray : null;
            var item = parent?.OfType<JObject>().FirstOrDefault(i => Key(i) == itemKey);

            switch (method)
            {
                case "GET":
                    if (_state.TryGetValue(path, out var stored))
                        result = stored.DeepClone();
                    else if (item != null)
                        result = item.DeepClone();
                    else
                        return 404;
                    return 200;

                case "PUT":
                case "POST":
                    if (body is JArray items)
                    {
                        // A list saved at once: each item created or replaced by its key.
                        var collection = _state.TryGetValue(path, out var existing) && existing is JArray array ? array : new JArray();
                        _state[path] = collection;
                        foreach (var newItem in items.OfType<JObject>())
                        {
                            var old = collection.OfType<JObject>().FirstOrDefault(i => Key(i) != null && Key(i) == Key(newItem));
                            if (old != null)
                                old.Replace(newItem);
                            else
                                collection.Add(newItem);
                        }
                        result = items;
                        return 200;
                    }
                    if (method == "PUT")
                    {
                        if (parent != null && body is JObject putItem)
                        {
                            if (item != null)
                                item.Replace(putItem);
                            else
                                parent.Add(putItem);
                        }
                        else
                            _state[path] = body ?? JValue.CreateNull();
                        result = body;
                        return 200;
                    }
                    if (body is JObject postItem && (!_state.TryGetValue(path, out var target) || target is JArray))
                    {
                        // An item added to a list; the controller numbers items that have no
                        // other key.
                        var collection = target as JArray ?? new JArray();
                        _state[path] = collection;
                        if (postItem["id"] == null && postItem["address"] == null && postItem["login"] == null)
                            postItem["id"] = collection.OfType<JObject>().Select(i => (int?)i["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                        if (collection.OfType<JObject>().Any(i => Key(i) == Key(postItem)))
                        {
                            result = new JObject { ["error"] = "already exists: " + Key(postItem) };
                            return 409;
                        }
                        collection.Add(postItem);
                        result = postItem;
                        return 201;
                    }
                    if (body == null)
                    {
                        // An action without a body (reboot, firmware upgrade): counted.
                        var count = _state.TryGetValue(path, out var done) ? (int?)done["count"] ?? 0 : 0;
                        _state[path] = new JObject { ["count"] = count + 1 };
                        result = _state[path].DeepClone();
                        return 200;
                    }
                    _state[path] = body;
                    result = body;
                    return 200;

                case "PATCH":
                    var patched = (_state.TryGetValue(path, out var patchTarget) ? patchTarget : item) as JObject;
                    if (patched == null)
                        return 404;
                    if (body is JObject changes)
                        patched.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    result = patched.DeepClone();
                    return 200;

                case "DELETE":
                    if (_state.Remove(path))
                        return 200;
                    if (item == null)
                        return 404;
                    parent.Remove(item);
                    return 200;

                default:
                    return 405;
            }
        }

        private static string Key(JObject item)
        {
            foreach (var name in KeyNames)
            {
                var value = item[name];
                if (value != null && value.Type != JTokenType.Null)
                    return value.ToString();
            }
            return null;
        }

        /// <summary>
        /// An API update package: both parts must be there; a package named
        /// "openapi-update-XYZ..." moves the API to version X.Y.Z.
        /// </summary>
        private JObject ApiUpdate(IFormCollection form)
        {
            var file = form.Files["file"];
            var signature = form.Files["sig"];
            if (file == null || signature == null)
                return new JObject { ["success"] = false, ["message"] = "The update needs a file and its signature." };

            var match = Regex.Match(file.FileName ?? string.Empty, @"openapi-update-(\d)(\d)(\d)");
            if (!match.Success)
                return new JObject { ["success"] = false, ["message"] = "Unknown update package: " + file.FileName };

            lock (_sync)
            {
                ApiVersion = $"{match.Groups[1].Value}.{match.Groups[2].Value}.{match.Groups[3].Value}";
                _state[ApiUpdatePath] = new JObject
                {
                    ["file"] = file.FileName, ["size"] = file.Length, ["sig"] = signature.FileName, ["version"] = ApiVersion
                };
            }
            return new JObject { ["success"] = true };
        }

        /// <summary>
        /// "?a=set_enabled&amp;value=true|false" switches the cloud connector and answers its state.
        /// </summary>
        private int CloudConnector(HttpRequest request, out JToken answer)
        {
            answer = null;
            if (request.Query["a"] != "set_enabled" || !bool.TryParse(request.Query["value"], out var enabled))
                return 400;
            lock (_sync)
                _state[CloudConnectorPath] = new JObject { ["value"] = enabled };
            answer = new JObject { ["value"] = enabled };
            return 200;
        }

        /// <summary>
        /// One connector setting {"name": ..., "value": ...} stored; answers 204 as the device does.
        /// </summary>
        private int ConnectorConfig(JToken body)
        {
            var name = (string)body?["name"];
            if (string.IsNullOrEmpty(name))
                return 400;
            lock (_sync)
            {
                var config = _state.TryGetValue(ConnectorConfigPath, out var stored) ? (JObject)stored : new JObject();
                config[name] = body["value"];
                _state[ConnectorConfigPath] = config;
            }
            return 204;
        }

        /// <summary>
        /// action=setautoupdate for application id; "set=1" turns automatic updates on, its
        /// absence off.
        /// </summary>
        private JObject AppsRequest(IFormCollection form)
        {
            string id = form["id"];
            if (form["action"] != "setautoupdate" || string.IsNullOrEmpty(id))
                return new JObject { ["success"] = false, ["message"] = "Unknown request." };
            lock (_sync)
            {
                var updates = _state.TryGetValue(AutoUpdatesPath, out var stored) ? (JObject)stored : new JObject();
                updates[id] = form["set"] == "1";
                _state[AutoUpdatesPath] = updates;
            }
            return new JObject { ["success"] = true };
        }

        private static JObject FormToJson(IFormCollection form)
        {
            var json = new JObject();
            foreach (var field in form)
                json[field.Key] = field.Value.ToString();
            foreach (var file in form.Files)
                json[file.Name] = new JObject { ["filename"] = file.FileName, ["size"] = file.Length };
            return json;
        }

        private static async Task<JToken> ReadJson(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonReaderException)
            {
                return new JValue(text);
            }
        }

        private static async Task Reply(HttpContext context, int status, JToken body)
        {
            context.Response.StatusCode = status;
            if (body == null || status == 204)
                return;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(body.ToString(Formatting.None));
        }
    }
}
