using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;

namespace Utilities.Device
{
  /// <summary>
  /// This class contains logic in order to modify the network capabilities of the device.
  /// </summary>
  public class DeviceNetworkSettings
  {
    #region Constants

    /// <summary>
    /// Every network change goes through this connection manager tool; each change is addressed by
    /// a service name, never by the interface name.
    /// </summary>
    const string ConnectionManagerCommand = "connmanctl";

    const string HostnameManagerCommand = "hostnamectl";

    const string ServiceCommand = "services";

    /// <summary>
    /// The trailing space matters: the service name is appended directly to this string to form the
    /// argument line.
    /// </summary>
    const string ServicePropertiesCommand = "services --properties ";

    #endregion

    #region Private Static Variables

    private static readonly Log4netExt Log = new Log4netExt(LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

    #endregion

    #region Public Methods

    /// <summary>
    /// This method fetches information regarding all ethernet network interfaces on the device
    /// </summary>
    /// <returns>A list of DeviceNetworkInterface objects</returns>
    public static List<DeviceNetworkInterface> GetNetworkInterfaces()
    {
      string standardOutput;
      string standardError;

      // The arguments are passed as one string, so each value placed in them must stay a single
      // token; the setters check this with IsSingleArgument.
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, ServiceCommand, ProcessStartType.Wait, out standardOutput, true, out standardError);

      // A failed listing yields an empty list, so every setter then finds no service and returns
      // false without running a command.
      if (status != 0)
      {
        return new List<DeviceNetworkInterface>();
      }

      //Convert Services Output to a string list
      string[] serviceStringList = Regex.Split(standardOutput, @"\s+");

      List<string> serviceNames = new List<string>();

      foreach (string serviceString in serviceStringList)
      {
        // Only ethernet and wifi service tokens are kept; other tokens from the listing are
        // dropped.
        if (serviceString.Contains("ethernet") || serviceString.Contains("wifi"))
        {
          serviceNames.Add(serviceString);
        }
      }

      //Format the results in corresponding network devices
      List<DeviceNetworkInterface> deviceNetworkInterfaces = new List<DeviceNetworkInterface>();

      foreach (string serviceName in serviceNames)
      {
        string propertiesOutput;
        string errorOutput;
        int serviceReturn = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, ServicePropertiesCommand + serviceName, ProcessStartType.Wait, out propertiesOutput,
                                                        true, out errorOutput);
        DeviceNetworkInterface networkInterface = null;

        // One failed properties query does not stop the scan; the service is still listed, with
        // empty properties.
        if (serviceReturn != 0)
        {
          networkInterface = new DeviceNetworkInterface(new Dictionary<string, object>(), serviceName);
        }
        else
        {
          networkInterface = new DeviceNetworkInterface(UniversalUnixParser.ParseProcessContent(propertiesOutput), serviceName);
        }

        deviceNetworkInterfaces.Add(networkInterface);
      }

      return deviceNetworkInterfaces;
    }

    /// <summary>
    /// Disable the IPv4 on the selected interface.
    /// </summary>
    /// <param name="interfaceName">The name of the device driver</param>
    /// <returns>True if it successed.</returns>
    public static bool DisableIPv4(string interfaceName)
    {
      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      string arguments = "config " + serviceNameToModify + " --ipv4 off";

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not disable IPv4 (returned {0}).", status));

      return false;
    }


    /// <summary>
    /// Set the IPv4 both in Network manager/configuration file and in ifconfig for immediate switch.
    /// </summary>
    /// <param name="interfaceName">The selected interface name</param>
    /// <param name="staticIP">The selected Ip address ("XXX.XXX.XXX.XXX")</param>
    /// <param name="netmask">The selected netmask ("XXX.XXX.XXX.XXX" or "XXX")</param>
    /// <param name="gateway">The selected gateway ("XXX.XXX.XXX.XXX" or "XXX")</param>
    public static bool SetStaticIP(string interfaceName, string staticIP, string netmask, string gateway)
    {
      // Each value must reach the tool as one plain argument; a space or leading dash would shift
      // or add options.
      if (!IsSingleArgument(staticIP) || !IsSingleArgument(netmask) || !IsSingleArgument(gateway))
      {
        Log.Error("Invalid static IP settings provided. Make sure to input a proper IP address.");
        return false;
      }

      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      string arguments = "config " + serviceNameToModify + " --ipv4 manual " + staticIP + " " + netmask + " " + gateway;

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not set the provided static IP address (returned {0}. Make sure to input a proper IP address.", status));

      return false;
    }

    /// <summary>
    /// Sets the DHCP both in Network manager/configuration file and in ifconfig for immediate switch.
    /// </summary>
    public static bool SetDHCP(string interfaceName)
    {
      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      string arguments = string.Format("config {0} --ipv4 dhcp", serviceNameToModify);

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not switch back to DHCP (returned {0}).", status));

      return false;
    }

    /// <summary>
    /// Configure the DNS to use the selected DNS servers
    /// </summary>
    /// <param name="interfaceName">The network device name</param>
    /// <param name="dnsServers">The string of DNS servers names to parse</param>
    /// <returns>true if passed, false if not</returns>
    public static bool SetDNSServerNames(string interfaceName, string dnsServers)
    {
      // A null list skips the check and the command gets "--nameservers " with nothing after it.
      if (dnsServers != null)
      {
        // Servers are space separated, so the list is split first and each part checked on its
        // own.
        foreach (string dnsServer in Regex.Split(dnsServers, @"\s+"))
        {
          if (!IsSingleArgument(dnsServer))
          {
            Log.Error("Invalid DNS server name provided: " + dnsServer);
            return false;
          }
        }
      }

      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      // The original string, spaces included, is appended, so each server becomes its own argument
      // to the tool.
      string arguments = "config " + serviceNameToModify + " --nameservers " + dnsServers;

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not set the server names {0} (returned {1}).", dnsServers, status));

      return false;
    }

    /// <summary>
    /// Disable the IPv6 on the selected interface.
    /// </summary>
    /// <param name="interfaceName">The name of the device driver</param>
    /// <returns>True if it successed.</returns>
    public static bool DisableIPv6(string interfaceName)
    {
      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      string arguments = "config " + serviceNameToModify + " --ipv6 off";

      string standardOutput;
      string standardError;

      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not disable IPv6 (returned {0}.", status));

      return false;
    }


    /// <summary>
    /// Set the IPv6 both in Network manager/configuration file and in ifconfig for immediate switch.
    /// </summary>
    /// <param name="interfaceName">The selected interface name</param>
    /// <param name="staticIP">The selected Ip address ("XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX")</param>
    /// <param name="prefixLen">The length of the prefix</param>
    /// <param name="gateway">The selected gateway ("XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX:XXXX" or "XXXX...::")</param>
    public static bool SetStaticIPv6(string interfaceName, string staticIP, uint prefixLen, string gateway)
    {
      // The prefix length is a uint, so it needs no check and cannot start with a dash.
      if (!IsSingleArgument(staticIP) || !IsSingleArgument(gateway))
      {
        Log.Error("Invalid static IPv6 settings provided. Make sure to input a proper IP address.");
        return false;
      }

      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      // Example: "config <service> --ipv6 manual fd00::10 64 fd00::1".
      string arguments = string.Format("config {0} --ipv6 manual {1} {2} {3}", serviceNameToModify, staticIP, prefixLen, gateway);

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not set the provided static IP address (returned {0}). Make sure to input a proper IP address.", status));


      return false;
    }

    /// <summary>
    /// Sets the IPv6 to DHCP both in network manager/configuration file and in ifconfig for immediate switch.
    /// </summary>
    public static bool SetIpv6DHCP(string interfaceName)
    {
      string serviceNameToModify = GetServiceNameFromInterfaceName(interfaceName);

      if (serviceNameToModify == null)
      {
        Log.Error("Unable to find the name of the service in charge of the '" + interfaceName + "' interface");
        return false;
      }

      // "auto" is the value the connection manager takes for automatic IPv6.
      string arguments = string.Format("config {0} --ipv6 auto", serviceNameToModify);

      string standardOutput;
      string standardError;
      int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could not switch back to DHCP (returned {0}).", status));

      return false;
    }

    /// <summary>
    /// Changes the hostname of the device.
    /// </summary>
    /// <param name="hostName">The new host name for the device</param>
    public static bool SetHostName(string hostName)
    {
      // A hostname with a space, quote, backslash or leading dash is refused before the command is
      // built.
      if (!IsSingleArgument(hostName))
      {
        Log.Error("Invalid hostname provided.");
        return false;
      }

      string arguments = "set-hostname " + hostName;

      string standardOutput;
      string standardError;

      int status = DeviceHelper.ExecuteProcess(HostnameManagerCommand, arguments, ProcessStartType.Wait, out standardOutput, true, out standardError);

      if (status == 0)
      {
        return true;
      }

      Log.Error(string.Format("Could change the hostname (returned {0} : {1}.", status, standardError));

      return false;
    }

    /// <summary>
    /// Get the name of the service that manages the given network interface
    /// </summary>
    /// <param name="interfaceName">Interface name</param>
    /// <returns>Name of the service</returns>
    private static string GetServiceNameFromInterfaceName(string interfaceName)
    {
      // Stays null when no service matches, which every caller treats as failure.
      string serviceName = null;
      // Each lookup lists all services again and queries each one's properties, so one setter
      // starts several processes.
      List<DeviceNetworkInterface> networkInterfaces = GetNetworkInterfaces();

      foreach (DeviceNetworkInterface networkInterface in networkInterfaces)
      {
        // Only services whose parsed properties hold an Ethernet entry can match; the first match
        // wins.
        if ((networkInterface.Ethernet != null) && (networkInterface.Ethernet.Interface == interfaceName))
        {
          serviceName = networkInterface.ServiceName;
          break;
        }
      }

      return serviceName;
    }

    /// <summary>
    /// Checks that a value is passed to the command as exactly one plain argument and not as an option
    /// </summary>
    /// <param name="value">Value to check</param>
    /// <returns>True if the value is a single plain argument</returns>
    private static bool IsSingleArgument(string value)
    {
      // Null or empty is accepted here; callers that need a value must check for it themselves.
      if (string.IsNullOrEmpty(value))
      {
        return true;
      }

      // A leading dash would make the tool read the value as an option.
      if (value[0] == '-')
      {
        return false;
      }

      foreach (char c in value)
      {
        // Whitespace would split the value into several arguments, and quotes or backslashes would
        // change how the argument string is split.
        if (char.IsWhiteSpace(c) || c == '"' || c == '\'' || c == '\\')
        {
          return false;
        }
      }

      return true;
    }

    #endregion
  }
}
