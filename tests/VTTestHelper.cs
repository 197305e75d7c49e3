/*
 * Shared test setup that turns off parallel test runs and gives device tests a private working
 * folder. It also writes fixture packages and device files in the formats VTPackage and the device
 * manager read. makePackage builds a plain package, zip and writeEncrypto wrap one into an
 * encrypted file, and writeDevice stands in for a connected device.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Jp.Co.Sony.VersionupTool.PackageUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jp.Co.Sony.VersionupTool.Tests
{
    /// <summary>
    /// デバイスのテスト（DeviceRootはA;B;E:、カレントフォルダからの相対）
    /// </summary>
    public abstract class VTDeviceTestBase : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the original directory is
        /// captured before it changes.
        /// </summary>
        private string _current = Environment.CurrentDirectory;

        protected VTDeviceTestBase()
        {
            Environment.CurrentDirectory = VTTestHelper.newFolder();
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _current;
        }
    }

    /// <summary>
    /// テスト用のパッケージ・デバイスを作る
    /// </summary>
    internal static class VTTestHelper
    {
        /// <summary>
        /// 一時フォルダを作る
        /// </summary>
        internal static string newFolder()
        {
            // A random name under the temp path gives each call its own folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// 通常パッケージ（FIRM.BIN、VERSION.TXT、SUM.TXT）を作る
        /// </summary>
        internal static string makePackage(string folder, string version)
        {
            Directory.CreateDirectory(folder);
            // The byte cast makes values cycle 0 to 255, giving the 100000 bytes the tests compare
            // after copying or decryption.
            File.WriteAllBytes(Path.Combine(folder, "FIRM.BIN"), Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(folder, "VERSION.TXT"), "VT-100," + version);
            using (MD5 md5 = MD5.Create())
            {
                // Each SUM.TXT line is a lowercase hex MD5 without dashes, a space, then the file
                // name. It must be written after the two files it hashes.
                File.WriteAllLines(Path.Combine(folder, "SUM.TXT"), new[] { "FIRM.BIN", "VERSION.TXT" }.Select(name =>
                    BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Path.Combine(folder, name)))).Replace("-", "").ToLower() + " " + name));
            }
            return folder;
        }

        /// <summary>
        /// フォルダのファイルをZIPにする
        /// </summary>
        internal static byte[] zip(string folder)
        {
            // ToArray runs after the archive is disposed, because the zip's central directory is
            // written only then. MemoryStream still allows ToArray after being closed.
            MemoryStream stream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                // Only top-level files are added, each under its bare name.
                foreach (string file in Directory.GetFiles(folder))
                {
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        entry.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                    }
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// 暗号化パッケージ（形式バージョン、オプションID、IV、AES-256-CBC）を書く
        /// </summary>
        internal static void writeEncrypto(string file, int formatVersion, int idCount, byte[] plain)
        {
            using (Aes aes = Aes.Create())
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // The layout is an Int32 format version, an Int32 count, that many length-prefixed
                // "VT-100" strings, the raw IV with no length, then the ciphertext under
                // VTPackage.KEY.
                writer.Write(formatVersion);
                writer.Write(idCount);
                // A count of 0 writes no IDs, which the tests use to trigger the unsupported-count
                // error.
                for (int i = 0; i < idCount; i++)
                {
                    writer.Write("VT-100");
                }
                writer.Write(aes.IV);
                writer.Write(aes.CreateEncryptor(VTPackage.KEY, aes.IV).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// デバイスのルートにVTDEVICE.TXTを書く
        /// </summary>
        internal static void writeDevice(string root, string model, string version, string power)
        {
            Directory.CreateDirectory(root);
            // Writes four KEY=VALUE lines. The serial is fixed, while model, version and power
            // come from the arguments.
            File.WriteAllLines(Path.Combine(root, "VTDEVICE.TXT"), new[] { "MODEL=" + model, "VERSION=" + version, "SERIAL=SN0001", "POWER=" + power });
        }
    }
}
