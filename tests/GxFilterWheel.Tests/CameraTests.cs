using System;
using System.IO;
using System.Text;
using ASCOM.Utilities;
using Xunit;

namespace ASCOM.RenlaBex.Tests
{
    // The camera jobs, run against the gXusb.dll stand-in with cameras listed in an ini file
    public class CameraTests
    {
        const string Cameras = "[1001]\nRed, 0xFF0000, 10\nGreen, 0x00FF00, -20\nBlue, 0x0000FF, 30\n[1002]\n";
        string Ini;

        public CameraTests()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "gx-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("ASCOM_PROFILE", Folder);
            Ini = Path.Combine(Folder, "gXusb.ini");
            File.WriteAllText(Ini, Cameras);
            Environment.SetEnvironmentVariable("GXUSB_INI", Ini);
        }

        // A driver whose saved camera id is Id, as the setup dialog saves it
        static GxFilterWheel Wheel(uint Id)
        {
            using (Profile P = new Profile() { DeviceType = "FilterWheel" })
                P.WriteValue("ASCOM.RenlaBex.GxFilterWheel64", "camera id", Id.ToString());
            return new GxFilterWheel();
        }

        [Fact]
        public void ConnectOpensFirstCameraAndReadsItsFilters()
        {
            GxFilterWheel W = Wheel(0);
            W.Connected = true;
            Assert.True(W.Connected);
            Assert.Equal(new[] { "Red", "Green", "Blue" }, W.Names);
            Assert.Equal(new[] { 10, -20, 30 }, W.FocusOffsets);
            W.Connected = false;

            GxFilterWheel Missing = Wheel(4242);
            Assert.Equal("Camera not ready.", Assert.Throws<DriverException>(() => Missing.Connected = true).Message);
            Assert.False(Missing.Connected);
        }

        [Fact]
        public void PositionMovesWithinRangeOnly()
        {
            GxFilterWheel W = Wheel(1001);
            Assert.Throws<Exception>(() => W.Position = 1);
            W.Connected = true;
            W.Position = 2;
            Assert.Equal(2, W.Position);
            Assert.Throws<InvalidValueException>(() => W.Position = -1);
            Assert.Throws<InvalidValueException>(() => W.Position = 3);
            Assert.Equal(2, W.Position);
            W.Connected = false;
        }

        [Fact]
        public void LostCameraReadsNotConnected()
        {
            GxFilterWheel W = Wheel(1001);
            W.Connected = true;
            File.WriteAllText(Ini, "[1002]\n");
            Assert.False(W.Connected);
            Assert.Equal(ulong.MaxValue, CameraHandler.GetCameraHandle(1001));
        }

        [Fact]
        public void CameraIsSharedByItsUsers()
        {
            GxFilterWheel W = Wheel(1001);
            W.Connected = true;
            ulong Handle = CameraHandler.GetCameraHandle(1001);
            // The camera driver joins the same camera
            Assert.True(CameraHandler.ConnectCamera(1001, true, false));
            Assert.Equal(Handle, CameraHandler.GetCameraHandle(1001));
            int Index;
            Assert.Same(CameraHandler.FindId(1001, out Index).CameraDriverLock, W.CameraDriverLock);

            W.Connected = false;
            Assert.Equal(Handle, CameraHandler.GetCameraHandle(1001));
            CameraHandler.DisconnectCamera(1001, true, false);
            Assert.Equal(ulong.MaxValue, CameraHandler.GetCameraHandle(1001));

            W.Connected = true;
            Assert.True(W.Connected);
            W.Connected = false;
        }

        [Fact]
        public void CameraLibraryAnswersThroughTheBinding()
        {
            Assert.True(CameraHandler.ConnectCamera(1001, true, false));
            ulong Handle = CameraHandler.GetCameraHandle(1001);
            CDriverCCDandETH Driver = CameraHandler.GetCameraDriver(1001);

            StringBuilder Name = new StringBuilder(8);
            Assert.NotEqual(0, Driver._GetStringParameter(Handle, Drivers.gspCameraDescription, Name.Capacity - 1, Name));
            Assert.Equal("Simulat", Name.ToString());

            ushort[] Image = new ushort[4 * 3 + 1];
            Driver._BeginExposure(Handle, 1);
            Driver._EndExposure(Handle, 1, 0);
            Assert.NotEqual(0, Driver._GetImage(Handle, 10, 20, 4, 3, 4 * 3 * 2, Image));
            Assert.All(new ArraySegment<ushort>(Image, 0, 12), Pixel => Assert.InRange(Pixel, (ushort)100, (ushort)200));
            Assert.Equal(0, Image[12]);
            CameraHandler.DisconnectCamera(1001, true, false);
        }
    }
}
