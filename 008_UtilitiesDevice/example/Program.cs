using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Mono.Unix;
using SV2.Types;
using Utilities.Device;

namespace Utilities.Device.Example
{
    /// <summary>
    /// Calls one member of each job of Utilities.Device and prints what comes back. run.sh runs it
    /// with the stand-ins (connmanctl, timedatectl, BusyBox's ping, a notify socket) in network and
    /// mount namespaces of its own, where eth0 is an interface of its own.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Network settings, over connmanctl.
            Console.WriteLine("SetStaticIP eth0: " + DeviceNetworkSettings.SetStaticIP("eth0", "192.168.10.20", "255.255.255.0", "192.168.10.1"));
            DeviceNetworkInterface eth0 = DeviceNetworkSettings.GetNetworkInterfaces().Find(i => i.Ethernet.Interface == "eth0");
            Console.WriteLine("GetNetworkInterfaces eth0: " + eth0.ServiceName + " " + eth0.IPV4.Method + " " + eth0.IPV4.Address + " " + eth0.IPV4.Netmask + " " + eth0.IPV4.Gateway);
            Console.WriteLine("IsAtLeastOneAddressAssigned: " + NetInterfaceMonitor.IsAtLeastOneAddressAssigned());

            // Time zone, over timedatectl.
            DeviceTime.ChangeTimeZone(DeviceTimeZone.EuropeParis);
            Console.WriteLine("RetrieveTimeZone: " + DeviceTime.RetrieveTimeZone());

            // IP changes: an address added to eth0 is reported by IPChanged.
            var changes = new BlockingCollection<IPChangedEventArgs>();
            var monitor = new NetInterfaceMonitor();
            monitor.IPChanged += (sender, change) => changes.Add(change);
            monitor.Start();
            Process.Start("ip", "address add 10.20.30.40/24 dev eth0").WaitForExit();
            IPChangedEventArgs added;
            while (changes.TryTake(out added, 5000) && added.IPAddress != "10.20.30.40")
            {
            }
            monitor.Stop();
            Console.WriteLine("IPChanged: " + added);

            // Ping, with /bin/ping.
            foreach (string host in new[] { "127.0.0.1", "nosuch.invalid" })
            {
                Console.WriteLine("ConcurrentPing " + host + ": " + LinuxPing.ConcurrentPing(host, 1, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1)));
            }

            // Watchdog: WatchdogListener sends WATCHDOG=1 to the notify socket (NOTIFY_SOCKET, WATCHDOG_USEC).
            using (var notify = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.Unspecified))
            {
                notify.Bind(new UnixEndPoint(Environment.GetEnvironmentVariable("NOTIFY_SOCKET")));
                notify.ReceiveTimeout = 5000;
                new WatchdogListener(() => true);
                var buffer = new byte[256];
                Console.WriteLine("WatchdogListener: " + Encoding.ASCII.GetString(buffer, 0, notify.Receive(buffer)));
            }

            // A protected file, saved and read back.
            string file = Path.Combine(Path.GetTempPath(), "example.protected");
            Console.WriteLine("ProtectedFile.Save: " + ProtectedFile.Save(file, "device secret"));
            string secret;
            Console.WriteLine("ProtectedFile.Restore: " + ProtectedFile.Restore(file, out secret) + " " + secret);

            // The watchdog's notify thread runs until WatchdogListener.Run sees SIGTERM.
            Environment.Exit(0);
        }
    }
}
