/*
 * Tests that VTPackage loads plain and encrypted update packages and reports each failure through
 * errorType, which is read after construction. A plain package is a folder of firmware, version
 * and checksum files built by the helper. An encrypted one is a single UPDATE.enc wrapping a zip
 * of such a folder. The error tests reuse one folder and damage it step by step, so each assertion
 * also depends on the damage left by the lines before it.
 */
using System.IO;
using Jp.Co.Sony.VersionupTool.PackageUtility;
using Xunit;

namespace Jp.Co.Sony.VersionupTool.Tests
{
    public class VTPackageTest
    {
        [Fact]
        public void normalPackageLoads()
        {
            string folder = VTTestHelper.makePackage(VTTestHelper.newFolder(), "1.2.3");
            VTPackage package = new VTPackage(folder);
            Assert.Equal(VTPackageType.normal, package.packageType);
            Assert.Equal(VTPackageErrorType.NoError, package.errorType);
            Assert.Equal("VT-100", package.productId);
            Assert.Equal("1.2.3", package.version);
            // files holds full paths of FIRM.BIN and VERSION.TXT in that order and leaves out
            // SUM.TXT.
            Assert.Equal(new[] { Path.Combine(folder, "FIRM.BIN"), Path.Combine(folder, "VERSION.TXT") }, package.files);
        }

        [Fact]
        public void encryptedPackageLoads()
        {
            string folder = VTTestHelper.newFolder();
            VTTestHelper.writeEncrypto(Path.Combine(folder, "UPDATE.enc"), 1, 2, VTTestHelper.zip(VTTestHelper.makePackage(VTTestHelper.newFolder(), "1.2.3")));
            VTPackage package = new VTPackage(folder);
            Assert.Equal(VTPackageType.encrypto, package.packageType);
            Assert.Equal(VTPackageErrorType.NoError, package.errorType);
            Assert.Equal("VT-100", package.productId);
            Assert.Equal("1.2.3", package.version);
            // Only the names are compared because the test does not fix where decrypted files are
            // placed. The 100000-byte length shows FIRM.BIN came through whole.
            Assert.Equal(new[] { "FIRM.BIN", "VERSION.TXT" }, package.files.ConvertAll(Path.GetFileName));
            Assert.Equal(100000, new FileInfo(package.files[0]).Length);
        }

        [Fact]
        public void normalPackageErrors()
        {
            string folder = VTTestHelper.makePackage(VTTestHelper.newFolder(), "1.0");
            // One appended byte changes the MD5, so the sum listed in SUM.TXT no longer matches.
            File.AppendAllText(Path.Combine(folder, "FIRM.BIN"), "x");
            Assert.Equal(VTPackageErrorType.SumCheckNoMatch, new VTPackage(folder).errorType);

            File.Delete(Path.Combine(folder, "SUM.TXT"));
            Assert.Equal(VTPackageErrorType.SumCheckNotRead, new VTPackage(folder).errorType);

            // SUM.TXT is still missing here, yet the non-numeric version "one" is what gets
            // reported, so the version format error takes precedence.
            File.WriteAllText(Path.Combine(folder, "VERSION.TXT"), "VT-100,one");
            Assert.Equal(VTPackageErrorType.BAndPVersionFormatError, new VTPackage(folder).errorType);
        }

        [Fact]
        public void encryptedPackageErrors()
        {
            string folder = VTTestHelper.newFolder();
            string file = Path.Combine(folder, "UPDATE.enc");
            Assert.Equal(VTPackageErrorType.EncryptoPackageNotFound, new VTPackage(folder).errorType);

            string content = VTTestHelper.makePackage(VTTestHelper.newFolder(), "1.0");
            VTTestHelper.writeEncrypto(file, 2, 1, VTTestHelper.zip(content));
            Assert.Equal(VTPackageErrorType.EncryptoPackageNotSupportVersion, new VTPackage(folder).errorType);

            VTTestHelper.writeEncrypto(file, 1, 0, VTTestHelper.zip(content));
            // An option ID count of 0 is rejected even though the payload itself is a valid zip.
            Assert.Equal(VTPackageErrorType.EncryptoPackageNotSupportOptionIdCount, new VTPackage(folder).errorType);

            VTTestHelper.writeEncrypto(file, 1, 1, new byte[] { 1, 2, 3 });
            // Three bytes encrypt and decrypt fine but are not a zip, so the failure comes at
            // decompression.
            Assert.Equal(VTPackageErrorType.DecompressError, new VTPackage(folder).errorType);

            byte[] data = File.ReadAllBytes(file);
            // Two bytes are too few for the first Int32 of the header.
            File.WriteAllBytes(file, new byte[] { data[0], data[1] });
            Assert.Equal(VTPackageErrorType.EncryptoPackageNotRead, new VTPackage(folder).errorType);

            File.WriteAllBytes(file, data);
            using (FileStream stream = File.OpenWrite(file))
            {
                // Dropping one byte leaves the ciphertext short of a whole AES block, so the
                // header still reads but decryption fails.
                stream.SetLength(data.Length - 1);
            }
            Assert.Equal(VTPackageErrorType.DecreptoError, new VTPackage(folder).errorType);

            // The zip now lacks VERSION.TXT, an error found only after decryption and
            // decompression succeed.
            File.Delete(Path.Combine(content, "VERSION.TXT"));
            VTTestHelper.writeEncrypto(file, 1, 1, VTTestHelper.zip(content));
            Assert.Equal(VTPackageErrorType.BAndPVersionNotRead, new VTPackage(folder).errorType);

            // A second .enc file is an error even though both files are valid.
            File.Copy(file, Path.Combine(folder, "OTHER.enc"));
            Assert.Equal(VTPackageErrorType.EncryptopackageCountOver, new VTPackage(folder).errorType);
        }
    }
}
