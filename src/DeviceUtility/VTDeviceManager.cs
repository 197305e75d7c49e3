/*
 * Finds target devices, which are drives whose root holds VTDEVICE.TXT, and reads that file's
 * KEY=VALUE lines. searchTargetDevice rebuilds the shared root list that targetRoot and
 * checkTergetDevice read. checkTergetDevice decodes a WM_DEVICECHANGE volume broadcast.
 * readDeviceInfo returns null when the file can't be read, and callers treat that as the device
 * being gone.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using Jp.Co.Sony.VersionupTool.LogUtility;

namespace Jp.Co.Sony.VersionupTool.DeviceUtility
{
    /// <summary>
    /// 対象デバイス（ルートにVTDEVICE.TXTを持つUSBドライブ）の管理
    /// </summary>
    public static class VTDeviceManager
    {
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTDeviceManager));

        // DEV_BROADCAST_HDR.dbch_devicetype ボリューム
        private const int DBT_DEVTYP_VOLUME = 0x2;
        // DEV_BROADCAST_VOLUME.dbcv_unitmask の位置
        private const int UNITMASK_OFFSET = 12;

        private const string DEVICE_FILE = "VTDEVICE.TXT";

        // 前回の検索で見つかった対象デバイスのルート
        private static List<string> _targetRoots = new List<string>();

        /// <summary>
        /// 初期化（最初の検索を行う）
        /// </summary>
        /// <param name="hwnd">メインフォームのウィンドウハンドル</param>
        public static void initialize(IntPtr hwnd)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                searchTargetDevice();
            }
        }

        /// <summary>
        /// 対象デバイスを検索する
        /// </summary>
        /// <returns>対象デバイスの数</returns>
        public static int searchTargetDevice()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                List<string> roots = new List<string>();
                // A DeviceRoot value such as E:\;F:\ replaces drive enumeration, and empty entries
                // between semicolons are dropped.
                string setting = ConfigurationManager.AppSettings["DeviceRoot"];
                if (!String.IsNullOrEmpty(setting))
                {
                    roots.AddRange(setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive.IsReady)
                        {
                            roots.Add(drive.RootDirectory.FullName);
                        }
                    }
                }
                // The list is replaced rather than changed in place, so a reader holding the old
                // list still sees a whole one.
                _targetRoots = roots.FindAll(root => File.Exists(Path.Combine(root, DEVICE_FILE)));
                return _targetRoots.Count;
            }
        }

        /// <summary>
        /// 対象デバイス
        /// </summary>
        public static string targetRoot
        {
            // The list is read once into a local so the count check and the index use the same
            // list; the first match wins when several devices are connected.
            get { List<string> roots = _targetRoots; return roots.Count > 0 ? roots[0] : null; }
        }

        /// <summary>
        /// WM_DEVICECHANGEのデバイスが対象デバイスか判定する
        /// </summary>
        /// <param name="lParam">DEV_BROADCAST_HDR</param>
        /// <returns>対象デバイスの時true</returns>
        public static bool checkTergetDevice(IntPtr lParam)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // Offset 4 is dbch_devicetype, after the 4-byte dbch_size; only volume broadcasts
                // carry drive letters.
                if (lParam == IntPtr.Zero || Marshal.ReadInt32(lParam, 4) != DBT_DEVTYP_VOLUME)
                {
                    return false;
                }
                // Old and new roots are combined so that a removal (root only in the old list) and
                // an arrival (root only in the new list) both match.
                List<string> roots = new List<string>(_targetRoots);
                searchTargetDevice();
                roots.AddRange(_targetRoots);
                int unitmask = Marshal.ReadInt32(lParam, UNITMASK_OFFSET);
                for (int i = 0; i < 26; i++)
                {
                    string drive = (char)('A' + i) + ":";
                    // Bit i is letter A plus i: a mask of 0x10 sets bit 4, giving "E:", which
                    // matches a root E:\ by case-insensitive prefix.
                    if ((unitmask & (1 << i)) != 0 && roots.Exists(root => root.StartsWith(drive, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 対象デバイスの情報（VTDEVICE.TXTのKEY=VALUE）を読む
        /// </summary>
        /// <param name="root">デバイスのルート</param>
        /// <returns>情報、読めない時null</returns>
        public static Dictionary<string, string> readDeviceInfo(string root)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                Dictionary<string, string> info = new Dictionary<string, string>();
                try
                {
                    foreach (string line in File.ReadAllLines(Path.Combine(root, DEVICE_FILE)))
                    {
                        // Splits at the first '=' only, so VERSION=1.0=b gives the value 1.0=b;
                        // lines without '=' are skipped, and a repeated key keeps its last value.
                        string[] item = line.Split(new char[] { '=' }, 2);
                        if (item.Length == 2)
                        {
                            info[item[0].Trim()] = item[1].Trim();
                        }
                    }
                }
                catch (IOException e)
                {
                    // Missing files and folders raise IOExceptions too, so a removed device also
                    // yields null.
                    _log.warn("device file not read.", e);
                    return null;
                }
                return info;
            }
        }
    }
}
