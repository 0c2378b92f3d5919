// Stand-in for the app's servers on this machine: identity, Services API, comms service (with the RabbitMQ publisher) and the modality API.
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveLor.Server
{
    public static class Program
    {
        public const int ModalityPort = 43561;

        public static void Main(string[] args)
        {
            // Address: first argument (a port or a URL), else DORVELOR_SERVER, else port 5080 on 127.0.0.1.
            var setting = args.FirstOrDefault(a => !a.StartsWith("-")) ?? Environment.GetEnvironmentVariable("DORVELOR_SERVER") ?? "5080";
            var port = int.TryParse(setting, out var n) ? n : new Uri(setting).Port;
            var host = int.TryParse(setting, out _) ? "127.0.0.1" : new Uri(setting).Host;
            var home = AppContext.BaseDirectory;
            var dataDir = Environment.GetEnvironmentVariable("DORVELOR_SERVER_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "var", "data");
            var seed = Environment.GetEnvironmentVariable("DORVELOR_SERVER_SEED") ?? Path.Combine(home, "seed.json");

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = home });
            builder.WebHost.UseUrls($"http://{host}:{port}", $"http://{host}:{ModalityPort}");
            builder.Logging.ClearProviders().AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            var store = new Store(seed, dataDir);
            var identity = new Identity(store, dataDir);
            var broker = new Broker(store);

            app.Use(async (ctx, next) =>
            {
                app.Logger.LogWarning("{Method} {Port} {Path}{Query}", ctx.Request.Method, ctx.Connection.LocalPort, ctx.Request.Path, ctx.Request.QueryString);
                await next(ctx);
            });
            // Port 43561 serves only the modality routes, the main port everything else.
            app.Use(async (ctx, next) =>
            {
                if ((ctx.Connection.LocalPort == ModalityPort) != ctx.Request.Path.StartsWithSegments("/Modality", StringComparison.OrdinalIgnoreCase))
                    ctx.Response.StatusCode = 404;
                else await next(ctx);
            });
            app.Use((ctx, next) => identity.Check(ctx, _ => next()));
            identity.Map(app);
            new Comms(store, broker).Map(app);
            new Api(store, identity, broker).Map(app);
            new Modality(store).Map(app);
            app.Run();
        }
    }

    public static class Json
    {
        public static IResult Ok(object value, int status = 200) =>
            Results.Content(value is JToken t ? t.ToString(Formatting.None) : JsonConvert.SerializeObject(value), "application/json", null, status);

        // Errors go back as plain text: the app shows the body as the message.
        public static IResult Bad(string message = "bad request") => Results.Text(message, "text/plain", null, 400);

        public static async Task<JToken> Body(HttpRequest r)
        {
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        public static Guid? UserId(this HttpContext c) => Guid.TryParse(c.User.FindFirst("sub")?.Value, out var g) ? g : null;

        public static Guid? Header(this HttpRequest r, string name) => Guid.TryParse(r.Headers[name].ToString(), out var g) && g != Guid.Empty ? g : null;
    }
}
