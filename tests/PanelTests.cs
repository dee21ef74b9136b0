/*
 * Feeds the X10 panel client lines and checks what it sends to the controller, what it saves and
 * how its window lays out modules. ClientSays hands a split line straight to the panel's read
 * handler without a socket, while the button and growth tests go through a real connection.
 * Commands turns the controller's byte log into one hex string per command, so expected output
 * reads as text.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using MobiServer.Devices.X10.Control;
using Xunit;

namespace MobiServer.Tests
{
    /// <summary>Client messages as the server hands them to the X10 panel, and the module's own buttons.</summary>
    public class PanelTests : ControllerTest
    {
        void ClientSays(string line)
        {
            Panel.OnServerReadEvent(this, new ServerEventArgs(line.Split(',')));
        }

        /// <summary>The command bytes the controller received after each START_BIT.</summary>
        string[] Commands()
        {
            // Bytes become two hex digits joined by spaces, and splitting on "02 " cuts the text
            // before each start byte: bytes 02 63 46 02 63 47 give "", "63 46 " and "63 47", the
            // empty piece is dropped and the rest are trimmed.
            return string.Join(" ", controller.Received.Select(b => b.ToString("X2")))
                .Split(new[] { "02 " }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Trim()).ToArray();
        }

        [Fact]
        public void OutCommands_SwitchAndBrightenOrDimTheModule()
        {
            ShowForm();
            ClientSays("X10,Out,A,1,Power,1");
            ClientSays("X10,Out,A,1,Power,0");
            ClientSays("X10,Out,A,1,Bright,3");
            ClientSays("X10,Out,A,1,Bright,-2");
            ClientSays("X10,Out,B,1,Power,1");

            // Commands arrive asynchronously, so the count is awaited first; only four are
            // expected because the form starts with Lamp:A1 alone and the B1 line sends nothing.
            Assert.True(WaitFor(() => Commands().Length == 4));
            Assert.Equal(new[] { "63 46 4C 45 41", "63 46 4C 47 41", "63 46 4C 4B 43", "63 46 4C 49 42" }, Commands());
        }

        [Fact]
        public void DettachFromClient_DisablesTheModuleAndSavesIt()
        {
            ShowForm();
            ClientSays("X10,Dettach,A,1,Lamp");

            Assert.False(Module("Lamp:A1").GetEnabled());
            Assert.StartsWith("False", ReadSetting("X10_A_1_Lamp"));
        }

        [Fact]
        public void MalformedLine_GivesAnErrorMessageAndNothingElse()
        {
            ShowForm();
            int before = Messages.Length;
            ClientSays("X10,Out,A");
            ClientSays("X10,Out,A,x,Power,1");

            // Counting from before skips whatever ShowForm already wrote; each malformed line, one
            // too short and one with a non-numeric unit, must add exactly one error.
            Assert.Equal(2, Messages.Length - before);
            Assert.All(Messages.Skip(before), m => Assert.StartsWith("Error: ", m));
            Assert.Empty(controller.Received);
            Assert.True(Module("Lamp:A1").GetEnabled());
        }

        [Fact]
        public void DettachButton_DisablesSavesAndTellsClients_ThenAttachesAgain()
        {
            ShowForm();
            using (TcpClient client = ConnectClient())
            {
                StreamReader reader = new StreamReader(client.GetStream());
                Base a1 = Module("Lamp:A1");
                Button button = Find<Button>(a1, "buttonDettach");

                button.PerformClick();
                Assert.Equal("X10,Dettach,A,1,Lamp", reader.ReadLine());
                Assert.False(a1.GetEnabled());
                Assert.Equal("^", button.Text);
                Assert.StartsWith("False", ReadSetting("X10_A_1_Lamp"));

                button.PerformClick();
                Assert.Equal("X10,Attach,A,1,Lamp", reader.ReadLine());
                Assert.True(a1.GetEnabled());
                Assert.Equal("x", button.Text);
            }
        }

        [Fact]
        public void AttachFromClient_CreatesModulesAndTheWindowGrowsForANewRow()
        {
            ShowForm();
            int height = form.Height;
            using (TcpClient client = ConnectClient())
            {
                SendLine(client, "X10,Attach,B,2,Appliance");
                // SendLine goes over TCP, so the new module is awaited; the form starts with
                // Lamp:A1 alone, which makes two.
                Assert.True(WaitFor(() => Modules.Length == 2));
                Base b2 = Module("Appliance:B2");
                Assert.False(Find<GroupBox>(b2, "groupBoxDim").Visible);
                Assert.StartsWith("True", ReadSetting("X10_B_2_Appliance"));
                Assert.Equal(height, form.Height);

                SendLine(client, "X10,Attach,B,3,Lamp");
                SendLine(client, "X10,Attach,B,4,Lamp");
                Assert.True(WaitFor(() => Modules.Length == 4));
                // By four modules the window has grown by exactly one module height; since
                // coordinates are integers, b2.Bottom < Top + 1 means the last module starts at or
                // below B2's bottom.
                Assert.Equal(height + b2.Height, form.Height);
                Assert.True(b2.Bottom < Modules[3].Top + 1 && Modules[3].Bottom <= Panel.Height);
            }
        }

        [Fact]
        public void AttachFromClient_ReattachesAndChangesTheType()
        {
            ShowForm();
            Base a1 = Module("Lamp:A1");
            ClientSays("X10,Dettach,A,1,Lamp");
            ClientSays("X10,Attach,A,1,Appliance");

            // The reference taken before the detach still names the live module, so reattaching
            // reuses that control and retitles it.
            Assert.True(a1.GetEnabled());
            Assert.Equal("Appliance:A1", a1.groupBox1.Text);
            Assert.False(Find<GroupBox>(a1, "groupBoxDim").Visible);
            Assert.StartsWith("True", ReadSetting("X10_A_1_Appliance"));
            // The old type's file no longer loads at the next start.
            Assert.StartsWith("False", ReadSetting("X10_A_1_Lamp"));

            ClientSays("X10,Attach,A,1,Lamp");
            Assert.Equal("Lamp:A1", a1.groupBox1.Text);
            Assert.True(Find<GroupBox>(a1, "groupBoxDim").Visible);
        }
    }
}
