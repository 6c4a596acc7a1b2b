namespace PhotoSelector
{
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Properties;

    /// <summary>
    /// Tells other programs on this machine that a file changed: one UDP datagram holding the
    /// path (UTF-8), sent to the loopback address on the NotificationPort setting.
    /// </summary>
    public class ChangeNotificationSender
    {
        public void Send(string path)
        {
            using (var udp = new UdpClient())
            {
                byte[] data = Encoding.UTF8.GetBytes(path);
                udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Settings.Default.NotificationPort));
            }
        }
    }
}
