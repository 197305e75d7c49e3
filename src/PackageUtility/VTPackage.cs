using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Jp.Co.Sony.VersionupTool.LogUtility;

namespace Jp.Co.Sony.VersionupTool.PackageUtility
{
    /// <summary>
    /// パッケージ判明時の種別
    /// </summary>
    internal enum VTPackageType
    {
        /// <summary>
        /// 通常パッケージ
        /// </summary>
        normal,
        /// <summary>
        /// 暗号化パッケージ
        /// </summary>
        encrypto
    }
    /// <summary>
    /// パッケージのエラー種別
    /// </summary>
    internal enum VTPackageErrorType
    {
        /// <summary>
        /// エラーなし
        /// </summary>
        NoError,
        /// <summary>
        /// 暗号化パケージが存在しない
        /// </summary>
        EncryptoPackageNotFound,
        /// <summary>
        /// 暗号化パッケージの中身を読めない
        /// </summary>
        EncryptoPackageNotRead,
        /// <summary>
        /// 暗号化パッケージが複数ある
        /// </summary>
        EncryptopackageCountOver,
        /// <summary>
        /// 暗号化パッケージのオプションID数が異常
        /// </summary>
        EncryptoPackageNotSupportOptionIdCount,
        /// <summary>
        /// 暗号化パッケージにサポートしていないバージョンが指定されている
        /// </summary>
        EncryptoPackageNotSupportVersion,
        /// <summary>
        /// チェックサムファイルを読めない
        /// </summary>
        SumCheckNotRead,
        /// <summary>
        /// チェックサムが一致しない
        /// </summary>
        SumCheckNoMatch,
        /// <summary>
        /// B&Pバージョンを読めない
        /// </summary>
        BAndPVersionNotRead,
        /// <summary>
        /// B&P バージョン情報のフォーマット不正
        /// </summary>
        BAndPVersionFormatError,
        /// <summary>
        /// 暗号化パッケージの復号処理不正
        /// </summary>
        DecreptoError,
        /// <summary>
        /// 暗号化パッケージの解凍処理不正
        /// </summary>
        DecompressError
    }

    /// <summary>
    /// アップデートパッケージ（実行ファイルと同じフォルダのPackage）
    /// </summary>
    internal class VTPackage
    {
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTPackage));

        /// <summary>
        /// 暗号化パッケージの鍵（AES-256）
        /// </summary>
        internal static readonly byte[] KEY = {
            0x3a, 0x91, 0x5c, 0x07, 0xe2, 0x48, 0xb6, 0x1f, 0x70, 0xd9, 0x24, 0x8e, 0x53, 0xc1, 0x0b, 0xfa,
            0x66, 0x2d, 0x9f, 0x84, 0x17, 0xbe, 0x42, 0xe5, 0x39, 0x7c, 0xa0, 0x15, 0xdb, 0x68, 0xf3, 0x2e };
        private const string VERSION_FILE = "VERSION.TXT";
        private const string SUM_FILE = "SUM.TXT";

        /// <summary>
        /// パッケージ種別
        /// </summary>
        public VTPackageType packageType { get; private set; }
        /// <summary>
        /// エラー種別（NoErrorの時のみ使用可）
        /// </summary>
        public VTPackageErrorType errorType { get; private set; }
        /// <summary>
        /// 製品ID
        /// </summary>
        public string productId { get; private set; }
        /// <summary>
        /// バージョン
        /// </summary>
        public string version { get; private set; }
        /// <summary>
        /// 送信するファイル
        /// </summary>
        public List<string> files { get; private set; }

        /// <summary>
        /// パッケージを読み込む
        /// </summary>
        /// <param name="folder">パッケージのフォルダ</param>
        public VTPackage(string folder)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                files = new List<string>();
                if (File.Exists(Path.Combine(folder, VERSION_FILE)))
                {
                    packageType = VTPackageType.normal;
                    errorType = loadNormal(folder);
                }
                else
                {
                    packageType = VTPackageType.encrypto;
                    errorType = loadEncrypto(folder);
                }
                _log.info(String.Format("package {0}: {1} {2} {3}", packageType, errorType, productId, version));
            }
        }

        /// <summary>
        /// 通常パッケージ（VERSION.TXT、SUM.TXTとファイル）を読み込む
        /// </summary>
        private VTPackageErrorType loadNormal(string folder)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                string[] lines;
                try
                {
                    lines = File.ReadAllLines(Path.Combine(folder, VERSION_FILE));
                }
                catch (IOException)
                {
                    return VTPackageErrorType.BAndPVersionNotRead;
                }
                string[] fields = lines.Length == 1 ? lines[0].Split(',') : new string[0];
                Version parsed;
                if (fields.Length != 2 || fields[0].Trim().Length == 0 || !Version.TryParse(fields[1], out parsed))
                {
                    return VTPackageErrorType.BAndPVersionFormatError;
                }
                productId = fields[0].Trim();
                version = fields[1].Trim();

                try
                {
                    lines = File.ReadAllLines(Path.Combine(folder, SUM_FILE));
                }
                catch (IOException)
                {
                    return VTPackageErrorType.SumCheckNotRead;
                }
                using (MD5 md5 = MD5.Create())
                {
                    foreach (string line in lines)
                    {
                        string[] item = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                        string file = item.Length == 2 ? Path.Combine(folder, item[1].Trim()) : null;
                        if (file == null || !File.Exists(file) ||
                            BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "") != item[0].ToUpperInvariant())
                        {
                            return VTPackageErrorType.SumCheckNoMatch;
                        }
                        files.Add(file);
                    }
                }
                return VTPackageErrorType.NoError;
            }
        }

        /// <summary>
        /// 暗号化パッケージ（*.enc）を復号・解凍し、通常パッケージとして読み込む
        /// </summary>
        private VTPackageErrorType loadEncrypto(string folder)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                string[] packages = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.enc") : new string[0];
                if (packages.Length == 0)
                {
                    return VTPackageErrorType.EncryptoPackageNotFound;
                }
                if (packages.Length > 1)
                {
                    return VTPackageErrorType.EncryptopackageCountOver;
                }
                byte[] iv;
                byte[] cipher;
                try
                {
                    using (BinaryReader reader = new BinaryReader(File.OpenRead(packages[0])))
                    {
                        if (reader.ReadInt32() != 1)
                        {
                            return VTPackageErrorType.EncryptoPackageNotSupportVersion;
                        }
                        int count = reader.ReadInt32();
                        if (count < 1)
                        {
                            return VTPackageErrorType.EncryptoPackageNotSupportOptionIdCount;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            _log.debug("option ID: " + reader.ReadString());
                        }
                        iv = reader.ReadBytes(16);
                        if (iv.Length != 16)
                        {
                            return VTPackageErrorType.EncryptoPackageNotRead;
                        }
                        cipher = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
                    }
                }
                catch (Exception e) when (e is IOException || e is FormatException)
                {
                    return VTPackageErrorType.EncryptoPackageNotRead;
                }

                byte[] zip;
                try
                {
                    using (Aes aes = Aes.Create())
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(KEY, iv))
                    {
                        zip = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    }
                }
                catch (Exception e) when (e is CryptographicException || e is ArgumentException)
                {
                    return VTPackageErrorType.DecreptoError;
                }

                string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {
                    using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                    {
                        archive.ExtractToDirectory(temp);
                    }
                }
                catch (InvalidDataException)
                {
                    return VTPackageErrorType.DecompressError;
                }
                return loadNormal(temp);
            }
        }
    }
}
