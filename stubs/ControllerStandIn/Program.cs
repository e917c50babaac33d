// Stands in for the controller device: starts ControllerServer (its REST API and the raw calls
// the commissioning makes) on 127.0.0.1 and stays up until stopped (Ctrl+C or a termination
// signal).
// Usage: ControllerStandIn <port> [<https port>]
using System;

namespace ControllerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: ControllerStandIn <port> [<https port>]");
                return 2;
            }
            var httpsPort = 0;
            if (args.Length > 1 && !int.TryParse(args[1], out httpsPort))
            {
                Console.Error.WriteLine("The https port must be a number.");
                return 2;
            }

            var server = new ControllerServer();
            server.Start(port, httpsPort);
            Console.WriteLine($"Controller stand-in: API at http://127.0.0.1:{port}/api"
                + (httpsPort > 0 ? $", https on 127.0.0.1:{httpsPort}" : string.Empty)
                + $", user {ControllerServer.AdminUser}, password {server.AdminPassword}");

            server.WaitForShutdown();
            server.Stop();
            return 0;
        }
    }
}
