using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Configuration;
using System.IO;
using System.Text;
using ServiceStack.Auth;
using ServiceStack.Web;
using System.Net;
using NorreTraHttpsConfiguration;
using System.Timers;

namespace ServiceStack.NorreTra
{
    /// <summary>
    /// One lockout state is shared by every client of this provider instance. After
    /// maxloginAttempts failures, all attempts are refused for lockingDelay.
    /// </summary>
    public class CustomCredentialsAuthProvider : CredentialsAuthProvider
    {
        private string encryptedCredentialsLocation;
        private int invalidLoginAttempts;
        private Timer timer;
        private bool isControllerLocked = false;
        private int maxloginAttempts = 5;
        /// <summary>
        /// Defaults are 5 attempts and 5 minutes (300000 ms). The constructor overwrites both.
        /// </summary>
        private int lockingDelay = 5 * 60 * 1000; // Value expressed in milliseconds

        /// <summary>
        /// Overridden constructor
        /// </summary>
        /// <param name="appSettings">Configuration settings</param>
        /// <param name="maxLoginAttempts">Max login attempts from the config file</param>
        /// <param name="lockingDelay">Controller locking delay, specified in the config file, expressed in seconds </param>
        public CustomCredentialsAuthProvider(AppSettings appSettings, int maxLoginAttempts, int lockingDelay) : base(appSettings)
        {
            encryptedCredentialsLocation = Path.Combine(HttpsNorreTraCommon.GetNorreTraDirLocation(Environment.OSVersion.Platform), "NorreTra_Account.dat");
            // lockingDelay arrives in seconds and is stored in milliseconds, e.g. 300 becomes
            // 300000.
            this.maxloginAttempts = maxLoginAttempts;

            // Convert the value of lockingDelay to milliseconds
            this.lockingDelay = lockingDelay * 1000;
        }

        /// <summary>
        /// Method that locks the server for a delay specified in the config file
        /// </summary>
        private void LockController()
        {
            // AutoReset is false, so UnlockController runs once, on a timer thread, after
            // lockingDelay.
            isControllerLocked = true;
            timer = new Timer(lockingDelay);
            timer.Elapsed += UnlockController;
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        /// <summary>
        /// Event handling method after the lock duration expired
        /// </summary>
        private void UnlockController(Object source, ElapsedEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            // The failure count is reset only here. A successful login does not reset it.
            invalidLoginAttempts = 0;
            isControllerLocked = false;
        }

        /// <summary>
        /// Verify if the username and password pair given is valid
        /// </summary>
        /// <param name="authService">Authentication service</param>
        /// <param name="userName">Username</param>
        /// <param name="password">Password</param>
        public override bool TryAuthenticate(IServiceBase authService, string userName, string password)
        {
            // Get logger
            ILogger logger = LogManager.GetLogger<NorreTraAppHost>();
            logger.Info("Authentication attempted - Standard Authentication using Username/Password");

            // If controller is locked, forbid authentication
            if (isControllerLocked == true)
            {
                return false;
            }

            // If max authentication attempts are reached, lock device
            if (invalidLoginAttempts >= maxloginAttempts && maxloginAttempts >= 1)
            {
                LockController();
                return false;
            }

            string savedCredentials = null;

            // Load credentials from file
            if (File.Exists(encryptedCredentialsLocation))
            {
                // The decrypted file must hold the SHA-512 hash of userName + password, in that
                // order.
                var fs = new FileStream(encryptedCredentialsLocation, FileMode.Open);
                var datlen = (int)(new System.IO.FileInfo(encryptedCredentialsLocation)).Length;

                // Obtain the decrypted byte array from the stream.
                byte[] decryptedData = EncryptData.DecryptDataFromStream(EncryptData.entropy, fs, datlen);
                savedCredentials = Encoding.UTF8.GetString(decryptedData);
                fs.Close();
            }

            bool isAuthenticated = false;

            // Hash username and password together
            string hash = HttpsNorreTraCommon.GenerateSHA512(userName + password);

            // When no credentials file exists, savedCredentials stays null. Every login then fails
            // and counts as an invalid attempt.
            if (hash.Equals(savedCredentials))
            {
                logger.Info("Authentication succeeded - Standard Authentication using Username/Password");
                isAuthenticated = true;
            }
            else
            {
                invalidLoginAttempts++;
                logger.Info("Authentication failed - Standard Authentication using Username/Password");
            }

            return isAuthenticated;
        }

        /// <summary>
        /// Verify if a user is authorized to access the services
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="tokens">Token</param>
        /// <param name="request">Authenticate request</param>
        public override bool IsAuthorized(IAuthSession session, IAuthTokens tokens, Authenticate request)
        {
            // If credentials are not set, do not do authorization
            if (!File.Exists(encryptedCredentialsLocation))
            {
                // Without a credentials file every session is authorized, so the services stay
                // open until credentials are set.
                return true;
            }

            return base.IsAuthorized(session, tokens, null);
        }

        /// <summary>
        /// Action to do at the end of a succesful authentication
        /// </summary>
        /// <param name="authService">Authentication Service</param>
        /// <param name="session">Session</param>
        /// <param name="tokens">Token</param>
        /// <param name="authInfo">Authentication Info</param>
        /// <returns></returns>
        public override IHttpResult OnAuthenticated(IServiceBase authService, IAuthSession session, IAuthTokens tokens, Dictionary<string, string> authInfo)
        {
            // The session is saved with the provider's SessionExpiry before the base handling
            // runs.
            authService.SaveSession(session, SessionExpiry);

            return base.OnAuthenticated(authService, session, tokens, authInfo);
        }

        /// <summary>
        /// Authentication method
        /// </summary>
        /// <param name="authService">Authentication service</param>
        /// <param name="session">Session</param>
        /// <param name="request">Authentication request</param>
        /// <returns>Status of the authentication as a string</returns>
        public override object Authenticate(IServiceBase authService, IAuthSession session, Authenticate request)
        {
            try
            {
                var response = base.Authenticate(authService, session, request);
                return response;
            }
            catch
            {
                // Any exception from the base authentication becomes an error response. The locked
                // state gets its own status code; everything else gets 401.
                if (isControllerLocked == true)
                {
                    return new HttpError(HttpsNorreTraConstants.HTTPReturnCodes.deviceLockedStatusCode, HttpsNorreTraConstants.HTTPReturnCodes.deviceLockedErrorCode);
                }

                return new HttpError(HttpStatusCode.Unauthorized);
            }
        }
    }
}
