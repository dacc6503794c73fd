// A stand-in for the game's backend server (not the real server): the console entry point.
using System;
using System.Threading;

namespace BackendStandIn
{
    public static class Program
    {
        /// <summary>Serves on the port from args[0], else BACKEND_PORT, else 8787, until the process is killed.</summary>
        public static void Main(string[] args)
        {
            var text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKEND_PORT");
            var port = string.IsNullOrEmpty(text) ? 8787 : int.Parse(text);
            using (var server = new BackendServer(port))
            {
                Console.WriteLine("Backend stand-in listening on " + server.Url);
                Console.WriteLine("Admin: POST http://127.0.0.1:" + server.Port + "/admin/message?player=<id>&type=<PREMIUM_ADD|NAME_RESET|VERSION_INCOMPATIBLE>&value=<v>, POST /admin/league");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
