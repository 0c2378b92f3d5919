// The launcher: does Android's part for the app (application, then the launch activity through its lifecycle) and works its screens from typed commands.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Host
    {
        public Activity Activity { get; private set; }

        public async Task StartAsync(Intent launch = null)
        {
            if (!MainLoop.IsRunning) MainLoop.Start();
            Layers.Join();
            DeviceCommands.Join(this);
            await MainLoop.InvokeAsync(() =>
            {
                ActivityThread.StartApplication(typeof(DorveLor.Droid.MainApplication));
                Activity = ActivityThread.Launch(typeof(DorveLor.Droid.MainActivity), launch ?? new Intent("android.intent.action.MAIN"));
            });
            await Settle();
        }

        // Waits until the main loop has nothing left to do for a moment.
        public static async Task Settle(int quietMs = 300, int maxMs = 15000)
        {
            var quiet = 0;
            for (var waited = 0; waited < maxMs && quiet < quietMs; waited += 50)
            {
                await Task.Delay(50);
                quiet = MainLoop.Pending == 0 ? quiet + 50 : 0;
            }
        }

        public static async Task<bool> WaitFor(Func<Screen, bool> condition, int maxMs = 30000)
        {
            for (var waited = 0; waited < maxMs; waited += 100)
            {
                if (condition(await Capture())) return true;
                await Task.Delay(100);
            }
            return false;
        }

        public static Task<Screen> Capture() => MainLoop.InvokeAsync(Screen.Capture);

        // Runs one command on the main thread; answers with the screen after it, or null to quit.
        public async Task<string> Command(string line)
        {
            var words = Split(line);
            if (words.Length == 0) return (await Capture()).Render();
            var verb = words[0].ToLowerInvariant();
            string error = null;
            switch (verb)
            {
                case "quit":
                    return null;
                case "screen":
                    break;
                case "back":
                    await MainLoop.InvokeAsync(() => Run(() => ActivityThread.BackPressed(Activity)));
                    break;
                case "tap":
                    error = await Act(words, 2, (s, w) => s.Find(w[1], i => i.Tap != null)?.Tap);
                    break;
                case "type":
                    error = await Act(words, 3, (s, w) => { var f = Field(s, w[1], i => i.Type != null); return f == null ? null : () => f.Type(w[2]); });
                    break;
                case "pick":
                    error = await Act(words, 3, (s, w) => { var f = Field(s, w[1], i => i.Pick != null); return f == null ? null : () => f.Pick(w[2]); });
                    break;
                case "answer":
                    error = await Act(words, 2, (s, w) => Answer(w[1]));
                    break;
                case "wait":
                    var text = string.Join(" ", words.Skip(1));
                    if (!await WaitFor(s => s.Render().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)) error = $"the screen did not come to hold '{text}'";
                    break;
                default:
                    var device = Devices.FirstOrDefault(d => d.verb == verb);
                    if (device.run == null) error = "commands: screen, tap <text>, type <field> <text>, pick <field> <item>, back, answer <text>, wait <text>, quit" + string.Concat(Devices.Select(d => ", " + d.verb + " " + d.usage));
                    else await MainLoop.InvokeAsync(() => device.run(line.Trim().Substring(words[0].Length).Trim().Split(' ')));
                    break;
            }
            if (Activity.IsFinishing) return null;
            await Settle();
            var screen = (await Capture()).Render();
            var requests = Xamarin.Essentials.Launcher.Requests;
            lock (requests)
            {
                screen = string.Concat(requests.Skip(shownRequests).Select(r => "device: " + r + Environment.NewLine)) + screen;
                shownRequests = requests.Count;
            }
            return error == null ? screen : error + Environment.NewLine + screen;
        }

        // What the app handed to the device (links, files, dialled numbers) is printed before the screen that follows it.
        static int shownRequests;

        // Commands for the device stand-ins (a photo file, a position, a push ...), added where those stand-ins are joined.
        public static System.Collections.Generic.List<(string verb, string usage, Action<string[]> run)> Devices { get; } = new System.Collections.Generic.List<(string, string, Action<string[]>)>();

        // Answers for open dialogs, first the dialog library's, then Forms' own.
        public static System.Collections.Generic.List<Func<string, bool>> Answerers { get; } = new System.Collections.Generic.List<Func<string, bool>>();

        static Action Answer(string answer) => () =>
        {
            if (!Answerers.Any(a => a(answer))) HostScreen.Answer(answer);
        };

        static Screen.Item Field(Screen screen, string name, Func<Screen.Item, bool> can)
        {
            var found = screen.Find(name, can);
            if (found != null) return found;
            var label = screen.Find(name, i => i.Kind == null);
            if (label == null) return null;
            return screen.Items.Skip(screen.Items.IndexOf(label) + 1).FirstOrDefault(can);
        }

        static async Task<string> Act(string[] words, int count, Func<Screen, string[], Action> find)
        {
            if (words.Length < count) return $"{words[0]} needs {count - 1} argument(s)";
            if (words.Length > count) words = words.Take(count - 1).Append(string.Join(" ", words.Skip(count - 1))).ToArray();
            return await MainLoop.InvokeAsync(() =>
            {
                var action = find(Screen.Capture(), words);
                if (action == null) return $"nothing on the screen matches '{words[1]}'";
                Run(action);
                return null;
            });
        }

        // A user's action runs as the main loop runs its work: what it throws goes to the app's handler, as on a
        // device, and ends the launcher only when the handler leaves it unhandled.
        static void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) when (Android.Runtime.AndroidEnvironment.RaiseUnhandled(ex)) { Console.Error.WriteLine(ex); }
        }

        // Words split on spaces; "quoted words" stay together, and "" is an empty word (to clear a field).
        static string[] Split(string line)
        {
            var parts = new System.Collections.Generic.List<string>();
            var current = new System.Text.StringBuilder();
            bool quoted = false, kept = false;
            foreach (var c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; kept = true; continue; }
                if (c == ' ' && !quoted)
                {
                    if (current.Length > 0 || kept) parts.Add(current.ToString());
                    current.Clear();
                    kept = false;
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0 || kept) parts.Add(current.ToString());
            return parts.ToArray();
        }
    }
}
