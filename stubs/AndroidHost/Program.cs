// The launcher's entry point: starts the app as Android would and reads the user's commands from standard input.
using System;
using System.Threading.Tasks;

namespace AndroidHost
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var host = new Host();
            await host.StartAsync();
            Console.WriteLine((await Host.Capture()).Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var reply = await host.Command(line);
                if (reply == null) break;
                Console.WriteLine(reply);
            }
        }
    }
}
