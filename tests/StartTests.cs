using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace DorveLor.Tests
{
    // The start's branches, each through the launcher run as a user runs it, on a data folder of its own.
    public class StartBranchTests
    {
        // A fresh install opens on sign-in; once signed in, back pressed twice on Home closes the app, and the next
        // start of the same data opens on Home.
        [Fact]
        public async Task SignedInUserLeavesByBackTwiceAndStartsOnHomeNextTime()
        {
            string data;
            using (var app = new Launcher())
            {
                data = app.Data;
                await app.SignIn("practitioner@clinic.test", "Practitioner1!");
                await app.Until("View list of Patients", 120);
                Assert.Contains("[toast] Press back again to exit app", await app.Do("back"));
                await app.Do("back");
                Assert.True(app.Exited);
            }
            using (var again = new Launcher(data))
            {
                Assert.DoesNotContain("title: Sign in", await again.Reply());
                await again.Until("View list of Patients");
            }
        }

        // Initial downloads left over (one fails during the sign-in's initial sync) block the app on its
        // "Outstanding downloads" page, and the next start of the same data opens there again, with the count and
        // the reason; once the download works, Retry takes the app to Home.
        [Fact]
        public async Task LeftOverInitialDownloadsBlockTheApp()
        {
            // The server as it is, behind a listener of the test's that fails the questionnaire metadata download.
            var listener = new HttpListener();
            var address = TestSetup.FreeLocalUrl();
            listener.Prefixes.Add(address);
            listener.Start();
            var client = new HttpClient();
            var failing = true;
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), TestSetup.Server + context.Request.RawUrl);
                    if (context.Request.HasEntityBody) request.Content = new StreamContent(context.Request.InputStream);
                    foreach (var name in context.Request.Headers.AllKeys.Where(n => n != "Host"))
                        if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]))
                            request.Content?.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
                    var response = failing && context.Request.RawUrl.StartsWith("/api/QuestionnaireCategory/lookups")
                        ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        : await client.SendAsync(request);
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    await response.Content.CopyToAsync(context.Response.OutputStream);
                    context.Response.Close();
                }
            });
            var server = address.TrimEnd('/');
            string data;
            try
            {
                using (var app = new Launcher(server: server))
                {
                    data = app.Data;
                    await app.SignIn("practitioner@clinic.test", "Practitioner1!");
                    await app.Until("title: Outstanding Config", 120);
                }
                using (var again = new Launcher(data, server))
                {
                    var screen = await again.Until("title: Outstanding Config");
                    Assert.Contains("[button] Retry", screen);
                    Assert.DoesNotContain("View list of Patients", screen);
                    Assert.Contains("1 outstanding item(s)", screen);
                    Assert.Contains("could not download all the required config data", screen);
                    failing = false;
                    await again.Do("tap Retry");
                    await again.Until("View list of Patients", 120);
                }
            }
            finally { listener.Stop(); }
        }
    }
}
