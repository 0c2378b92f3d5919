// The launcher's entry point: starts the app as Android would and reads the user's commands from standard input.
using System;
using System.Threading.Tasks;

namespace AndroidHost
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Android gives the app a private files folder, which the app's "MyDocuments" (its database folder) names: here, the app's data folder.
            var data = Environment.GetEnvironmentVariable("DORVELOR_DATA") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DorveLor");
            System.IO.Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", System.IO.Path.GetFullPath(data));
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
