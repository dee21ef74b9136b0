/*
 * Checks the TCP server with real sockets: a client's line reaches the module and a button event
 * comes back to that client, a closed connection leaves the client list, and a busy port keeps the
 * server stopped.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MobiServer.Devices.X10.Control;
using Xunit;

namespace MobiServer.Tests
{
    public class ServerTests : FormTest
    {
        [Fact]
        public void ClientLine_ReachesTheModule_AndTheModulesEventReachesTheClient()
        {
            ShowForm();
            using (TcpClient client = ConnectClient())
            {
                SendLine(client, "X10,Out,A,1,Power,1");
                Assert.True(WaitFor(() => Find<RadioButton>(Module("Lamp:A1"), "radioButtonOn").Checked));

                Find<Button>(Module("Lamp:A1"), "buttonDettach").PerformClick();
                Assert.Equal("X10,Dettach,A,1,Lamp", new StreamReader(client.GetStream()).ReadLine());
            }
        }

        [Fact]
        public void ClientLeaving_IsDroppedFromTheList()
        {
            ShowForm();
            // The client closes right after connecting, and the server drops it from the list
            // asynchronously, hence the wait.
            ConnectClient().Close();

            Assert.True(WaitFor(() => Find<ListBox>(form, "listBoxClients").Items.Count == 0));
        }

        [Fact]
        public void PortInUse_IsReported_AndTheServerStaysStopped()
        {
            ShowForm();
            // Port 0 lets the system pick a free port, read back from LocalEndpoint; the finally
            // block stops this listener even when an assertion fails.
            TcpListener other = new TcpListener(IPAddress.Any, 0);
            other.Start();
            try
            {
                Find<TextBox>(form, "textBoxPort").Text = ((IPEndPoint)other.LocalEndpoint).Port.ToString();
                Find<Button>(form, "buttonStart").PerformClick();

                Assert.Equal("開始", Find<Button>(form, "buttonStart").Text);
                string status = Find<Label>(form, "labelStatus").Text;
                // The status must differ from both checked texts, and passing it as the assertion
                // message shows what the label said.
                Assert.False(status == "停止" || status.StartsWith("開始"), status);
            }
            finally
            {
                other.Stop();
            }
        }
    }
}
