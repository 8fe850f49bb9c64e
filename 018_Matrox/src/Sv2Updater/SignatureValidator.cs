using System;
using System.IO;
using System.Reflection;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Sv2Updater
{
    /// <summary>
    /// Checks a package manifest against its detached signature "&lt;file&gt;.sig" (SHA-256 with RSA)
    /// made with the private half of the PublicKey.MatroxPublic key.
    /// </summary>
    public class SignatureValidator
    {
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool VerifySignature(string file)
        {
            try
            {
                AsymmetricKeyParameter publicKey = PublicKeyFactory.CreateKey(Properties.PublicKey.MatroxPublic);
                ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
                signer.Init(false, publicKey);

                byte[] content = ReadShared(file);
                signer.BlockUpdate(content, 0, content.Length);
                return signer.VerifySignature(ReadShared(file + ".sig"));
            }
            catch (Exception ex)
            {
                Log.Debug("VerifySignature failed for " + file + ": ", ex);
                return false;
            }
        }

        /// <summary>
        /// The component reader keeps the manifest open while the package is in use.
        /// </summary>
        private static byte[] ReadShared(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
