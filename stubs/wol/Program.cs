// Stand-in for the outside wol.exe tool that WakeOnLanTool runs as "wol.exe <MAC address> <broadcast address>":
// it sends one Wake-on-LAN magic packet to the given address, UDP port 9.
using System;
using System.Net;
using System.Net.Sockets;

namespace Wol
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: wol <MAC address> <broadcast address>");
                return 1;
            }
            string hex = args[0].Replace(":", "").Replace("-", "");
            if (hex.Length != 12)
            {
                Console.Error.WriteLine("invalid MAC address: " + args[0]);
                return 1;
            }
            byte[] packet = new byte[102];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }
            for (int i = 6; i < 102; i++)
            {
                packet[i] = Convert.ToByte(hex.Substring((i % 6) * 2, 2), 16);
            }
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Parse(args[1]), 9));
            }
            return 0;
        }
    }
}
