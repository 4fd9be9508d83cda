// Console entry of the stand-in school server (see Server.cs); not the real backend.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SchoolServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = 5080;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[++i]);
                else if (args[i] == "--data")
                    data = args[++i];
            }

            var server = new Server(port, data) { Log = Console.WriteLine };
            server.Start();
            Console.WriteLine($"SchoolServer listening on {server.BaseUrl}");

            // Runs until killed (SIGTERM / Ctrl+C), then removes its storage folder.
            var stop = new ManualResetEventSlim();
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            stop.Wait();
            server.Dispose();
        }
    }
}
