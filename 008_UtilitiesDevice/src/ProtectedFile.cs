using System;
using System.IO;
using System.Reflection;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using log4net;

namespace Utilities.Device
{
    // Deprecated - do not use for new development
    public class ProtectedFile
    {
        /// <summary>
        /// Returns a new array on every call, so clearing one copy after use never affects the next
        /// caller.
        /// </summary>
        private static byte[] SaltCopy
        {
            get
            {
                return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
        }

        private static readonly Log4netExt Log = new Log4netExt(
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// Protect some persisted data in a file.  Should be used for all protected data that is persisted in files that
        /// are stored on the device.
        /// </summary>
        /// <returns><c>true</c>, if protected data was saved to the specified file, <c>false</c> otherwise.</returns>
        /// <param name="filePath">A simple file name, valid on the Mono OS</param>
        /// <param name="dataToProtect">The protected data to persist</param>
        /// <typeparam name="T">The data type of the protected data</typeparam>
        public static bool Save<T>(string filePath, T dataToProtect)
        {
            // Data to serialize that should be protected
            byte[] dataToSerialize = null;

            // Serialize the data into plain bytes
            using (MemoryStream memStream = new MemoryStream())
            {
                // Serialization runs outside the try below, so serializer exceptions propagate to
                // the caller instead of producing false.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                ser.WriteObject(memStream, dataToProtect);
                dataToSerialize = memStream.ToArray();
            }

            // Protect and Unprotect must receive the same entropy bytes, or the stored file cannot
            // be read back.
            byte[] entropy = SaltCopy;

            // Encrypt/protect the data using the Data Protection API
            byte[] protectedData = ProtectedData.Protect(dataToSerialize, entropy, DataProtectionScope.LocalMachine);

            // Clear sensitive data from memory.  (Yes, we know the GC could have already moved this data around in
            // memory and left plain copies in randomly allocated memory.  We want to clean up what we can control, noting
            // that in this particular code, there is an unavoidable duplicate copy of our plain-text data
            // and our secret salt that will be left in a random memory location for a very long time.)
            Array.Clear(dataToSerialize, 0, dataToSerialize.Length);
            // Clearing only touches this call's own copy obtained from SaltCopy.
            Array.Clear(entropy, 0, entropy.Length);

            FileStream fs = null;

            // FileMode.Create replaces any existing file. Only the listed exception types are
            // turned into a false result; any other exception propagates.
            try
            {
                // Open the file for writing
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);

                // Save protected data - only retrieveable if the local machine creates this file!
                fs.Write(protectedData, 0, protectedData.Length);
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException ||
                                       ex is NotSupportedException || ex is FileNotFoundException ||
                                       ex is IOException || ex is SecurityException ||
                                       ex is UnauthorizedAccessException || ex is ObjectDisposedException)
            {
                Log.Warn($"{nameof(Save)} failed", ex);
            }
            finally
            {
                // Runs whether or not Write succeeded, so the handle is always released.
                fs?.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Restore some persisted protected data from a file.  Should be used for all protected data that is persisted
        /// in files that are stored on the device.  Data already restored is taken from the memory cache.
        /// </summary>
        /// <returns><c>true</c>, if protected data was restored from the specified file, <c>false</c> otherwise.</returns>
        /// <param name="filePath">A simple file name, valid on the Mono OS</param>
        /// <param name="protectedData">The restored protected data</param>
        /// <typeparam name="T">The data type of the protected data</typeparam>
        public static bool Restore<T>(string filePath, out T protectedData)
        {
            // The cache key is the file name without directory or extension, so two paths sharing
            // that name share one cache entry. For example, /a/x.dat and /b/x.bin both use "x".
            string settingName = Path.GetFileNameWithoutExtension(filePath);
            ObjectCache defaultCache = MemoryCache.Default;

            // If the memory object cache contains an existing item by that settings name, this item is retrieved
            // from memory, else it will be loaded from disk
            try
            {
                // A missing key yields null. A cached item of another type throws
                // InvalidCastException, which is reported as a failed restore.
                protectedData = (T)defaultCache[settingName];
            }
            catch (InvalidCastException)
            {
                // DEPRECATED
                // Triggered by serializing FactoryModeSettings with .NET 4.5 and deserialize using .NET 3.5, because
                // the old serialization format has been dropped
                protectedData = default(T);
                return false;
            }

            // Null means a cache miss; only then is the file read and decrypted.
            if (protectedData == null)
            {
                CacheItemPolicy policy = new CacheItemPolicy();

                // The entry is evicted when the file changes, so the next Restore reads the new
                // contents from disk.
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(new[] {filePath}));

                // A failed disk read caches nothing, so every later call retries the disk.
                if (RestoreFromDisk<T>(filePath, out protectedData))
                {
                    // The CacheItemPolicy monitors changes in the {filePath}
                    defaultCache.Set(settingName, protectedData, policy);

                    Log.Debug($"ProtectedData was loaded from file {filePath}");
                }
                else
                {
                    protectedData = default(T);
                    return false;
                }
            }
            else
            {
                Log.Debug("ProtectedData was loaded from cache");
            }

            return true;
        }

        /// <summary>
        /// Helper function for restoring protected data from a file on disk
        ///
        /// NOTE: Do not RestoreFromDisk on any file which is written to frequently as this will tie up the CPU
        /// </summary>
        /// <returns><c>true</c>, if the protected data was restored, <c>false</c> otherwise.</returns>
        /// <param name="filePath">A simple file name, valid on the Mono OS</param>
        /// <param name="protectedData">The protected data to restore into</param>
        /// <typeparam name="T">The data type of the protected data</typeparam>
        private static bool RestoreFromDisk<T>(string filePath, out T protectedData)
        {
            FileInfo fileProperties = new FileInfo(filePath);

            // A missing file returns false without logging anything.
            if (fileProperties.Exists)
            {
                FileStream fs = null;
                byte[] entropy = null;

                try
                {
                    // Open the file containing the data that you want to retrieve
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                    // The buffer is sized from the length FileInfo reported before the file was
                    // opened.
                    byte[] protectedSerializedData = new byte[fileProperties.Length];

                    // A single Read must fill the whole buffer. A short read falls through to the
                    // default value and false.
                    if (fs.Read(protectedSerializedData, 0, protectedSerializedData.Length) ==
                        protectedSerializedData.Length)
                    {
                        // Tell the crypto routines what symmetric salt to use for their protection/encryption
                        entropy = SaltCopy;

                        // Decrypt/Restore the protected data into a plain text byte array.
                        byte[] serializedData = ProtectedData.Unprotect(protectedSerializedData, entropy,
                            DataProtectionScope.LocalMachine);

                        // Restore the serialized object from the inflated memory array
                        using (MemoryStream memStream = new MemoryStream(serializedData))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                            protectedData = (T)ser.ReadObject(memStream);
                        }

                        // Clear sensitive data from memory.  (Yes, we know the GC could have already moved this data
                        // around in memory and left plain copies in randomly allocated memory.  We want to clean up
                        // what we can control, noting that in this particular code, there is an unavoidable duplicate
                        // copy of our plain-text data and our secret salt that will be left in a random memory location
                        // for a very long time.)
                        Array.Clear(serializedData, 0, serializedData.Length);

                        return true;
                    }
                }
                catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException ||
                                           ex is NotSupportedException || ex is FileNotFoundException ||
                                           ex is IOException || ex is SecurityException ||
                                           ex is UnauthorizedAccessException || ex is ObjectDisposedException)
                {
                    Log.Warn($"{nameof(Restore)} failed", ex);
                }
                finally
                {
                    // entropy is assigned only after a full read, so it may still be null here.
                    if (entropy != null)
                    {
                        Array.Clear(entropy, 0, entropy.Length);
                    }

                    fs?.Dispose();
                }
            }

            protectedData = default(T);
            return false;
        }
    }
}
