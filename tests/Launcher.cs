using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DorveLor.Tests
{
    // The launcher run as a user runs it, as a child process with a data folder (and HOME) of its own: for jobs that
    // need a fresh install, a restart of the same data or another user. Each reply is the screen up to the prompt;
    // the app's log goes to launcher.log in the data folder.
    sealed class Launcher : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _out = new StringBuilder();
        public string Data { get; }
        public bool Exited => _process.WaitForExit(5000);

        public Launcher(string data = null, string server = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "dorvelor-launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Data, "Documents"));
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(AndroidHost.Host).Assembly.Location}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            start.Environment["DORVELOR_DATA"] = start.Environment["HOME"] = Data;
            start.Environment["DORVELOR_SERVER"] = server ?? TestSetup.Server;
            _process = Process.Start(start);
            var log = new StreamWriter(Path.Combine(Data, "launcher.log"), true) { AutoFlush = true };
            _process.ErrorDataReceived += (s, e) => { lock (log) log.WriteLine(e.Data); };
            _process.BeginErrorReadLine();
            Task.Run(async () =>
            {
                var buffer = new char[4096];
                int n;
                while ((n = await _process.StandardOutput.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    lock (_out) _out.Append(buffer, 0, n);
            });
        }

        // The next reply: what the launcher wrote up to its prompt.
        public async Task<string> Reply(int seconds = 60)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(50))
                lock (_out)
                {
                    var text = _out.ToString();
                    var prompted = text.EndsWith("\n> ");
                    if (prompted || _process.HasExited)
                    {
                        _out.Clear();
                        return prompted ? text.Substring(0, text.Length - 3) : text;
                    }
                }
            Assert.Fail("no reply from the launcher; log: " + Path.Combine(Data, "launcher.log"));
            return null;
        }

        public Task<string> Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Reply();
        }

        // From the fresh install's sign-in screen, as this user.
        public async Task SignIn(string user, string password)
        {
            Assert.Contains("title: Sign in", await Reply());
            await Do("type Username " + user);
            await Do("type Password " + password);
            await Do("tap Login");
        }

        // Asks for the screen until it holds the text, as a user waits for a page.
        public async Task<string> Until(string text, int seconds = 60)
        {
            var screen = "";
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end && !screen.Contains(text); await Task.Delay(200))
                screen = await Do("screen");
            Assert.True(screen.Contains(text), screen);
            return screen;
        }

        // A web client signed in to the server as the practitioner, for checking what the app uploaded.
        public static async Task<HttpClient> AsPractitioner()
        {
            var http = new HttpClient();
            var token = Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync(TestSetup.Server + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "practitioner@clinic.test", ["password"] = "Practitioner1!", ["client_id"] = "<client-id>", ["client_secret"] = "<client-secret>",
            }))).Content.ReadAsStringAsync());
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            return http;
        }

        // The server's answer to the practitioner posting this body.
        public static async Task<Newtonsoft.Json.Linq.JArray> Server(string path, Newtonsoft.Json.Linq.JObject body)
        {
            using var http = await AsPractitioner();
            var answer = await http.PostAsync(TestSetup.Server + "/" + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
            return Newtonsoft.Json.Linq.JArray.Parse(await answer.Content.ReadAsStringAsync());
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.StandardInput.WriteLine("quit");
            if (!_process.WaitForExit(10000)) _process.Kill(true);
        }
    }
}
