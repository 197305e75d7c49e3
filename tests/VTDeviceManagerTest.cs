/*
 * Tests for device discovery and volume matching, each run inside a fresh working folder so the
 * relative device roots start empty. One test shows searchTargetDevice counts only roots holding
 * VTDEVICE.TXT and remembers the first one found. The other passes checkTergetDevice a raw 20-byte
 * header and shows it matches against the root remembered by the last search.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Jp.Co.Sony.VersionupTool.DeviceUtility;
using Xunit;

namespace Jp.Co.Sony.VersionupTool.Tests
{
    public class VTDeviceManagerTest : VTDeviceTestBase
    {
        [Fact]
        public void searchCountsRootsHoldingDeviceFile()
        {
            // A root folder without the device file must not be counted.
            Directory.CreateDirectory("B");
            Assert.Equal(0, VTDeviceManager.searchTargetDevice());
            VTTestHelper.writeDevice("A", "VT-100", "1.0", "AC");
            Assert.Equal(1, VTDeviceManager.searchTargetDevice());
            Assert.Equal("VT-100", VTDeviceManager.readDeviceInfo(VTDeviceManager.targetRoot)["MODEL"]);
            VTTestHelper.writeDevice("E:", "VT-100", "1.0", "AC");
            Assert.Equal(2, VTDeviceManager.searchTargetDevice());
        }

        [Fact]
        public void checkMatchesVolumeOfRememberedDevice()
        {
            IntPtr header = Marshal.AllocHGlobal(20);
            try
            {
                VTTestHelper.writeDevice("E:", "VT-100", "1.0", "AC");
                VTDeviceManager.searchTargetDevice();
                // Deleting the folder shows the check relies only on the root remembered by the
                // search, not on the files.
                Directory.Delete("E:", true);

                // The check needs 2 at offset 4. Bit 4 of the mask at offset 12 matches the
                // remembered "E:" root, while bit 5, or 5 at offset 4, does not.
                Marshal.WriteInt32(header, 4, 2);
                Marshal.WriteInt32(header, 12, 1 << 4);
                Assert.True(VTDeviceManager.checkTergetDevice(header));
                Marshal.WriteInt32(header, 12, 1 << 5);
                Assert.False(VTDeviceManager.checkTergetDevice(header));
                Marshal.WriteInt32(header, 4, 5);
                Marshal.WriteInt32(header, 12, 1 << 4);
                Assert.False(VTDeviceManager.checkTergetDevice(header));
            }
            finally
            {
                Marshal.FreeHGlobal(header);
            }
        }
    }
}
