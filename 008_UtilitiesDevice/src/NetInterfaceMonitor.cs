using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using log4net;

namespace Utilities.Device
{
    /// <summary>
    /// Net interface monitor.
    /// </summary>
    public class NetInterfaceMonitor
    {
        /// <summary>
        /// Holds the name of the bonding driver's active slave and is read on every BONDINGCHANGE
        /// notification. Blank content means no slave is active.
        /// </summary>
        private const string BondingActiveSlaveInterface = "/sys/class/net/bond0/bonding/active_slave";
        private static readonly Log4netExt Log = new Log4netExt(
             LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable for the lifetime
        /// of this instance.
        /// </summary>
        private NativeMethods.OnIPChange netInterfaceHandler;

        /// <summary>
        /// True from a synthetic DELETE for the bond until the matching synthetic ADD. It stops
        /// either one from being raised twice in a row.
        /// </summary>
        private bool isDeleteProceed = false;

        public event EventHandler<IPChangedEventArgs> IPChanged;
        public static readonly string BondingInterfaceName = "bond0";

        /// <summary>
        /// Last processed eventMark per interface name. Notifications whose mark is not greater
        /// than this are dropped.
        /// </summary>
        private Dictionary<string, int> addressChangeEventMarkerByNetInterfaceName =
            new Dictionary<string, int>(2);

        /// <summary>
        /// Initializes a new instance of the <see cref="Utilities.Device.NetInterfaceMonitor"/> class.
        /// </summary>
        public NetInterfaceMonitor()
        {          
            this.netInterfaceHandler = OnIPChange;
        }

        /// <summary>
        /// Is at least one IP address assigned.
        /// </summary>
        public static Boolean IsAtLeastOneAddressAssigned()
        {
            // Becomes true on the first ethernet interface in state ready that has a non-blank
            // IPv4 address other than 127.0.0.1. The scan stops there.
            var isAddressAssignedToOneIface = false;
            foreach (var iface in DeviceNetworkSettings.GetNetworkInterfaces())
            {
               Log.Debug("NetInterface ID: " + (iface.Ethernet?.Interface ?? "None") + 
                         ", Interface=" + iface.InterfaceName + 
                         ", Service=" + iface.ServiceName + ", Type=" + iface.InterfaceType +
                         ", State=" + iface.InterfaceState + ", Connection method = " + (iface.Ethernet?.Method ?? "None") +
                         ", IPv4=" + (iface.IPV4?.Address ?? "None"));
                if (iface.InterfaceType == "ethernet" && iface.InterfaceState == "ready" &&
                    iface.IPV4 != null && !string.IsNullOrWhiteSpace(iface.IPV4.Address) &&
                    iface.IPV4.Address.Trim() != "127.0.0.1")
                {
                    isAddressAssignedToOneIface = true;
                    break;
                }
            }
            return isAddressAssignedToOneIface;
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
            // Native monitoring starts only once someone subscribes to IPChanged. Otherwise an
            // exception is thrown and nothing is started.
            if (IPChanged != null)
            {
                NativeMethods.StartMonitoringIPChangesV6 (this.netInterfaceHandler);
            }
            else
            {
                throw new Exception ("Must instanciate at least one callback before Starting");
            }
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop()
        {
            NativeMethods.StopMonitoringIPChanges();
        }

        /// <summary>
        /// Callback function used by native function.
        /// </summary>
        /// <param name="returnData">Return data.</param>
        internal void OnIPChange(ref NativeMethods.InterfaceChangeValue returnData)
        {
            Log.Debug(string.Format("{0}: Data received from native lib {1}", "NetInterfaceMonitor", returnData));
            EventHandler<IPChangedEventArgs> handler = IPChanged;

            var interfaceName = string.Empty;
            var currentBondIfaceName = string.Empty;
            var isNotBoundInterfaceAnymore = false;
            var isBoundInterfaceActiveAgain = false;
            
            // We treat special cases in case the notified operation is a bonding driver change
            // i.e. the case when the bonding driver amends the name of the bonding interface
            // to match its own one and the case when one or the other interface is not activated anymore
            if (returnData.Operation == OperationType.BONDINGCHANGE)
            {
                // A missing active_slave file ends processing without raising any event.
                try
                {
                    currentBondIfaceName = GetInterfaceNameFromFile();
                }
                catch (FileNotFoundException)
                {
                    // the bonding driver file is not found, it's not supposed to happen
                    Log.Error("The bonding driver file is not found, " +
                              "it's not supposed to happen.");
                    return;
                }
                // A blank slave while no delete is pending becomes a synthetic DELETE. A non-blank
                // slave while a delete is pending becomes a synthetic ADD. Both are reported as
                // bond0.
                isNotBoundInterfaceAnymore = string.IsNullOrWhiteSpace(currentBondIfaceName) && !isDeleteProceed;
                isBoundInterfaceActiveAgain = !string.IsNullOrWhiteSpace(currentBondIfaceName) && isDeleteProceed;

                // we have to amend the interface name because the bonding driver changed it from eth0 to bond0 and we come here through eth0 change events
                interfaceName = (isBoundInterfaceActiveAgain || isNotBoundInterfaceAnymore) ? BondingInterfaceName : currentBondIfaceName;
            }
            else
            {
                interfaceName = returnData.InterfaceName;
            }

            // we "create" an artificial adding or a deleting operation in two cases
            // => first, when either the Eth0 or the Eth1 changed and the previously down interface (eth0 or eth1) has now both 
            // interfaces Up
            // => or when the currently Up interface changed by Eth0 or Eth1 goes no-carrier while the other one is still Up
            OperationType netOperation;
            if (isNotBoundInterfaceAnymore)
            {
                netOperation = OperationType.DELETE;
                isDeleteProceed = true;
            }
            else if (isBoundInterfaceActiveAgain)
            {
                netOperation = OperationType.ADD; // == Carrier: OK
                isDeleteProceed = false;
            }
            else
            {
                netOperation = returnData.Operation;
            }

            // For anything but ADD, the address text is replaced by the operation's friendly
            // string; for example, DELETE reports "None".
            var ipAddress = GetIpAddress(netOperation, returnData.IPAdress);
            if (!this.addressChangeEventMarkerByNetInterfaceName.TryGetValue(interfaceName, out var lastProcessedMark))
            {
                lastProcessedMark = -1; // to make sure the first notification is fully processed
            }

            // The comparison is strictly greater, so a repeated mark is treated as already
            // handled. Marks are tracked per interface name, so bond0 and the ethX interfaces
            // never suppress each other.
            if (returnData.eventMark > lastProcessedMark)
            {
                addressChangeEventMarkerByNetInterfaceName[interfaceName] = returnData.eventMark;

                Log.Info($"IP change notification #{returnData.eventMark} received: " +
                         $"{interfaceName} changed to {ipAddress}");

                // Handlers run synchronously inside the native callback. The local copy taken at
                // the top keeps a concurrent unsubscribe from nulling the event mid-call.
                handler?.Invoke(this, new IPChangedEventArgs(netOperation, interfaceName, ipAddress));

            }
            else
            {
                // There is nothing we can do, the trigger driven updates is not at our control

                Log.Debug($"IP change notification received out-of-order: last processed was #{lastProcessedMark}, " +
                          $"just received #{returnData.eventMark}: {interfaceName} changed to {ipAddress}. Notification ignored!");
            }
        }

        /// <summary>
        /// Only ADD carries the address from the notification. Other operations get a placeholder
        /// text, and an operation without a friendly string throws.
        /// </summary>
        private string GetIpAddress(OperationType operationType, string ipAddressFromData)
        {
            if (operationType != OperationType.ADD)
            {
                return operationType.ToFriendlyString();
            }

            return ipAddressFromData;
        }

        private String GetInterfaceNameFromFile()
        {
            if (File.Exists(BondingActiveSlaveInterface))
            {
                // Only newlines are stripped so the value compares as a bare interface name; other
                // whitespace is kept.
                return File.ReadAllText(BondingActiveSlaveInterface).Replace("\n", string.Empty);
            }
            throw new System.IO.FileNotFoundException();
        }


    }

    /// <summary>
    /// Net interface changed event arguments.
    /// </summary>
    public class IPChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Utilities.Device.IPChangedEventArgs"/> class.
        /// </summary>
        /// <param name="operation">Operation.</param>
        /// <param name="interfaceName">Interface name.</param>
        /// <param name="ipAddress">IP address.</param>
        public IPChangedEventArgs(OperationType operation, string interfaceName, string ipAddress)
        {
            Operation = operation;
            InterfaceName = interfaceName;
            IPAddress = ipAddress;
        }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public OperationType Operation { get; private set; }
        /// <summary>
        /// Gets the name of the interface.
        /// </summary>
        /// <value>The name of the interface.</value>
        public string InterfaceName { get; private set; }
        /// <summary>
        /// Gets the IP address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IPAddress { get; private set; }

        /// <summary>
        /// Returns value of properties in the specified format.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: {1}={2} | {3}={4} | ", nameof(IPChangedEventArgs), nameof(Operation), Operation, nameof(InterfaceName), InterfaceName) +
                $"{nameof(IPAddress)}={IPAddress}";
        }
    }
}
