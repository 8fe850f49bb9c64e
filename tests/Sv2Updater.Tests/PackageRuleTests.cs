/*
 * Runs the package checks on this test's own copy of the program folder. It covers the signature
 * validator on the manifest and its .sig file, the components reader that keeps only signed
 * manifests, and component validation against the digest the manifest lists. Each test changes one
 * byte or one file in that copy and expects the check to fail. Dispose removes the copy.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Matrox;
using Xunit;

namespace Sv2Updater.Tests
{
    /// <summary>
    /// The package checks the load step rests on: signature, manifest pairing and component files.
    /// </summary>
    public class PackageRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder copy.
        /// </summary>
        private readonly Sv2App app = new Sv2App();

        public void Dispose()
        {
            app.Dispose();
        }

        [Fact]
        public void SignatureHoldsOnlyForTheSignedBytesAndNeedsItsSigFile()
        {
            SignatureValidator validator = new SignatureValidator();
            string manifest = app.Path0("Sv2Firmware.xml");
            Assert.True(validator.VerifySignature(manifest));

            byte[] bytes = File.ReadAllBytes(manifest);
            // Flipping the lowest bit of the middle byte keeps the file length the same, so only
            // the content check can reject it.
            bytes[bytes.Length / 2] ^= 1;
            File.WriteAllBytes(manifest, bytes);
            Assert.False(validator.VerifySignature(manifest));

            File.Delete(manifest + ".sig");
            Assert.False(validator.VerifySignature(manifest));
        }

        [Fact]
        public void OnlySignedManifestsAreReadAndAChangedComponentFileFailsValidation()
        {
            // The copy has no .sig file beside it, so the reader has to skip it and return a
            // single package.
            File.Copy(app.Path0("Sv2Firmware.xml"), app.Path0("Unsigned.xml"));
            MatroxSv2FirmwareComponents reader = new MatroxSv2FirmwareComponents();

            var packages = reader.ReadContentsFile(app.Folder + "/");

            MatroxSv2FirmwareComponents.UpdatePackageContents package = Assert.Single(packages);
            Assert.Equal("Sv2Firmware.xml", package.FileName);
            Assert.Equal(Sv2App.NewVersion, package.Version);
            package.FileLock.Close();

            string image = app.Path0("sv2-firmware-2.00.00.010.img");
            byte[] bytes = File.ReadAllBytes(image);
            // Flipping the first byte means the image no longer matches the digest the manifest
            // lists for it.
            bytes[0] ^= 1;
            File.WriteAllBytes(image, bytes);
            Assert.False(new MatroxSv2FirmwareComponents().ValidateComponents(app.Folder + "/", package, null));
        }

        [Fact]
        public void AChangedComponentFileFailsValidationAgainstItsSha256()
        {
            string image = app.Path0("sv2-firmware-2.00.00.010.img");
            string sha256;
            // BitConverter gives pairs like "3F-A0". Dropping the dashes leaves the upper-case hex
            // string that the manifest element carries.
            using (SHA256 hash = SHA256.Create())
                sha256 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(image))).Replace("-", "");
            string manifest = app.Path0("Sv2Firmware.xml");
            // Swaps the MD5 element for a SHA256 element holding the image's current digest, so
            // the validation below has to use SHA-256.
            File.WriteAllText(manifest, Regex.Replace(File.ReadAllText(manifest), "<MD5>.*</MD5>", "<SHA256>" + sha256 + "</SHA256>"));
            MatroxSv2FirmwareComponents.UpdatePackageContents package = Assert.Single(new MatroxSv2FirmwareComponents().ReadContentsFile(app.Folder + "/"));
            package.FileLock.Close();

            byte[] bytes = File.ReadAllBytes(image);
            bytes[0] ^= 1;
            File.WriteAllBytes(image, bytes);
            Assert.False(new MatroxSv2FirmwareComponents().ValidateComponents(app.Folder + "/", package, null));
        }
    }
}
