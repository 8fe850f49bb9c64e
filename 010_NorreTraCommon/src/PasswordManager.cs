namespace NorreTra.Common
{
    using ServiceStack.Text;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Logging;

    /// <summary>
    /// Process-wide settings persisted as JSON. EncryptedPassword is the only contract member.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class PasswordManager
    {
        #region Members

        // Singleton
        private static PasswordManager instance;

        #endregion

        #region Constructors

        private PasswordManager()
        {
            // Initialize empty variable here. If you add new field, please add a new initializer in here.
            EncryptedPassword = null;
        }

        #endregion

        #region Properties

        // Singleton access
        public static PasswordManager Instance
        {
            get
            {
                // On first access the file is loaded if it exists. Otherwise the empty state, with
                // a null password, is written so that the file exists.
                if (instance == null)
                {
                    instance = new PasswordManager();
                    
                    string filePath = NorreTraUtils.GetPasswordFileLocation(Environment.OSVersion.Platform);
                    if (File.Exists(filePath))
                    {
                        // Loading replaces the static instance, so callers receive the
                        // deserialized object. If reading fails, the empty object created above
                        // remains.
                        instance.GetPasswordFromDisk();
                    }
                    else
                    {
                        instance.SavePasswordToDisk();
                    }
                }

                return instance;
            }
        }

        // Password is maintained as an encrypted string
        [DataMember(IsRequired = true)]
        public string EncryptedPassword { get; set; }

        // Description  : Revert the password to the default one
        // Revision     : 3.1.0.1
        public void Clear()
        {
            // A null password turns authentication off. This change only reaches the file after
            // SavePasswordToDisk.
            EncryptedPassword = null;
        }

        /**
         * \brief Authenticate user-entered password
         * \return true if user-entered password is the same as saved, false if not
         */
        public bool AuthenticatePassword(string userEnteredPassword)
        {
            // Encrypt
            string encryptedPass = NorreTraUtils.AESManagedEncrypt(userEnteredPassword);
            // Compare
            return encryptedPass.Equals(EncryptedPassword);
        }

        /**
         * \brief Whether password is set. No password -> No authentication needed
         * \return False if password is not initialized or login blank is set
         */
        public bool RequireAuthentication()
        {
            return EncryptedPassword != null;
        }

        /*
         * \brief Check password constraints
         * Is password made of printable ASCII chars ?
         * \return True if user-entered password is ascii. False otherwise
         */
        public bool IsValidPassword(string password)
        {
            // Accepted passwords have at most 14 characters, no leading or trailing space, and
            // every byte in 32..126.
            bool rc = true;

            // Check if first and last char are not spaces
            if (password.Length <= 14 &&
                !password[0].Equals(' ') && 
                !password[password.Length-1].Equals(' '))
            {
                byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
                foreach (byte c in passwordBytes)
                {
                    if (!(c >= 32 && c <= 126))
                    {
                        rc = false;
                        break;
                    }
                }
            }
            else
            {
                rc = false;
            }

            return rc;
        }
        #endregion

        #region Interface

        public NorreTraResult SavePasswordToDisk()
        {
            // This writes the static instance rather than this object. Errors are logged at debug
            // level and returned as InternalError; nothing is thrown.
            try
            {
                // Serialize to JSON obj
                string jsonObjString = JsonSerializer.SerializeToString<PasswordManager>(instance);
                // Save to json file
                string outputFile = NorreTraUtils.GetPasswordFileLocation(Environment.OSVersion.Platform);
                File.WriteAllText(outputFile, jsonObjString, Encoding.UTF8);
            }
            catch (Exception e)
            {
                this.Log().Debug(String.Format("{0} - {1} : {2}", NorreTraUtils.GetCurrentMethodName(), "Application crashed. Call stack", e.StackTrace));
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }

        public NorreTraResult GetPasswordFromDisk()
        {
            try
            {
                // Load JSON file
                string filePath = NorreTraUtils.GetPasswordFileLocation(Environment.OSVersion.Platform);
                // If the file is missing or unreadable, the result is InternalError and instance
                // is left as it was.
                string jsonString = File.ReadAllText(filePath);
                
                // Deserialize file
                instance = JsonSerializer.DeserializeFromString<PasswordManager>(jsonString);
            }
            catch (Exception e)
            {
                this.Log().Debug(String.Format("{0} - {1} : {2}", NorreTraUtils.GetCurrentMethodName(), "Application crashed. Call stack", e.StackTrace));
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }
        #endregion
    }
}
