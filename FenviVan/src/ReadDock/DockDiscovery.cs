using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FenviVan.ReadDock
{
    /// <summary>
    /// Finds docks: a UDP "DISCOVER" datagram, each dock answering with its serial.
    /// </summary>
    public static class DockDiscovery
    {
        /// <summary>
        /// Sends "DISCOVER" the given number of times, each time collecting answers for timeoutMs.
        /// Returns IP to serial.
        /// </summary>
        public static Dictionary<IPAddress, string> Search(IPAddress address, int port, int timeoutMs, int tries)
        {
            var found = new Dictionary<IPAddress, string>();
            var request = Encoding.UTF8.GetBytes("DISCOVER");
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                udp.EnableBroadcast = true;
                for (var i = 0; i < tries; i++)
                {
                    udp.Send(request, request.Length, new IPEndPoint(address, port));
                    var end = DateTime.Now.AddMilliseconds(timeoutMs);
                    while (DateTime.Now < end)
                    {
                        if (!udp.Client.Poll(Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds) * 1000, SelectMode.SelectRead))
                        {
                            break;
                        }
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        try
                        {
                            var answer = udp.Receive(ref from);
                            found[from.Address] = Encoding.UTF8.GetString(answer).Trim();
                        }
                        catch (SocketException)
                        {
                            // an ICMP "port unreachable" of an earlier send: no dock there
                        }
                    }
                }
            }
            return found;
        }
    }
}
