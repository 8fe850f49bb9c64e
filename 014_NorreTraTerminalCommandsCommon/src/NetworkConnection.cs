/*
 * Opens a network share connection for the lifetime of an object and turns the Win32 result of the
 * connect call into exceptions that callers can tell apart. The constructor sets the connected
 * flag only on success. Dispose or the finalizer cancels the connection once and clears the flag,
 * so a second Dispose does nothing. Refused credentials raise InvalidCredentialsException, a
 * missing share raises InvalidPathException, and any other failure raises Win32Exception with the
 * code.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace NorreTra.TerminalCommands.Common
{
    /// <summary>
    /// The user name or password was refused by the share.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The share named does not exist or cannot be reached.
    /// </summary>
    public class InvalidPathException : Exception
    {
        public InvalidPathException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An authenticated connection to a Windows (UNC) share for as long as the object lives, made
    /// with WNetAddConnection2 and closed with WNetCancelConnection2.
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        /// <summary>
        /// Win32 values: the disk resource type, and the system error codes that the constructor
        /// sorts its result by.
        /// </summary>
        private const int ResourceTypeDisk = 1;
        private const int ErrorAccessDenied = 5;
        private const int ErrorBadNetPath = 53;
        private const int ErrorBadNetName = 67;
        private const int ErrorInvalidPassword = 86;
        private const int ErrorLogonFailure = 1326;

        private readonly string networkName;
        private bool connected;

        public NetworkConnection(string networkName, NetworkCredential credentials)
        {
            this.networkName = networkName;

            NetResource netResource = new NetResource
            {
                ResourceType = ResourceTypeDisk,
                RemoteName = networkName
            };

            string userName = string.IsNullOrEmpty(credentials.Domain) || credentials.Domain == networkName
                ? credentials.UserName
                : credentials.Domain + "\\" + credentials.UserName;

            // Flags 0 asks for a connection that is not remembered across logons; any throw below
            // leaves connected false, so no cancel follows.
            int result = WNetAddConnection2(netResource, credentials.Password, userName, 0);
            switch (result)
            {
                // Only a zero result counts as success and marks the connection for cancelling
                // later.
                case 0:
                    connected = true;
                    break;
                case ErrorAccessDenied:
                case ErrorInvalidPassword:
                case ErrorLogonFailure:
                    throw new InvalidCredentialsException("Access to " + networkName + " refused (" + result + ").");
                case ErrorBadNetPath:
                case ErrorBadNetName:
                    throw new InvalidPathException(networkName + " not found (" + result + ").");
                default:
                    // The share name and the raw code go into each message, so the log shows which
                    // share failed and how.
                    throw new Win32Exception(result, "Error connecting to " + networkName + ".");
            }
        }

        /// <summary>
        /// Runs if Dispose was never called, so the share is still released when the object is
        /// collected.
        /// </summary>
        ~NetworkConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths do the same work; disposing is not checked, since the only state held is the
        /// native connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (connected)
            {
                // Force true closes the connection even with files open on it; the result of the
                // cancel is not checked.
                WNetCancelConnection2(networkName, 0, true);
                connected = false;
            }
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>
        /// Sequential layout follows the field order of the native NETRESOURCE; the fields left
        /// unset stay 0 or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public int Scope;
            public int ResourceType;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
