// The launcher's entry point: starts the app as Android would and reads the user's commands from standard input.
// Its screens go to standard output, each followed by the prompt "> "; the app's own log lines go to standard error.
using System;
using System.Threading.Tasks;

namespace AndroidHost
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var screens = Console.Out;
            Console.SetOut(Console.Error);
            var host = new Host();
            await host.StartAsync();
            screens.Write((await Host.Capture()).Render() + Environment.NewLine + "> ");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var reply = await host.Command(line);
                if (reply == null) break;
                screens.Write(reply + Environment.NewLine + "> ");
            }
        }
    }
}
