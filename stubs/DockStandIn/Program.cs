// Stand-in for a dock: the console entry point. Args: <folder> <ip> <tcpPort> <discoveryPort>.
using System;
using System.Net;
using System.Threading;

namespace DockStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: mono DockStandIn.exe <folder> <ip> <tcpPort> <discoveryPort>");
                return 2;
            }
            var server = new DockServer(args[0], IPAddress.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
            Console.WriteLine("Dock " + server.Serial + " serving " + args[0] + " on " + args[1] + ":" + server.Port + ", discovery " + server.DiscoveryPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
