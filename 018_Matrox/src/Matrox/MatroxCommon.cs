using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Reflection;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Trinet.Core.IO.Ntfs;
using System.Globalization;

namespace Matrox
{
    public class MatroxCommon
    {
        public static ResourceManager Resources { get; private set; }
        public static ResourceManager InternalResources { get; private set; }

        /// <summary>
        /// Relative paths such as the resource DLL names below resolve against the current
        /// directory, so this points it at the executable's folder.
        /// </summary>
        public static void FixCurrentDirectory()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        /// <summary>
        /// The localized set is tried first, then the embedded one; a missing entry yields a new
        /// empty object instead of null.
        /// </summary>
        public static object GetResourceObject(string resource, CultureInfo cultureInfo = null)
        {
            GetLocalizedResources();
            object resourceObject = cultureInfo == null ? Resources.GetObject(resource) : Resources.GetObject(resource, cultureInfo);

            if (resourceObject == null)
            {
                resourceObject = cultureInfo == null ? InternalResources.GetObject(resource) : InternalResources.GetObject(resource, cultureInfo);
            }

            return resourceObject ?? new object();
        }

        public static string GetResourceString(string resource)
        {
            GetLocalizedResources();
            string resourceString = string.Empty;

            resourceString = Resources.GetString(resource);
            // A blank localized string counts as missing and falls back to the embedded text.
            if (String.IsNullOrWhiteSpace(resourceString))
            {
                resourceString = InternalResources.GetString(resource);
            }

            return resourceString ?? string.Empty;
        }

        public static void GetLocalizedResources()
        {
            // Loaded once; later calls reuse both managers.
            if(Resources != null && InternalResources != null)
            {
                return;
            }

            // Get language using the InstalledUICulture.  InstalledUICulture
            // is the language of the Windows operating system.  For example,
            // when running a multiple language version of Windows in French,
            // InstalledUICulture returns "fr-FR".  When running a Japanese
            // version of Windows in English, InstalledUICulture returns "en-US."
            CultureInfo culture = CultureInfo.InstalledUICulture;

            // Find the resource assembly for the default language.
            string resourceAssemblyPath = "UpdaterResources_" + culture.TwoLetterISOLanguageName + ".dll";

            // If resource file for the specified language is not found, use the default one.
            if (!File.Exists(resourceAssemblyPath))
            {
                // Fallback order is the OS language file, then the English file, then the plain
                // one; if none exists LoadFrom throws.
                resourceAssemblyPath = "UpdaterResources_en.dll";
            }

            if (!File.Exists(resourceAssemblyPath))
            {
                resourceAssemblyPath = "UpdaterResources.dll";
            }

            Assembly resourceAssembly = Assembly.LoadFrom(resourceAssemblyPath);

            Resources = new ResourceManager("Sv2Updater.Properties.Resources", resourceAssembly);

            // Get internal resource file. To do this, you must
            // pass the resource assembly, in this case, the
            // currently executing assembly.
            InternalResources = new ResourceManager("Sv2Updater.Properties.Resources", Assembly.GetExecutingAssembly());
        }

        public static ResourceManager GetLocalizedResourcesOld()
        {
            // Get language using the InstalledUICulture.  InstalledUICulture
            // is the language of the Windows operating system.  For example,
            // when running a multiple language version of Windows in French,
            // InstalledUICulture returns "fr-FR".  When running a Japanese
            // version of Windows in English, InstalledUICulture returns "en-US."
            CultureInfo culture = CultureInfo.InstalledUICulture;

            // Find the resource assembly for the default language.
            string resourceAssemblyPath = "UpdaterResources_" + culture.TwoLetterISOLanguageName + ".dll";

            // If resource file for the specified language is not found, use the default one.
            if (!File.Exists(resourceAssemblyPath))
            {
                resourceAssemblyPath = "UpdaterResources_en.dll";
            }

            if (!File.Exists(resourceAssemblyPath))
            {
                resourceAssemblyPath = "UpdaterResources.dll";
            }

            Assembly resourceAssembly = Assembly.LoadFrom(resourceAssemblyPath);

            ResourceManager localizedResource = new ResourceManager("Sv2Updater.Properties.Resources", resourceAssembly);

            return localizedResource;
        }

        public static bool CheckIfCertificateMatchesKey(string certificateFile, string keyFile)
        {
            bool match = false;

            try
            {
                // Load the private key from a PEM file
                AsymmetricCipherKeyPair keyPair;

                using (StreamReader privateKeyReader = System.IO.File.OpenText(keyFile))
                {
                    // The PEM file must hold a key pair, and the key must be RSA; any other
                    // content throws in a cast and the method returns false.
                    keyPair = (AsymmetricCipherKeyPair)new PemReader(privateKeyReader).ReadObject();
                }

                RsaPrivateCrtKeyParameters PrivateKey = (RsaPrivateCrtKeyParameters)keyPair.Private;

                X509Certificate certificate = new X509Certificate2(certificateFile);

                RsaKeyParameters PublicKey = (RsaKeyParameters)DotNetUtilities.FromX509Certificate(certificate).GetPublicKey();

                // check that the modulus and public exponent match
                if (PrivateKey.Modulus.Equals(PublicKey.Modulus) && PublicKey.Exponent.Equals(PrivateKey.PublicExponent))
                {
                    match = true;
                }
            }
            catch (Exception)
            {
            }

            return match;
        }

        // it's always good practice to be able to unblock files that were downloaded
        public static void UnblockFiles()
        {
            // don't even bother trying on non-windows systems
            if (Path.DirectorySeparatorChar == '/')
            {
                return;
            }

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            // Only the drive holding the current directory is checked, and only when it is NTFS,
            // since alternate data streams exist there.
            string directoryRoot = Path.GetPathRoot(Directory.GetCurrentDirectory());

            DriveInfo currentDrive = allDrives.FirstOrDefault(d => d.RootDirectory.Name == directoryRoot);

            if (currentDrive?.DriveFormat == "NTFS")
            {
                foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory()))
                {
                    var currentFile = new FileInfo(file);
                    // Removing the Zone.Identifier stream clears the downloaded-file mark; only
                    // files directly in the current directory are touched, not subfolders.
                    if (Trinet.Core.IO.Ntfs.FileSystem.AlternateDataStreamExists(currentFile, "Zone.Identifier"))
                    {
                        Trinet.Core.IO.Ntfs.FileSystem.GetAlternateDataStream(currentFile, "Zone.Identifier", FileMode.Open).Delete();
                    }
                }
            }
        }
    }
}
