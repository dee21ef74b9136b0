/*
 * Checks MainForm as a whole on the shipped settings: its title and controls, the modules loaded
 * from the setting folder, the message states, and the errors shown when no controller is on COM4
 * or the setting folder is missing.
 */
using System.Windows.Forms;
using MobiServer.Devices.X10.Control;
using Xunit;

namespace MobiServer.Tests
{
    public class MainFormTests : FormTest
    {
        [Fact]
        public void Start_OpensTheWindowWithItsControlsAndTheAttachedModules()
        {
            ShowForm();

            Assert.Equal(" X10Server", form.Text);
            Assert.IsType<TCPServer>(Find<Control>(form, "serverControl"));
            Assert.IsType<Message>(Find<Control>(form, "messageControl"));
            Assert.Equal(new[] { "Lamp:A1" }, System.Array.ConvertAll(Modules, m => m.Label));
            // No controller on COM4: an error message, and the window still opens.
            Assert.Contains(Messages, m => m.StartsWith("Error: COM4"));
        }

        [Fact]
        public void PrintMethods_ShowEachMessageWithItsState()
        {
            ShowForm();
            form.PrintMessage("plain {0}", 1);
            form.PrintError("error");
            form.PrintDebug("debug");

            // The first row is skipped; the first test shows it is the COM4 error when no
            // controller is linked.
            Assert.Equal(new[] { "Normal: plain 1", "Error: error", "Debug: debug" }, System.Linq.Enumerable.Skip(Messages, 1));
        }

        [Fact]
        public void Restart_ShowsTheAttachedModulesWithTheirSetting_AndNotTheDetached()
        {
            // Two setting files that differ in their first line; the test expects the B2 module to
            // load and the C3 module not to.
            WriteSetting("X10_B_2_Appliance", "True\r\nTrue\tFalse\r\n7\r\n");
            WriteSetting("X10_C_3_Lamp", "False\r\nFalse\tTrue\r\n0\r\n");
            ShowForm();

            Assert.Equal(new[] { "Lamp:A1", "Appliance:B2" }, System.Array.ConvertAll(Modules, m => m.Label));
            Base b2 = Module("Appliance:B2");
            Assert.True(Find<RadioButton>(b2, "radioButtonOn").Checked);
            Assert.Equal(7, Find<TrackBar>(b2, "trackBarBright").Value);
            // An Appliance module is expected to keep its dim controls hidden.
            Assert.False(Find<GroupBox>(b2, "groupBoxDim").Visible);
        }

        [Fact]
        public void MissingSettingFolder_IsAnErrorMessage()
        {
            // With the folder gone, the panel's loading throws, and the panel shows that error
            // instead of any modules.
            System.IO.Directory.Delete(SettingDir, true);
            ShowForm();

            Assert.Empty(Modules);
            Assert.Contains(Messages, m => m.StartsWith("Error: ") && m.Contains("setting"));
        }
    }
}
