/*
 * Plays the serial controller against the running form: a module's controls write bytes to it, its
 * reports change the modules, and its answers decide whether a command goes out. Most checks wait
 * on the byte log or on control state.
 */
using System.Windows.Forms;
using MobiServer.Devices.X10.Control;
using Xunit;

namespace MobiServer.Tests
{
    /// <summary>The serial link as MainForm joins it to the panel, with the test as the controller on COM4.</summary>
    public class SerialTests : ControllerTest
    {
        [Fact]
        public void OnClick_IsSentWithTheHandshake_AndTheReportEnablesThePanel()
        {
            ShowForm();
            Base a1 = Module("Lamp:A1");
            GroupBox power = Find<GroupBox>(a1, "groupBoxPower");

            Find<RadioButton>(a1, "radioButtonOn").Checked = true;
            Assert.True(WaitFor(() => controller.Received.Length == 6));
            Assert.Equal(new byte[] { 0x02, 0x63, 0x46, 0x4C, 0x45, 0x41 }, controller.Received);
            // The power group stays disabled after sending and is enabled only once the
            // controller's report arrives, which also sets brightness to 16.
            Assert.False(power.Enabled);

            controller.Send(0x58, 0x46, 0x4C, 0x45, 0x0D);
            Assert.True(WaitFor(() => power.Enabled));
            Assert.Equal(16, Find<TrackBar>(a1, "trackBarBright").Value);

            Find<Button>(a1, "buttonDark").PerformClick();
            Assert.True(WaitFor(() => controller.Received.Length == 12));
            Assert.Equal(new byte[] { 0x02, 0x63, 0x46, 0x4C, 0x49, 0x45 }, System.Linq.Enumerable.Skip(controller.Received, 6));
        }

        [Fact]
        public void ReportForNoUnit_SwitchesEveryModuleOfTheHouse_NullsDropped()
        {
            // Each setting starts with True, adding modules A2 and B1 before the form loads,
            // alongside Lamp:A1.
            WriteSetting("X10_A_2_Lamp", "True\r\nTrue\tFalse\r\n16\r\n");
            WriteSetting("X10_B_1_Lamp", "True\r\nTrue\tFalse\r\n16\r\n");
            ShowForm();

            controller.Send(0x78, 0x46, 0x00, 0x41, 0x47, 0x0D);
            Assert.True(WaitFor(() => Find<RadioButton>(Module("Lamp:A2"), "radioButtonOff").Checked));
            Assert.True(Find<RadioButton>(Module("Lamp:A1"), "radioButtonOff").Checked);
            Assert.True(Find<RadioButton>(Module("Lamp:B1"), "radioButtonOn").Checked);
            // B1, loaded on, stays on while both house A modules show off, and handling the report
            // sends nothing back to the controller.
            Assert.Empty(controller.Received);
        }

        [Fact]
        public void NakOrSilence_DropsTheCommandWithAnError()
        {
            ShowForm();
            Base a1 = Module("Lamp:A1");

            controller.Answer = new byte[] { 0x15, 0x0D };
            Find<RadioButton>(a1, "radioButtonOn").Checked = true;
            controller.Answer = new byte[0];
            Find<RadioButton>(a1, "radioButtonOff").Checked = true;

            // With a NAK answer and then none, the log holds only the two 0x02 start bytes, each
            // attempt stopping before its command bytes, and each failure gets its own error
            // message.
            Assert.Equal(new byte[] { 0x02, 0x02 }, controller.Received);
            Assert.Contains(Messages, m => m.StartsWith("Error: ") && m.Contains("NAK"));
            Assert.Contains(Messages, m => m.StartsWith("Error: ") && m.Contains("no answer"));
        }
    }
}
