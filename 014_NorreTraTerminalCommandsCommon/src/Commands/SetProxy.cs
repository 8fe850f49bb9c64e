using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Set the system Proxy.
    /// </summary>
    public class SetProxy : BaseCommand
    {
        /// <summary>
        /// Creates a new instance of a <see cref="SetProxy"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public SetProxy(string parameters) : base(parameters)
        {
        }


        /// <summary>
        /// The proxy action to be set.
        /// </summary>
        [NorreTraParameter(0, typeof(ProxyAction),ValidationType = DataValidation.ValidFileName)]
        public ProxyAction ProxyAction { get; set; }

        string configFilePath;
        string proxyServer;
        string proxyByPass;
        string username;
        string password;
        /// <summary>
        /// The setter's meaning depends on ProxyAction, which must already be set. Actions that
        /// take no parameter throw InvalidParameterException.
        /// </summary>
        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidPathName)]
        public string strParam1
        {
            set
            {
                switch (ProxyAction)
                {
                    case ProxyAction.Automatic:
                    case ProxyAction.Manual:
                    case ProxyAction.RemoveAll:
                        throw new InvalidParameterException();
                    case ProxyAction.ConfigFile:
                        this.configFilePath = value;
                        break;
                    case ProxyAction.ProxyServer:
                        this.proxyServer = value;
                        break;
                    case ProxyAction.ChangeUsername:
                        this.username = value;
                        break;
                    default:
                        throw new InvalidParameterException();
                }
            }
        }

        /// <summary>
        /// The second argument is the bypass list for ProxyServer or the password for
        /// ChangeUsername. Any other action throws.
        /// </summary>
        [NorreTraParameter(2, typeof(string))]
        public string strParam2
        {
            set
            {
                switch (this.ProxyAction)
                {
                    case ProxyAction.Automatic:
                    case ProxyAction.Manual:
                    case ProxyAction.ConfigFile:
                    case ProxyAction.RemoveAll:
                        throw new InvalidParameterException();
                    case ProxyAction.ProxyServer:
                        this.proxyByPass = value;
                        break;
                    case ProxyAction.ChangeUsername:
                        this.password = value;
                        break;
                    default:
                        throw new InvalidParameterException();
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                // A user name without a password is rejected.
                if (this.username != null && this.password == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Executes the command using the given <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">
        /// The parameters required by the command. Null parameters are allowed as long as all parameters required by the command are already set on command instance creation.
        /// </param>
        /// <returns>
        /// A string containing the result message. <c>null</c> is not allowed.
        /// </returns>
        public override string Execute(string parameters)
        {        
            if (NorreTraCapsListGenerator.IsOPX())
            {
                this.Log().Debug("CMD " + this.GetType() + " is not supported");
                return Messages.ReturnCodes.NotSupported;
            }
            // Stays InternalError when no ProxyInfo instance is available.
            string ret = Messages.ReturnCodes.InternalError;
            var info = NorreTra.Common.ProxyInfo.Instance;
            if (info != null)
            {
                switch (ProxyAction)
                {
                    case ProxyAction.Manual:
                        info.ProxyType = ProxyType.Manual;
                        break;

                    case ProxyAction.Automatic:
                        info.ProxyType = ProxyType.System;
                        break;

                    case ProxyAction.RemoveAll:
                        info.Clear();
                        break;

                    case ProxyAction.ConfigFile:
                        info.ProxyType = ProxyType.Script;
                        info.ConfigFilePath = configFilePath;
                        break;

                    case ProxyAction.ProxyServer:
                        info.ProxyType = ProxyType.Manual;
                        info.ProxyServer = this.proxyServer;
                        info.ProxyByPass = this.proxyByPass;
                        break;

                    case ProxyAction.ChangeUsername:
                        info.Username = this.username;
                        info.EncryptedPassword = NorreTraUtils.AESManagedEncrypt(this.password);
                        break;
                }
                // The settings are saved to disk whichever action ran.
                ret = info.SaveProxyToDisk().ToString();
            }
            return ret;
        }
    }
}
