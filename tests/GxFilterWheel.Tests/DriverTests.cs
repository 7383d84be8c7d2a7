using System;
using System.IO;
using System.Windows.Forms;
using ASCOM.Utilities;
using Xunit;

namespace ASCOM.RenlaBex.Tests
{
    public class DriverTests
    {
        const string DriverID = "ASCOM.RenlaBex.GxFilterWheel64";
        const string Description = "Example Optics USB Filter Wheel 1 (64 bit)";

        public DriverTests()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "gx-profile-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ASCOM_PROFILE", Folder);
        }

        static string Registered()
        {
            using (Profile P = new Profile() { DeviceType = "FilterWheel" })
                return P.GetValue(DriverID, "", "");
        }

        [Fact]
        public void RegisterThenUnregister()
        {
            GxFilterWheel.RegUnregASCOM(true);
            Assert.Equal(Description, Registered());
            GxFilterWheel.RegUnregASCOM(false);
            Assert.Equal("", Registered());
        }

        // Opens the setup dialog of a new driver, types into it and presses OK; returns the id
        // that the dialog showed
        static string RunSetup(string Typed)
        {
            string Shown = null;
            Timer T = new Timer() { Interval = 50 };
            T.Tick += (s, e) =>
            {
                foreach (Form F in Application.OpenForms)
                {
                    WheelSetupDialogForm D = F as WheelSetupDialogForm;
                    if (D == null) continue;
                    T.Stop();
                    Shown = D.textBoxCameraID.Text;
                    D.textBoxCameraID.Text = Typed;
                    D.AcceptButton.PerformClick();
                    return;
                }
            };
            T.Start();
            new GxFilterWheel().SetupDialog();
            T.Dispose();
            return Shown;
        }

        [Fact]
        public void SetupSavesTypedIdAndKeepsItForEmptyOrNonNumber()
        {
            Assert.Equal("", RunSetup("1234"));
            Assert.Equal("1234", RunSetup(""));
            Assert.Equal("1234", RunSetup("12a"));
            Assert.Equal("1234", RunSetup("1234"));
        }

        [Fact]
        public void IdentityAndUnsupportedCommands()
        {
            GxFilterWheel W = new GxFilterWheel();
            Assert.Equal(Description, W.Description);
            Assert.Equal(Description + " driver", W.Name);
            Assert.StartsWith(Description + "\n", W.DriverInfo);
            Assert.Matches(@"^\d+\.\d+$", W.DriverVersion);
            Assert.Equal(2, W.InterfaceVersion);
            Assert.Empty(W.SupportedActions);
            Assert.Throws<MethodNotImplementedException>(() => W.Action("LineTime", ""));
            Assert.Throws<MethodNotImplementedException>(() => W.CommandBlind("x", false));
            Assert.Throws<MethodNotImplementedException>(() => W.CommandBool("x", false));
            Assert.Throws<MethodNotImplementedException>(() => W.CommandString("x", false));
            Assert.Equal(new[] { "<no filters>" }, W.Names);
            Assert.Equal(new[] { 0 }, W.FocusOffsets);
        }
    }
}
