using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace RFID
{
    /// <summary>
    /// Sends to the devices' search address and port (App.config) and reads their replies.
    /// </summary>
    public class Udp
    {
        private UdpClient client = new UdpClient();
        private IPEndPoint target = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["SearchAddress"]),
            int.Parse(ConfigurationManager.AppSettings["SearchPort"]));

        public Udp()
        {
            client.EnableBroadcast = true;
            client.Client.ReceiveTimeout = 1000;
        }

        public void Send(byte[] buf, int len)
        {
            client.Send(buf, len, target);
        }

        /// <summary>
        /// The next reply, or null once none comes within the timeout.
        /// </summary>
        public byte[] Receive()
        {
            try
            {
                IPEndPoint from = null;
                return client.Receive(ref from);
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
