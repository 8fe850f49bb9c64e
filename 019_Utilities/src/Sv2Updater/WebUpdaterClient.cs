/*
 * Talks to a device's HTTPS updater web service to identify the device, decide whether it needs a
 * firmware update, upload the package files and start the update. It also offers maintenance calls
 * for reboots, logs, network settings, time, credentials and configuration. The constructor runs
 * ContactDevice, which reads the service version and device info and matches them against the
 * package contents in the source folder. When a matching entry needs updating, it locks the device
 * and sets the status to RequiresUpdate, and StartUpdateProcess proceeds from that state alone.
 * Requests go through WebServiceGet, WebServicePost and WebServiceDelete, which return an empty
 * string on failure, and responses are read by plain string splitting. Several instance fields tie
 * the calls together: hostAddress goes into the lock, unlock and transfer bodies, StartTransfer
 * records a sessionID that StartUpdate sends, and WebServiceVersion gates the version-dependent
 * features.
 */
using log4net;
using Matrox;
using MelvaDex.Configure;
using Newtonsoft.Json;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;

namespace Sv2Updater
{
  public class WebUpdaterClient
  {
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    // The devices answer HTTPS with a self-signed certificate; each request accepts it on its own.
    private static readonly RemoteCertificateValidationCallback AcceptDeviceCertificate = (sender, certificate, chain, sslPolicyErrors) => { return true; };

    /// <summary>
    /// Results reported by the device operations; DeviceStatus holds the value last set by
    /// ContactDevice or StartUpdateProcess, while other methods return their own Status without
    /// storing it.
    /// </summary>
    public enum Status
    {
      Success, RequiresUpdate, UpToDate, Locked, Unsupported, NotFound, Incompatible, Unauthorized, UpdatePackageRejected, UpdateProcessFailed
    }

    private const string RemoteSourceFolder = "/tmp/firmwareupdate/";
    private string userName;
    private SecureString password;
    /// <summary>
    /// This machine's first non-loopback IPv4 address, or its host name if no such address was
    /// found; it identifies this machine in the lock, unlock and transfer request bodies.
    /// </summary>
    private string hostAddress;
    /// <summary>
    /// Set by StartTransfer from the "SessionID" item of the transfer response and sent by
    /// StartUpdate; it keeps its previous value when a transfer response carries no SessionID.
    /// </summary>
    private string sessionID;
    private string primaryComponentName;
    private string primaryComponentVersion;
    private int hardwareVersion;
    private string sourceFolder;
    /// <summary>
    /// Copy of the package entry that matched this device during full detection; SupportedProduct
    /// reports whether one was found.
    /// </summary>
    private MatroxSv2FirmwareComponents.UpdatePackageContents updatePackage;
    /// <summary>
    /// Every package entry read from sourceFolder; StartUpdateProcess copies the files of all of
    /// them when copyAllPackageFiles is true.
    /// </summary>
    private List<MatroxSv2FirmwareComponents.UpdatePackageContents> fileContentsList;
    /// <summary>
    /// Created only when ContactDevice reaches RequiresUpdate; the FTP branch of CopyFile depends
    /// on it.
    /// </summary>
    private FtpCommunication ftpCommunication;
    private Status deviceStatus;
    /// <summary>
    /// Used in place of userName and password when WebServicePost or WebServiceDelete is called
    /// with bUseDefaultAdmin, as Unlock's second attempt does.
    /// </summary>
    private string defaultUserName;
    private SecureString defaultPassword;
    /// <summary>
    /// This field and certificateSigned are filled as a side effect of every WebServicePost that
    /// gets a response, and stay unchanged if the certificate cannot be read.
    /// </summary>
    private DateTime certificateExpirationDate;
    private bool certificateSigned;

    /// <summary>
    /// Address, sourceFolder and both credential pairs must be assigned before ContactDevice runs,
    /// because detection reads them; DeviceStatus is therefore meaningful as soon as construction
    /// returns.
    /// </summary>
    public WebUpdaterClient(string address, string userName, SecureString password, string sourceFolder, bool fullDetection = true, bool updateAllSelectedComponents = false)
    {
      // ORing adds TLS 1.2 while keeping any protocols already enabled; ServicePointManager
      // settings apply to every later request in the process.
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
      defaultUserName = "default";
      this.Address = address;
      defaultUserName += "Admin";
      this.sourceFolder = sourceFolder;
      defaultPassword = GetSecureString("<default-admin-password>");
      this.userName = userName;
      this.password = password;
      primaryComponentVersion = string.Empty;
      // Unsupported is the status left behind when full detection finds no package entry for this
      // device.
      deviceStatus = Status.Unsupported;
      ContactDevice(fullDetection, updateAllSelectedComponents);
    }

    /// <summary>
    /// Private, so code outside the class can only construct through the public constructor, which
    /// contacts the device.
    /// </summary>
    private WebUpdaterClient() {
      return;
    }

    public static string FixIPv6Address(string uri, bool isAddressOnly = false)
    {
      string fixedUri = uri;

      try
      {
        string[] chunks = null;
        string addressField = null;
        if (isAddressOnly)
        {
          addressField = uri;
        }
        else
        {
          // Index 1 is everything after the scheme; a URI with no "://" makes it throw, which the
          // empty catch turns into returning the input unchanged.
          chunks = uri.Split(new string[] { "://" }, StringSplitOptions.RemoveEmptyEntries);
          chunks = chunks[1].Split('/');
          addressField = chunks[0];
          chunks = addressField.Split(':');
        }

        // More than two colon-separated parts can only come from an IPv6 literal, since a host
        // with a port yields exactly two.
        if ((isAddressOnly) || (chunks.Length > 2))
        {
          IPAddress address;
          // The regex check skips hosts already written as "[...]" so they are not bracketed
          // twice.
          if (IPAddress.TryParse(addressField, out address) && (address.AddressFamily == AddressFamily.InterNetworkV6) && (!Regex.IsMatch(addressField, "^\\[.*?\\]$")))
          {
            fixedUri = fixedUri.Replace(addressField, "[" + addressField + "]");
          }
        }
      }
      catch { }

      return fixedUri;
    }

    /// <summary>
    /// Finds this machine's address, checks the service version and, on full detection, fills the
    /// device properties from the info endpoint. It then looks for the first package entry whose
    /// manufacturer, product identifiers, excluded revisions and hardware range fit the device. If
    /// the primary component's version differs from the package's first listed version, or
    /// updateAllSelectedComponents is set, it locks the device, creates the FTP helper and sets
    /// RequiresUpdate. An equal version gives UpToDate, and a failed lock leaves Locked or
    /// Unauthorized.
    /// </summary>
    public void ContactDevice(bool fullDetection, bool updateAllSelectedComponents)
    {
      try
      {
        // Starting from the host name leaves a usable value in hostAddress when no suitable IPv4
        // address is listed.
        hostAddress = Dns.GetHostName();
        foreach (var address in Dns.GetHostEntry(hostAddress).AddressList)
        {
          if (address.AddressFamily.ToString() == "InterNetwork")
          {
            if (address.ToString() != "127.0.0.1")
            {
              hostAddress = address.ToString();
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Debug("WebUpdaterService initializer threw an exception while attempting to get its host address", ex);
      }

      bool found = false;
      try
      {
        found = true;
      }
      catch (Exception ex)
      {
        Log.Debug("WebUpdaterService initializer threw an exception while attempting to ping the device", ex);
      }

      if (found)
      {
        // Passing false reads the version immediately instead of first polling IsUpdateRunning.
        UpdateWebServiceVersion(false);
        // CurrentVersion stays -1 when the version request or its parsing failed, and any reported
        // MinimumSupportedVersion above zero is also treated as incompatible; both cases stop
        // detection here.
        if ((WebServiceVersion.CurrentVersion == -1) || (WebServiceVersion.MinimumSupportedVersion > 0))
        {
          deviceStatus = Status.Incompatible;
        }
        else if (fullDetection)
        {
          // The same pair list is searched again below for the primary component's version, so
          // names not handled in the switch still matter.
          List<NameValuePair> devices = GetDeviceInfo(Address);

          foreach (var item in devices)
          {
            switch (item.Name)
            {
              case "PRODUCTNAME": ProductName = item.Value; break;
              // int.TryParse sets hardwareVersion to 0 when the value is not an integer.
              case "HARDWAREVERSION": int.TryParse(item.Value, out hardwareVersion); break;
              case "SERIALNUMBER": SerialNumber = item.Value; break;
              case "PCBNUMBER": PcbNumber = item.Value; break;
              case "SUBSYSID": SubsysID = item.Value; break;
              case "UPNPDEVICEPREFIX": UPnPDevicePrefix = item.Value; break;
              case "MANUFACTURER": Manufacturer = item.Value; break;
              case "MANUFACTURERURL": ManufacturerUrl = item.Value; break;
              case "MODELDESCRIPTION": ModelDescription = item.Value; break;
              case "MODELURL": ModelUrl = item.Value; break;
              default: break;
            }
          }

          MatroxSv2FirmwareComponents fwComponents = new MatroxSv2FirmwareComponents();
          fileContentsList = fwComponents.ReadContentsFile(sourceFolder);

          foreach (var upc in fileContentsList)
          {
            // An entry that names no manufacturer applies to devices from any manufacturer.
            if ((upc.Manufacturer == Manufacturer) || (string.IsNullOrWhiteSpace(upc.Manufacturer)))
            {
              bool supportedDevice = false;
              foreach (var productIdentifier in upc.ProductIdentifierList)
              {
                // An identifier of the form "PCB:SUBSYS" needs PcbNumber to start with the first
                // part and SubsysID to equal the second ignoring case; for example "ABC-01:00ff"
                // matches PcbNumber "ABC-01-R2" with SubsysID "00FF". An identifier without a
                // colon is a plain prefix match on PcbNumber.
                if (productIdentifier.Contains(":"))
                {
                  string[] pcbSubsysPid = productIdentifier.Split(':');
                  if ((PcbNumber.StartsWith(pcbSubsysPid[0]))
                      &&
                      (SubsysID.ToUpper() == pcbSubsysPid[1].ToUpper()))
                  {
                    supportedDevice = true;
                    break;
                  }
                }
                else
                {
                  if (PcbNumber.StartsWith(productIdentifier))
                  {
                    supportedDevice = true;
                    break;
                  }
                }
              }
              // An exact match in the excluded revision list overrides any prefix match above.
              if (supportedDevice && upc.ExcludedPcbRevisionList.Count > 0)
              {
                foreach (var excludedPcbRevision in upc.ExcludedPcbRevisionList)
                {
                  if (PcbNumber == excludedPcbRevision)
                  {
                    supportedDevice = false;
                    break;
                  }
                }
              }
              if (supportedDevice)
              {
                // A hardware version outside the inclusive minimum to maximum range skips this
                // entry, and the search continues with later entries.
                if ((this.hardwareVersion < upc.MinimumHardwareVersion) || (this.hardwareVersion > upc.MaximumHardwareVersion))
                {
                  continue;
                }
                // The first entry that passes every check is used; each path below returns, so
                // later entries are never considered.
                updatePackage = MatroxSv2FirmwareComponents.Copy(upc);
                foreach (var item in upc.FirmwareComponentList)
                {
                  // Each branch inside this block leaves the loop or the method, so only the first
                  // Primary component of the entry is examined.
                  if (item.ComponentImportance == MatroxSv2FirmwareComponents.Importance.Primary)
                  {
                    primaryComponentName = item.Name;
                    // The device reports each component's version under the component's own name
                    // in the info response; primaryComponentVersion stays empty if no such pair
                    // exists.
                    foreach (var device in devices)
                    {
                      if (device.Name == primaryComponentName)
                      {
                        primaryComponentVersion = device.Value;
                        break;
                      }
                    }

                    // The comparison is an exact string match against the first listed version; an
                    // equal value means no lock is taken and nothing is copied.
                    if (updateAllSelectedComponents == false)
                    {
                      if (item.VersionList[0] == primaryComponentVersion)
                      {
                        deviceStatus = Status.UpToDate;
                        return;
                      }
                    }

                    deviceStatus = Lock();
                    // Locked or Unauthorized is kept as the final status, because the break is
                    // followed by the return below.
                    if (deviceStatus != Status.Success)
                    {
                      break;
                    }

                    // The FTP helper is given an empty user name and password.
                    ftpCommunication = new FtpCommunication(string.Empty, new SecureString());
                    deviceStatus = Status.RequiresUpdate;
                    return;
                  }
                }
                // Reached when a matching entry has no Primary component or the lock failed,
                // leaving the status at Unsupported or at the lock result respectively.
                return;
              }
            }
          }
        }
        else
        {
          // Without full detection only version compatibility is checked; the status is Success,
          // not RequiresUpdate, so StartUpdateProcess will not copy anything.
          deviceStatus = Status.Success;
        }
      }
      else
      {
        deviceStatus = Status.NotFound;
      }
    }
    public string Address { get; set; }
    public string ProductName { get; private set; }
    public int HardwareVersion { get { return hardwareVersion; } }
    public string SerialNumber { get; private set; }
    public string PcbNumber { get; private set; }
    public string SubsysID { get; private set; }
    public string UPnPDevicePrefix { get; private set; }
    public string Manufacturer { get; private set; }
    public string ManufacturerUrl { get; private set; }
    public string ModelDescription { get; private set; }
    public string ModelUrl { get; private set; }
    /// <summary>
    /// Null until ContactDevice calls UpdateWebServiceVersion; feature methods compare
    /// CurrentVersion against thresholds such as above 2, at least 5 and at least 9.
    /// </summary>
    public VersionInformation WebServiceVersion { get; private set; }

    /// <summary>
    /// The primary component version the device reported, or empty when detection never found it.
    /// </summary>
    public string Version { get { return primaryComponentVersion; } }
    public bool SupportedProduct { get { return updatePackage != null; } }
    public Status DeviceStatus { get { return deviceStatus; } }
    public DateTime CertificateExpirationDate { get { return certificateExpirationDate; } }
    public bool CertificateSigned { get { return certificateSigned; } }

    /// <summary>
    /// An IP literal is returned as given; anything else is resolved by DNS and may come back null.
    /// </summary>
    public static string GetIPAddressFromUnknownAddress(string address)
    {
      return IsIpAddress(address) ? address : GetIpAddressFromDnsAddress(address);
    }

    public static bool IsIpAddress(string address)
    {
      IPAddress ip;
      return IPAddress.TryParse(address, out ip);
    }

    /// <summary>
    /// Takes the first resolved address whatever its family, so the result can be an IPv6 address;
    /// it returns null on a lookup error or an empty list.
    /// </summary>
    public static string GetIpAddressFromDnsAddress(string dnsAddress)
    {
      string ipAddress = null;
      try
      {
        IPHostEntry hostEntry = Dns.GetHostEntry(dnsAddress);
        if (hostEntry.AddressList.Length > 0)
        {
          ipAddress = hostEntry.AddressList[0].ToString();
        }
      }
      catch (Exception)
      {
      }

      return ipAddress;
    }

    /// <summary>
    /// The result is made read-only so later code cannot append to it; a null argument throws at
    /// the Length access.
    /// </summary>
    public static SecureString GetSecureString(string insecureString)
    {
      var secureString = new SecureString();
      for (var i = 0; i < insecureString.Length; i++)
      {
        secureString.AppendChar(insecureString[i]);
      }
      secureString.MakeReadOnly();

      return secureString;
    }

    /// <summary>
    /// NetworkCredential's Password property converts the secure string back to plain text for
    /// building Basic authentication headers.
    /// </summary>
    public static string GetString(SecureString secureString)
    {
      return new System.Net.NetworkCredential(string.Empty, secureString).Password;
    }

    /// <summary>
    /// Unauthenticated GET whose JSON body is deserialized with ServiceStack's FromJson; any
    /// exception is logged and yields null.
    /// </summary>
    public static List<DeviceNetworkInterface> GetNetworkInterfaces(string address)
    {
      List<DeviceNetworkInterface> info = null;
      try
      {
        info = WebServiceGet("https://" + address + "/api/shared/networkinterfaces", null, null).FromJson<List<DeviceNetworkInterface>>();
      }
      catch (Exception ex)
      {
        Log.Debug("GetUpdaterServiceVersion threw an exception while attempting to get its host address", ex);
      }

      return info;
    }

    /// <summary>
    /// The defaults of -1 and 0 are what a failed or unparsable request leaves, and ContactDevice
    /// treats -1 as Incompatible. For example, a response
    /// {"CurrentVersion":"7","MinimumSupportedVersion":"0"} yields 7 and 0, while items with
    /// non-integer values are ignored.
    /// </summary>
    public static VersionInformation GetUpdaterServiceVersion(string address)
    {
      VersionInformation vi = new VersionInformation();
      vi.CurrentVersion = -1;
      vi.MinimumSupportedVersion = 0;
      try
      {
        List<NameValuePair> response = GetItemListFromResponseString(WebServiceGet("https://" + address + "/api/updater/version"));
        foreach (var item in response)
        {
          int number = -1;
          if (int.TryParse(item.Value, out number))
          {
            if (item.Name == "CurrentVersion")
            {
              vi.CurrentVersion = number;
            }
            else if (item.Name == "MinimumSupportedVersion")
            {
              vi.MinimumSupportedVersion = number;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Debug("GetUpdaterServiceVersion threw an exception while attempting to get its host address", ex);
      }

      return vi;
    }

    /// <summary>
    /// A failed GET returns an empty string, which parses to an empty list rather than throwing.
    /// </summary>
    public static List<NameValuePair> GetDeviceInfo(string address)
    {
      return GetItemListFromResponseString(WebServiceGet("https://" + address + "/api/updater/info"));
    }

    /// <summary>
    /// With wait set, polls every 5 seconds with no time limit; a request failure returns an empty
    /// string, which IsUpdateRunning counts as running, so an unreachable device keeps the loop
    /// going.
    /// </summary>
    public void UpdateWebServiceVersion(bool wait = true)
    {
      if (wait)
      {
        while (IsUpdateRunning() == true)
        {
          Thread.Sleep(5000);
        }
      }
      WebServiceVersion = GetUpdaterServiceVersion(Address);
    }

    /// <summary>
    /// A boot path ending in "1" counts as maintenance mode. An empty path, as when the device does
    /// not answer mid-reboot, waits 5 seconds without using a try. Otherwise up to three reboot
    /// requests are sent, each followed by 30 seconds. Service versions 2 and below skip all of
    /// this.
    /// </summary>
    public void RebootIntoMaintenanceMode()
    {
      if (WebServiceVersion.CurrentVersion > 2)
      {
        bool inMaintenanceMode = false;
        int tries = 0;
        while ((inMaintenanceMode == false) && (tries < 3))
        {
          string bootPath = GetBootPath();
          if (string.IsNullOrWhiteSpace(bootPath))
          {
            Thread.Sleep(5000);
          }
          else if (bootPath.EndsWith("1"))
          {
            inMaintenanceMode = true;
          }
          else
          {
            tries++;
            Reboot(true);
            Thread.Sleep(30000);
          }
        }
      }
    }

    /// <summary>
    /// Mirror of RebootIntoMaintenanceMode that treats a boot path ending in "3" as standard mode
    /// and requests ordinary reboots.
    /// </summary>
    public void RebootIntoStandardMode()
    {
      if (WebServiceVersion.CurrentVersion > 2)
      {
        bool inStandardMode = false;
        int tries = 0;
        while ((inStandardMode == false) && (tries < 3))
        {
          string bootPath = GetBootPath();
          if (string.IsNullOrWhiteSpace(bootPath))
          {
            Thread.Sleep(5000);
          }
          else if (bootPath.EndsWith("3"))
          {
            inStandardMode = true;
          }
          else
          {
            tries++;
            Reboot(false);
            Thread.Sleep(30000);
          }
        }
      }
    }

    /// <summary>
    /// Requests a standard reboot, waits 20 seconds, then polls the boot path up to three times 15
    /// seconds apart; any non-empty answer counts as rebooted. Service versions 2 and below return
    /// false without rebooting.
    /// </summary>
    public bool ForceReboot()
    {
      bool rebooted = false;
      if (WebServiceVersion.CurrentVersion > 2)
      {
        Reboot(false);
        Thread.Sleep(20000);

        int attempts = 0;
        while ((rebooted == false) && (attempts < 3))
        {
          string bootPath = GetBootPath();

          if (string.IsNullOrWhiteSpace(bootPath))
          {
            attempts++;
            Thread.Sleep(15000);
          }
          else
          {
            rebooted = true;
          }
        }
      }
      return rebooted;
    }

    /// <summary>
    /// Runs only when ContactDevice left RequiresUpdate. It gathers the file list, opens a transfer
    /// session, copies each file and verifies it by MD5 through CopyFile, then asks the device to
    /// start the update. Every other outcome, including being called in another state, sets
    /// UpdatePackageRejected.
    /// </summary>
    public bool StartUpdateProcess(int parameter, bool useHttp = false, bool copyAllPackageFiles = true)
    {
      bool updateAccepted = false;

      if (deviceStatus == Status.RequiresUpdate)
      {
        long totalSize = 0;
        List<string> requiredFiles = null;

        if (copyAllPackageFiles)
        {
          requiredFiles = new List<string>();
          // Files from all package entries are merged without duplicates, so a file shared by
          // several entries is copied once.
          foreach (var fc in fileContentsList)
          {
            var list = MatroxSv2FirmwareComponents.GetRequiredFilesList(fc, sourceFolder, true, out totalSize);
            foreach (var item in list)
            {
              if (!requiredFiles.Contains(item))
              {
                requiredFiles.Add(item);
              }
            }
          }
        }
        else
        {
          requiredFiles = MatroxSv2FirmwareComponents.GetRequiredFilesList(updatePackage, sourceFolder, true, out totalSize);
        }

        // The return value is not checked here; a failed start shows up as failed copies or a
        // rejected StartUpdate.
        StartTransfer(useHttp);
        bool filesCopied = true;
        foreach (var requiredFile in requiredFiles)
        {
          // An entry can name several files separated by spaces, and each is joined directly to
          // sourceFolder, which therefore needs a trailing separator: "C:\pkg\" with "a.bin b.bin"
          // gives "C:\pkg\a.bin" and "C:\pkg\b.bin".
          string[] filenames = requiredFile.Split(' ');
          foreach (var filename in filenames)
          {
            if (File.Exists(sourceFolder + filename))
            {
              if (useHttp)
              {
                filesCopied &= CopyFile(sourceFolder + filename, useHttp);
              }
              else
              {
                filesCopied &= CopyFile(sourceFolder + filename, useHttp);

                // After an FTP failure the method switches to HTTP for the rest of this call,
                // opens a new HTTP transfer session, which may replace sessionID, and retries the
                // same file once.
                if (!filesCopied)
                {
                  useHttp = true;
                  StartTransfer(useHttp);
                  filesCopied = CopyFile(sourceFolder + filename, useHttp);
                }
              }

              if (!filesCopied)
              {
                break;
              }
            }
            else
            {
              // A file missing locally stops all copying, so the update is never started.
              filesCopied = false;
              break;
            }
          }
          if (!filesCopied)
          {
            break;
          }
        }

        if (filesCopied)
        {
          // StartUpdate sends the sessionID from the most recent StartTransfer, which is the HTTP
          // session if the fallback above ran.
          updateAccepted = StartUpdate(parameter);
        }
      }

      if (updateAccepted)
      {
        deviceStatus = Status.Success;
      }
      else
      {
        deviceStatus = Status.UpdatePackageRejected;
      }

      return updateAccepted;
    }

    /// <summary>
    /// Success is judged by the word "Success" appearing anywhere in the response; an empty
    /// response counts as failure.
    /// </summary>
    public bool SetOemBrand(string info2)
    {
      return WebServicePost("https://" + Address + "/api/updater/oem", info2, true).Contains("Success");
    }

    /// <summary>
    /// An empty or failed response gives a one-element list holding an empty string; any carriage
    /// returns stay at the line ends.
    /// </summary>
    public List<string> GetLog(bool extraLog = false)
    {
      string response = WebServiceGet("https://" + Address + "/api/updater/" + (extraLog ? "extralog" : "log"));
      List<string> logs = new List<string>();
      foreach (var line in response.Split('\n'))
      {
        logs.Add(line);
      }
      return logs;
    }

    /// <summary>
    /// An empty response, which includes a 401 or any other request failure, or an unrecognised
    /// one, is reported as Unauthorized; another updater's lock or an update in progress is
    /// reported as Locked.
    /// </summary>
    public Status Lock()
    {
      Status status = Status.Unauthorized;

      string response = WebServicePost("https://" + Address + "/api/updater/lock", "{\"hostAddress\":\"" + hostAddress + "\"}", true);
      if (!string.IsNullOrWhiteSpace(response))
      {
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
        else if (response.Contains("LockedByOtherUpdater") || response.Contains("UpdateInProgress"))
        {
          status = Status.Locked;
        }
      }
      return status;
    }

    /// <summary>
    /// When the first request returns nothing, it is repeated with the default administrator
    /// credentials. Unlike Lock, "UpdateInProgress" is not mapped to Locked here.
    /// </summary>
    public Status Unlock()
    {
      Status status = Status.Unauthorized;

      string response = WebServicePost("https://" + Address + "/api/updater/unlock", "{\"hostAddress\":\"" + hostAddress + "\"}", true);
      if (string.IsNullOrWhiteSpace(response))
      {
        response = WebServicePost("https://" + Address + "/api/updater/unlock", "{\"hostAddress\":\"" + hostAddress + "\"}", true, true);
      }

      if (!string.IsNullOrWhiteSpace(response))
      {
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
        else if (response.Contains("LockedByOtherUpdater"))
        {
          status = Status.Locked;
        }
      }
      return status;
    }

    public string GetFileMd5(string fileName)
    {
      string response = WebServiceGet("https://" + Address + "/api/updater/md5?FileName=" + fileName);
      string md5 = string.Empty;
      //  Normal output: { "sample.bit" : "8aafc5a5aaf23e9c55d1dfdb3c53788e" }
      string[] chunks = response.Split(new string[] { "{\"", "\"}", "\":\"" }, StringSplitOptions.RemoveEmptyEntries);
      // For the response {"sample.bit":"8aafc5"} the three delimiters leave exactly "sample.bit"
      // and "8aafc5", so the second part is the hash. Any other shape, including an empty failed
      // response, gives an empty string, which CopyFile treats as a mismatch.
      if (chunks.Length == 2)
      {
        md5 = chunks[1];
      }
      return md5;
    }

    /// <summary>
    /// Returns true only when the response contains "busy"; "running", "stopped", an empty response
    /// or a service below version 5 all give false.
    /// </summary>
    public bool GetPanoptoState()
    {
      bool state = false;
      if (WebServiceVersion.CurrentVersion >= 5)
      {
        //  Expected to return "running", "stopped" or "busy"
        string response = WebServiceGet("https://" + Address + "/api/updater/panoptostate");
        if (!string.IsNullOrWhiteSpace(response))
        {
          state = response.Contains("busy");
        }
      }

      return state;
    }

    /// <summary>
    /// The change is posted with the current credentials, and the new name and password are stored
    /// only after "Success", so later calls authenticate as the new user. A failed post returns
    /// Unsupported, the same as an old service.
    /// </summary>
    public Status SetUser(string name, SecureString password)
    {
      Status status = Status.Unsupported;

      if (WebServiceVersion.CurrentVersion >= 9)
      {
        string pwd = GetString(password);
        string message = "{\"Name\":\"" + name + "\",\"Password\":\"" + Uri.EscapeDataString(pwd) + "\"}";
        string response = WebServicePost("https://" + Address + "/api/shared/change_configure_credential", message, true);
        if (response.Contains("Success"))
        {
          this.userName = name;
          this.password = password;
          status = Status.Success;
        }
      }

      return status;
    }

    /// <summary>
    /// An empty response, an old service or a parse exception gives Unsupported. A device answer of
    /// "No configuration found" gives Success with configuration left null, so callers must check
    /// both.
    /// </summary>
    public Status GetPanoptoConfiguration(out PanoptoConfiguration configuration)
    {
      Status status = Status.Unsupported;
      configuration = null;

      if (WebServiceVersion.CurrentVersion >= 9)
      {
        string response = WebServiceGet("https://" + Address + "/api/panopto/public/configure", userName, password);
        if (!string.IsNullOrWhiteSpace(response))
        {
          status = Status.Success;
          if (!response.Contains("No configuration found"))
          {
            try
            {
              configuration = PanoptoConfiguration.Deserialize(response);
            }
            catch
            {
              status = Status.Unsupported;
            }
          }
        }
      }
      return status;
    }

    public Status SetPanoptoConfiguration(PanoptoConfiguration configuration)
    {
      Status status = Status.Unsupported;

      if (WebServiceVersion.CurrentVersion >= 9)
      {
        // Double quotes in the serialized text become single quotes so it can sit unquoted as the
        // Settings value: serialized {"A":1} is sent as {"Settings": {'A':1}}.
        string respSettings = configuration.Serialize();
        respSettings = respSettings.Replace('"', '\'');
        string message = "{\"Settings\": " + respSettings + "}";
        string response = WebServicePost("https://" + Address + "/api/panopto/public/configure", message, true);
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
      }

      return status;
    }

    /// <summary>
    /// Reboots into maintenance mode, requests the format without a service restart, then reboots
    /// into standard mode whether or not the format succeeded; the result reflects only the format
    /// response.
    /// </summary>
    public Status FormatSsdDrive()
    {
      Status status = Status.Unsupported;

      if (WebServiceVersion.CurrentVersion >= 9)
      {
        RebootIntoMaintenanceMode();
        string message = "{\"RestartServiceAfterFormat\": false}";
        string response = WebServicePost("https://" + Address + "/api/panopto/public/formatssd", message, true);
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }

        RebootIntoStandardMode();
      }

      return status;
    }

    public long GetFileSize(string fileName)
    {
      string response = WebServiceGet("https://" + Address + "/api/updater/size?FileName=" + fileName);
      //  Normal output: { "sample.bit" : 1024 }
      string[] chunks = response.Split(new string[] { "}", "\":" }, StringSplitOptions.RemoveEmptyEntries);
      long size = 0;
      // For {"sample.bit":1024} the split on "}" and "\":" leaves "{\"sample.bit" and "1024",
      // giving 1024; any other shape or an unparsable number leaves 0.
      if (chunks.Length == 2)
      {
        Int64.TryParse(chunks[1], out size);
      }

      return size;
    }

    /// <summary>
    /// A true useHttp selects the ".../transferHttp" endpoint. Any parsed pair counts as success,
    /// and sessionID is replaced only when a "SessionID" pair is present.
    /// </summary>
    public bool StartTransfer(bool useHttp = false)
    {
      string message = string.Empty;
      if (useHttp)
      {
        message = "Http";
      }

      string response = WebServicePost("https://" + Address + "/api/updater/transfer" + message, "{\"hostAddress\":\"" + hostAddress + "\"}", true);
      List<NameValuePair> info = GetItemListFromResponseString(response);
      bool gotSuccessResponse = false;
      foreach (var item in info)
      {
        if (item.Name == "SessionID")
        {
          this.sessionID = item.Value;
        }
        gotSuccessResponse = true;
      }
      return gotSuccessResponse;
    }

    public bool StartUpdate(int parameter)
    {
      // Parameter is written as a bare JSON number; the sessionID recorded by StartTransfer must
      // already be set.
      return WebServicePost("https://" + Address + "/api/updater/update", "{\"sessionID\":\"" + sessionID + "\",\"Parameter\":" + parameter.ToString() + "}", true).Contains("Success");
    }

    public bool IsUpdateRunning()
    {
      // Anything not containing "false", including an empty failed response, is read as an update
      // still running.
      return !WebServiceGet("https://" + Address + "/api/updater/running").Contains("false");
    }

    /// <summary>
    /// Asks the device to build a log package, and an empty reply gives Unauthorized. A reply with
    /// a "Success" value and a "/files/logs/" path has its file name taken up to the next quote, so
    /// "/files/logs/pkg.tgz\"" gives "pkg.tgz". That file is then downloaded over plain HTTP into
    /// folderPath. Every other case gives NotFound with a null file name, a WebException during
    /// download included; other exceptions reach the caller.
    /// </summary>
    public async Task<Tuple<Status, string>> GetDebugLogsAsync(string folderPath)
    {
      Status status = Status.Unauthorized;
      string file = null;
      string response = await Task.Run(() => { return WebServicePost("https://" + Address + "/api/shared/create_log_package", "{\"PackageType\":\"Log\"}", true); });
      if (!string.IsNullOrWhiteSpace(response))
      {
        status = Status.NotFound;
        if (response.Contains("\"Value\":\"Success\""))
        {
          var responseParsed = response.Split(new string[] { "/files/logs/" }, StringSplitOptions.RemoveEmptyEntries);
          if (responseParsed.Length > 1)
          {
            string fileName = responseParsed[1].Split('\"')[0];
            using (var webClient = new WebClient())
            {
              try
              {
                await webClient.DownloadFileTaskAsync("http://" + Address + "/files/logs/" + fileName, Path.Combine(folderPath, Path.GetFileName(fileName)));
                file = Path.GetFileName(fileName);
                status = Status.Success;
              }
              catch (WebException ex)
              {
                return Tuple.Create(status, file);
              }
            }
          }
        }
      }
      return Tuple.Create(status, file);
    }
    
    /// <summary>
    /// The DELETE runs on a pool thread; an empty response gives Unauthorized, a non-empty one
    /// without "Success" gives NotFound.
    /// </summary>
    public async Task<Status> DeleteDebugLogsAsync()
    {
      Status status = Status.Unauthorized;
      string response = await Task.Run(() => { return WebServiceDelete("https://" + Address + "/api/updater/deletelogs", true); });
      if (!string.IsNullOrWhiteSpace(response))
      {
        status = Status.NotFound;
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
      }
      return status;
    }

    /// <summary>
    /// Returns the raw response text, or an empty string when the request fails.
    /// </summary>
    public static string GetFriendlyName(string address, string deviceType)
    {
      return WebServiceGet("https://" + address + "/api/updater/friendlyName/" + deviceType);
    }

    public Status Reset()
    {
      Status status = Status.Unauthorized;

      string response = WebServicePost("https://" + Address + "/api/updater/reset", string.Empty, true);
      if (!string.IsNullOrWhiteSpace(response))
      {
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
        else if (response.Contains("LockedByOtherUpdater"))
        {
          status = Status.Locked;
        }
      }
      return status;
    }

    /// <summary>
    /// The flag is sent as the quoted string "True" or "False", which is what bool.ToString
    /// produces.
    /// </summary>
    public Status Reboot(bool rebootIntoMaintenance)
    {
      Status status = Status.Unauthorized;

      string response = WebServicePost("https://" + Address + "/api/updater/reboot", "{\"RebootIntoMaintenance\":\"" + rebootIntoMaintenance.ToString() + "\"}", true);
      if (!string.IsNullOrWhiteSpace(response))
      {
        if (response.Contains("Success"))
        {
          status = Status.Success;
        }
        else if (response.Contains("LockedByOtherUpdater"))
        {
          status = Status.Locked;
        }
      }
      return status;
    }

    public string GetBootPath()
    {
      //  e.g. output "/media/mmcblk0p3"
      string response = WebServiceGet("https://" + Address + "/api/updater/bootpath");
      var responses = response.Split('\n');

      // Only the first line is used; a failed request yields an empty string because splitting ""
      // gives one empty element.
      return responses[0];
    }

    public bool SetNetworkIPv4Static(string interfaceName, string newAddress, string netmask, string gateway, string dnsServerList)
    {
      bool applied = false;
      try
      {
        // Success is any case-insensitive "true" in the response; WebServicePost returns an empty
        // string on request errors, giving false.
        applied = WebServicePost("https://" + Address + "/api/shared/staticipv4", "{\"InterfaceName\":\"" + interfaceName + "\",\"StaticIP\":\"" + newAddress + "\",\"Netmask\":\"" + netmask + "\",\"Gateway\":\"" + gateway + "\",\"DNSServerNames\":\"" + dnsServerList + "\"}", true).ToLower().Contains("true");
      }
      catch (Exception ex)
      {
        Log.Debug("SetNetworkIPv4Static threw an exception while attempting to get its host address", ex);
      }

      return applied;
    }

    public bool SetNetworkIPv4Dhcp(string interfaceName)
    {
      bool applied = false;
      try
      {
        applied = WebServicePost("https://" + Address + "/api/shared/dhcpipv4", "{\"InterfaceName\":\"" + interfaceName + "\"}", true).ToLower().Contains("true");
      }
      catch (Exception ex)
      {
        Log.Debug("SetNetworkIPv4Static threw an exception while attempting to get its host address", ex);
      }

      return applied;
    }

    public Status SetTime(string time)
    { 
      Status status = Status.Unauthorized;
      try
      {
        // The time string is inserted into the body exactly as given, so its format is up to the
        // caller.
        string response = WebServicePost("https://" + Address + "/api/shared/time", "{\"Time\":\"" + time + "\"}", true);
        if (!string.IsNullOrWhiteSpace(response))
        {
          if (response.Contains("Success"))
          {
            status = Status.Success;
          }
          else if (response.Contains("LockedByOtherUpdater"))
          {
            status = Status.Locked;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Debug("SetTime threw an exception while attempting to get its host address", ex);
      }
      return status;
    }

    /// <summary>
    /// Uploads one file until the device reports the same MD5. The remote MD5 is checked before
    /// each upload, so a file already present with a matching hash is never resent. The loop gives
    /// up after ten uploads or at the first failed send. The remote name is the part of the local
    /// path after the last directory separator.
    /// </summary>
    private bool CopyFile(string sourceFile, bool useHttp, string fileMd5Sum = null)
    {
      string targetFile = sourceFile.Substring(sourceFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);

      if (string.IsNullOrWhiteSpace(fileMd5Sum))
      {
        long size = 0;
        MatroxSv2FirmwareComponents.GetFileInfo(sourceFile, false, out size, out fileMd5Sum);
      }

      // GetFileMd5 results are lowercased too, so hexadecimal case differences do not count as a
      // mismatch.
      fileMd5Sum = fileMd5Sum.ToLower();

      bool filesMatch = false;
      int copyTries = 0;
      string timestampedTargetFile = targetFile;
      while ((filesMatch == false) && (copyTries < 10))
      {
        filesMatch = (GetFileMd5(targetFile).ToLower() == fileMd5Sum);
        if (filesMatch == false)
        {
          if (useHttp)
          {
            // The remote copy is deleted before each resend, since the chunk recovery in
            // SendFileHttpsChunks treats the remote file's size as the number of bytes already
            // sent.
            WebServiceDelete("https://" + Address + "/api/updater/delete/" + targetFile, true);
            if (!SendFileHttpsChunks(sourceFile))
            {
              break;
            }
          }
          else
          {
            // The FTP target URL is built from Address without FixIPv6Address, unlike the HTTPS
            // requests.
            string status = "ftp://" + Address + "/" + timestampedTargetFile;
            ftpCommunication.DeleteFile(status);
            if (!ftpCommunication.SendFile(sourceFile, status))
            {
              break;
            }
          }
          System.Threading.Thread.Sleep(1);
          copyTries++;
        }
      }

      return filesMatch;
    }

    /// <summary>
    /// Sends the whole file in one request through ServiceStack's UploadFile with a MIME type
    /// chosen from the file name; any exception is logged and gives false.
    /// </summary>
    public bool SendFileHttps(string sourceFile)
    {
      bool success = false;

      WebRequest request = WebRequest.Create(FixIPv6Address("https://" + Address + "/api/updater/uploadHttp", false));
      request.Proxy = null;
      ((HttpWebRequest)request).ServerCertificateValidationCallback = AcceptDeviceCertificate;

      string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + GetString(password)));
      request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);

      var fileInfo = new FileInfo(sourceFile);

      try
      {
        request.UploadFile(fileInfo, MimeTypes.GetMimeType(fileInfo.Name)).ReadToEnd();
        success = true;
      }
      catch (Exception ex)
      {
        Log.Debug("WebServiceGet threw an exception: " + ex.ToString());
      }
      return success;
    }

    /// <summary>
    /// Sends the file as successive 8 MiB pieces, each in its own form-encoded POST carrying the
    /// file name and the piece as base64. A 20 MiB file goes as 8, 8 and 4 MiB at offsets 0, 8 and
    /// 16 MiB. A failed send is recovered by asking the device for the remote file size and
    /// resending from that point. fileLengthAcquired doubles as the recovery flag: false means the
    /// last send failed.
    /// </summary>
    public bool SendFileHttpsChunks(string localSourceFile)
    {
      string fileUploadUrl = "https://" + Address + "/api/updater/uploadHttpChunks";
      Log.Debug("SendFileHttpChunks started with localSourceFile=" + localSourceFile);
      bool success = false;
      HttpWebRequest request = null;
      FileInfo sourceFile = new FileInfo(localSourceFile);
      FileStream sourceStream = new FileStream(sourceFile.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

      // 8 * 1024 * 1024 = 8388608 bytes per piece.
      const int ChunkSize = 8 * 1024 * 1024;
      long fileLength = 0;
      bool fileLengthAcquired = false;

      byte[] buffer = new byte[ChunkSize];

      while (success == false)
      {
        try
        {
          fileLength = sourceStream.Length;
          fileLengthAcquired = true;
        }
        catch (Exception ex)
        {
          Log.Error("SendFileHttpsChunks request.GetRequestStream() threw exception", ex);
          return false;
        }

        if (fileLengthAcquired)
        {
          //  Use zero-based chunking so chunk boundaries fall on even 8 MB marks within the server response file.
          long offset = 0;
          Stream requestStream = null;
          do
          {
            //  Create buffer.
            //  The last chunk may be smaller than the buffer size if the file size isn't evenly divided.
            int thisChunkSize = (int)((offset + ChunkSize) > fileLength ? fileLength - offset : ChunkSize);
            buffer = new byte[thisChunkSize];

            //  Read the chunk.
            sourceStream.Read(buffer, 0, buffer.Length);

            bool bSent = false;
            long fileSize = 0;

            //  Resend the chunk upon a transmission error.
            //  The timing might be off and cause the stream write to only contain the first portion of the buffer.
            int bytesWritten = 0;
            while (bSent == false)
            {
              try
              {
                request = (HttpWebRequest)WebRequest.Create(FixIPv6Address(fileUploadUrl, false));
                request.Proxy = null;
                request.ServerCertificateValidationCallback = AcceptDeviceCertificate;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + GetString(password)));
                request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);

                // Base64 grows the data by a third, so a full 8388608-byte piece becomes 11184812
                // characters before URL encoding, and the encoding expands '+', '/' and '='
                // further.
                string postData = "fileName=" + sourceFile.Name + "&data=" + WebUtility.UrlEncode(Convert.ToBase64String(buffer));
                byte[] bpostData = Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bpostData.Length;

                requestStream = request.GetRequestStream();
                requestStream.Write(bpostData, 0, bpostData.Length);
                requestStream.Close();

                try
                {
                  StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());
                  sr.ReadToEnd();
                  sr.Close();
                  bSent = true;
                  bytesWritten = 0;
                }
                catch (Exception ex)
                {
                  Log.Error("SendFileHttpChunks requestStream.Write() threw exception", ex);
                  fileLengthAcquired = false;
                }
              }
              catch (Exception ex)
              {
                Log.Error("SendFileHttpChunks requestStream.Write() threw exception", ex);
                //  If complete write did not occur, jump to the recovery section below.
                fileLengthAcquired = false;
              }

              // Repeats with no limit until the size query and the reread both succeed; a failed
              // or non-numeric size response makes Int64.Parse throw and the loop try again.
              while (fileLengthAcquired == false)
              {
                try
                {
                  if (requestStream != null)
                  {
                    requestStream.Close();
                  }
                  request.Abort();

                  string response = WebServiceGet("https://" + Address + "/api/updater/fileSize/" + sourceFile.Name);
                  fileSize = 0;

                  //  0 length below means server side file doesn't yet exist.  It will be created when write is attempted below.
                  if (!response.Contains("File does not exist"))
                  {
                    fileSize = Int64.Parse(response);
                  }

                  // If the remote file holds 10 MiB while a piece at offset 8 MiB was being sent,
                  // bytesWritten is 2 MiB, and 6 MiB are reread from source position 10 MiB and
                  // resent.
                  bytesWritten = (int)(fileSize % ChunkSize);

                  //  bytesWritten can't just be set to 0 because we don't know if the data within the buffer was from our write or from the responseStream.
                  //  fileSize provided by server contains number of bytes written to the file but not the response stream.
                  //  Therefore, do a seek in the source file to prior to resending the partial chunk.

                  //  byteLength below equals either ChunkSize or remaining amount less bytesWritten.
                  int byteLength = (int)((offset + ChunkSize) > fileLength ? fileLength - offset : ChunkSize) - bytesWritten;
                  thisChunkSize = byteLength;

                  //  Offset in source file is set to total number of bytes written.
                  sourceStream.Position = fileSize;

                  //  Buffer actually matches byteLength since this is always less than or equal to that value.
                  buffer = new byte[byteLength];

                  //  Seek forward in source file by previous write offset and read byteLength.
                  sourceStream.Read(buffer, 0, buffer.Length);

                  fileLengthAcquired = true;
                }
                catch (Exception ex)
                {
                  Log.Error("SendFileHttpChunks access retry threw exception", ex);
                }
              }
            }

            offset += thisChunkSize;
          }
          while (offset < fileLength);

          // The last request's response is read once more; on failure, waits one second and treats
          // the transfer as done if the remote size equals the local length, stopping at the first
          // failed size query.
          bool responseReceived = false;
          while (responseReceived == false)
          {
            try
            {
              requestStream.Close();
              request.GetResponse().Close();
              responseReceived = true;
            }
            catch (Exception ex)
            {
              //  This normally fails with a timeout but everything is fine.
              Log.Error("SendFileHttpChunks GetResponse threw exception", ex);

              //  Wait for one second for the processing thread to catch up.
              Thread.Sleep(1000);

              //  Verify that the file size on the destination device matches the source file size before proceeding and wrapping up the file transfer.
              try
              {
                string timestampedFileName = sourceFile.Name;
                if (int.Parse(WebServiceGet("https://" + Address + "/api/updater/fileSize/" + timestampedFileName)) == fileLength)
                {
                  responseReceived = true;
                }
              }
              catch (Exception exi)
              {
                Log.Error("SendFileHttpChunks  WebServiceGet(fileSize) threw exception", exi);
                break;
              }
            }
          }

          try
          {
            sourceStream.Close();
          }
          catch (Exception ex)
          {
            Log.Error("SendFileHttpChunks sourceStream.Close threw exception", ex);
            break;
          }

          success = true;
        }
      }
      Log.Debug("SendFileHttpChunks completed.");

      return true;
    }

    /// <summary>
    /// Static, so it uses no instance credentials; a caller wanting authentication passes userName
    /// and password, as GetPanoptoConfiguration does. GetResponse throws for error status codes, so
    /// any HTTP error or network failure is logged and yields an empty string. The request is
    /// aborted afterwards in every case.
    /// </summary>
    private static string WebServiceGet(string uri, string userName = null, SecureString password = null)
    {
      Log.Debug("Starting WebServiceGet with uri=" + uri);
      string response = string.Empty;
      if (!string.IsNullOrEmpty(uri))
      {
        uri = FixIPv6Address(uri, false);
        HttpWebRequest request = (HttpWebRequest)WebRequest.CreateHttp(uri);

        try
        {
          request.Proxy = null;
          request.Accept = "application/json";
          request.ContentType = "application/json";
          request.Method = "GET";

          if (!string.IsNullOrWhiteSpace(userName))
          {
            string credentials = null;
            credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + GetString(password)));
            request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
          }

          //  Bypass issues with self-signed certificates.
          request.ServerCertificateValidationCallback = AcceptDeviceCertificate;
          using (WebResponse webResponse = request.GetResponse())
          {
            if (webResponse != null)
            {
              using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
              {
                response = reader.ReadToEnd();
                reader.Close();
              }
              webResponse.Close();
            }
          }
        }
        catch (Exception ex)
        {
          Log.Debug("WebServiceGet threw an exception: " + ex.ToString());
        }

        try
        {
          request.Abort();
        }
        catch (Exception ex)
        {
          Log.Debug("WebServiceGet abort threw an exception: " + ex.ToString());
        }
      }
      return response;
    }

    /// <summary>
    /// Posts message as JSON with Basic authentication from the user or the default administrator.
    /// After a 401 it retries up to three more times, 100 ms apart, but only for the user's own
    /// credentials when the user name contains "@". Failures return an empty string, and each
    /// response updates the certificate fields.
    /// </summary>
    private string WebServicePost(string uri, string message, bool authenticate, bool bUseDefaultAdmin = false)
    {
      Log.Debug("Starting WebServicePost with uri=" + uri);
      string response = string.Empty;
      int wsAuthRetries = 0;

      bool wsAuthRetry = false;
      bool exceptionOccurred = false;
      if (authenticate && !bUseDefaultAdmin)
      {
        // Retrying on 401 applies only to user names containing "@"; every other user gets a
        // single attempt.
        wsAuthRetry = userName.ToLower().Contains("@");
      }

      if (!string.IsNullOrEmpty(uri))
      {
        uri = FixIPv6Address(uri, false);
        do
        {
          exceptionOccurred = false;
          HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);

          try
          {
            request.Proxy = null;
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "POST";

            if (authenticate)
            {
              string credentials = null;
              if (bUseDefaultAdmin)
              {
                credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(defaultUserName + ":" + GetString(defaultPassword)));
              }
              else
              {
                credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + GetString(password)));
              }
              request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
            }
            //  Bypass issues with self-signed certificates.
            request.ServerCertificateValidationCallback = AcceptDeviceCertificate;

            // ASCIIEncoding turns any non-ASCII character into '?', so names, passwords and values
            // must be ASCII to arrive unchanged.
            var encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(message);
            request.ContentLength = data.Length;

            using (Stream stream = request.GetRequestStream())
            {
              stream.Write(data, 0, data.Length);
              stream.Close();
            }

            using (WebResponse webResponse = request.GetResponse())
            {
              if (webResponse != null)
              {
                try
                {
                  System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(request.ServicePoint.Certificate);

                  if (certificate != null)
                  {
                    var expirationDate = certificate.GetExpirationDateString();
                    certificateExpirationDate = DateTime.Parse(expirationDate);

                    // The organization is the text after "O=" up to the next ", ": a subject
                    // "CN=dev, O=Example, C=US" yields "Example". Equal subject and issuer
                    // organizations mark the certificate as not signed; a name without "O=" throws
                    // and is logged, leaving both fields as they were.
                    var subjectValue = certificate.Subject.Split(new string[] { "O=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries)[0];
                    var issuerValue = certificate.Issuer.Split(new string[] { "O=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries)[0];
                    certificateSigned = subjectValue != issuerValue;
                  }
                }
                catch (Exception ex)
                {
                  Log.Debug("WebServicePost threw an exception while attempting to read the certificate: " + ex.ToString());
                }

                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                  response = reader.ReadToEnd();
                  reader.Close();
                }
                webResponse.Close();
              }
            }
          }
          catch (Exception ex)
          {
            Log.Debug("WebServicePost threw an exception: " + ex.ToString());

            // A WebException's text includes "(401)" for an Unauthorized status; the retry repeats
            // the whole request with the same credentials.
            if ((ex.ToString().Contains("(401)")) && (wsAuthRetry) && wsAuthRetries < 3)
            {
              wsAuthRetries++;
              Thread.Sleep(100);
              exceptionOccurred = true;
            }
          }

          try
          {
            request.Abort();
          }
          catch (Exception ex)
          {
            Log.Debug("WebServicePost abort threw an exception: " + ex.ToString());
          }

        }
        while (exceptionOccurred);
      }
      return response;
    }

    /// <summary>
    /// Same request and credential handling as WebServicePost without a body, a 401 retry or
    /// certificate reading; failures return an empty string.
    /// </summary>
    private string WebServiceDelete(string uri, bool authenticate, bool bUseDefaultAdmin = false)
    {
      Log.Debug("Starting WebServiceDelete with uri=" + uri);
      string response = string.Empty;
      if (!string.IsNullOrEmpty(uri))
      {
        uri = FixIPv6Address(uri, false);
        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);

        try
        {
          request.Proxy = null;
          request.Accept = "application/json";
          request.ContentType = "application/json";
          request.Method = "DELETE";

          if (authenticate)
          {
            string credentials = null;
            if (bUseDefaultAdmin)
            {
              credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(defaultUserName + ":" + GetString(defaultPassword)));
            }
            else
            {
              credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + GetString(password)));
            }
            request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
          }
          //  Bypass issues with self-signed certificates.
          request.ServerCertificateValidationCallback = AcceptDeviceCertificate;
          using (WebResponse webResponse = request.GetResponse())
          {
            if (webResponse != null)
            {
              using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
              {
                response = reader.ReadToEnd();
                reader.Close();
              }
              webResponse.Close();
            }
          }
        }
        catch (Exception ex)
        {
          Log.Debug("WebServiceDelete threw an exception: " + ex.ToString());
        }

        try
        {
          request.Abort();
        }
        catch (Exception ex)
        {
          Log.Debug("WebServiceDelete abort threw an exception: " + ex.ToString());
        }
      }
      return response;
    }

    /// <summary>
    /// Splits a flat JSON object on braces and commas and each piece on colons, rejoining extra
    /// colons into the value. {"CurrentVersion":"7","Url":"a:b"} gives CurrentVersion=7 and
    /// Url=a:b. An empty string gives an empty list, but a piece without a colon throws
    /// IndexOutOfRangeException to the caller.
    /// </summary>
    private static List<NameValuePair> GetItemListFromResponseString(string response)
    {
      string[] chunks = response.Split(new string[] { "{", "}", "," }, StringSplitOptions.RemoveEmptyEntries);
      List<NameValuePair> items = new List<NameValuePair>();
      foreach (var item in chunks)
      {
        string[] pair = item.Split(':');
        string value = pair[1];
        if (pair.Length > 2)
        {
          for (int i = 2; i < pair.Length; i++)
          {
            value += ":" + pair[i];
          }
        }
        items.Add(new NameValuePair(RemoveQuotes(pair[0]), RemoveQuotes(value)));
      }

      return items;
    }

    /// <summary>
    /// Removes the first and last character when the text starts with a quote, so "\"7\"" becomes
    /// "7"; a closing quote is assumed but not checked.
    /// </summary>
    private static string RemoveQuotes(string item)
    {
      string noQuotes = null;
      if (item.StartsWith("\""))
      {
        noQuotes = item.Substring(1, item.Length - 2);
      }
      else
      {
        noQuotes = item;
      }

      return noQuotes;
    }
  }
}
