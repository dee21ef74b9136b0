/*
 * Shared setup for the window tests. FormTest gives each test a fresh copy of the shipped setting
 * folder, shows MainForm, and finds controls, modules and message rows by name. It also starts the
 * window's server and connects a client. ControllerTest adds a Controller, which opens a
 * pseudo-terminal, links it as COM4 in the working folder, records every byte the program sends
 * and answers each 0x02 byte with Answer. WaitFor pumps the message loop, so work the form
 * marshals to its own thread can run while a test waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MobiServer.Devices.X10.Control;
using Xunit;

// One window, one COM4 link and one setting folder at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobiServer.Tests
{
    /// <summary>
    /// Each test starts from the shipped setting folder beside the running exe and a shown MainForm.
    /// </summary>
    public abstract class FormTest : IDisposable
    {
        protected MainForm form;

        /// <summary>
        /// Built from Application.StartupPath; the folder is rebuilt for each test and removed
        /// again in Dispose.
        /// </summary>
        protected static string SettingDir
        {
            get { return Path.Combine(Application.StartupPath, "setting"); }
        }

        protected FormTest()
        {
            if (Directory.Exists(SettingDir))
            {
                // Removing leftovers first means a test never sees files written by an earlier
                // test.
                Directory.Delete(SettingDir, true);
            }
            Directory.CreateDirectory(SettingDir);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting");
            foreach (string file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(SettingDir, Path.GetFileName(file)));
            }
        }

        protected static void WriteSetting(string name, string text)
        {
            File.WriteAllText(Path.Combine(SettingDir, name + ".txt"), text);
        }

        protected static string ReadSetting(string name)
        {
            return File.ReadAllText(Path.Combine(SettingDir, name + ".txt"));
        }

        protected MainForm ShowForm()
        {
            form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        protected static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; a missing name throws from the [0] index, and a wrong
            // type fails the cast.
            return (T)parent.Controls.Find(name, true)[0];
        }

        protected MobiServer.Devices.X10.Control.Panel Panel
        {
            get { return Find<MobiServer.Devices.X10.Control.Panel>(form, "panelX10"); }
        }

        protected Base[] Modules
        {
            // Modules are read straight from the panel's group box, in the order they were added.
            get { return Panel.groupBox1.Controls.OfType<Base>().ToArray(); }
        }

        protected Base Module(string label)
        {
            // Single throws unless exactly one module has the label.
            return Modules.Single(m => m.Label == label);
        }

        /// <summary>State and text of each line in the message control.</summary>
        protected string[] Messages
        {
            get
            {
                return Find<ListView>(form, "listViewMessage").Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems[0].Text + ": " + i.SubItems[1].Text).ToArray();
            }
        }

        /// <summary>Runs the message loop until the condition holds or five seconds pass.</summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            // Gives up after five seconds and returns the condition's last value, so callers can
            // assert on it.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end)
            {
                // Pumping the loop lets Invoke calls from server threads, such as a module attach,
                // run while the test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Starts the server in the window on a free port and connects a client on 127.0.0.1.</summary>
        protected TcpClient ConnectClient()
        {
            // Port 0 lets the system pick a free port, which is read and released for the window's
            // server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Find<TextBox>(form, "textBoxPort").Text = port.ToString();
            Find<Button>(form, "buttonStart").PerformClick();
            TcpClient client = new TcpClient("127.0.0.1", port);
            // A five-second receive timeout makes a read on a silent connection fail rather than
            // hang.
            client.ReceiveTimeout = 5000;
            // The accept thread lists the client, so this wait confirms the server has taken the
            // connection.
            Assert.True(WaitFor(() => Find<ListBox>(form, "listBoxClients").Items.Count == 1));
            return client;
        }

        protected void SendLine(TcpClient client, string line)
        {
            // The CRLF ending lets the server's ReadLine see one full line.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(line + "\r\n");
            client.GetStream().Write(data, 0, data.Length);
        }

        public virtual void Dispose()
        {
            if (form != null)
            {
                // The form goes first, then the setting folder it may have written to.
                form.Dispose();
            }
            if (Directory.Exists(SettingDir))
            {
                Directory.Delete(SettingDir, true);
            }
        }
    }

    /// <summary>A FormTest with the test as the controller on COM4.</summary>
    public abstract class ControllerTest : FormTest
    {
        protected Controller controller = new Controller();

        public override void Dispose()
        {
            // The window is disposed before the pseudo-terminal closes and the COM4 link is
            // removed.
            base.Dispose();
            controller.Dispose();
        }
    }

    /// <summary>
    /// The test plays the X10 controller on a pseudo-terminal linked as COM4 in the working folder,
    /// where MainForm opens its port. Every byte received is kept; START_BIT gets Answer.
    /// </summary>
    public sealed class Controller : IDisposable
    {
        [DllImport("libc")] static extern int openpty(out int master, out int slave, byte[] name, IntPtr termp, IntPtr winp);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int poll(int[] fds, uint count, int timeout);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        const string Link = "COM4";
        int master, slave;
        volatile bool running = true;
        List<byte> received = new List<byte>();

        /// <summary>
        /// Public, so a test can set other bytes, or an empty array to send no answer.
        /// </summary>
        public byte[] Answer = { 0x06, 0x0D };

        public Controller()
        {
            byte[] name = new byte[128];
            byte[] termios = new byte[256];
            // openpty fills name with the path of the slave side, which the COM4 link points to.
            Assert.Equal(0, openpty(out master, out slave, name, IntPtr.Zero, IntPtr.Zero));
            tcgetattr(slave, termios);
            // Raw mode lets bytes pass the slave side unchanged, with no line editing or echo.
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            // Any stale COM4 link is removed first, so symlink can create a new one.
            File.Delete(Link);
            symlink(System.Text.Encoding.ASCII.GetString(name).TrimEnd('\0'), Link);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public byte[] Received
        {
            // Returns a copy taken under the lock, so the test reads a fixed snapshot while Serve
            // keeps adding.
            get { lock (received) return received.ToArray(); }
        }

        public void Send(params byte[] data)
        {
            // Writing to the master side makes the bytes readable on COM4.
            write(master, data, (IntPtr)data.Length);
        }

        void Serve()
        {
            byte[] buffer = new byte[64];
            while (running)
            {
                int[] fds = { master, 1 };
                // poll waits at most 50 ms, so the loop sees running turn false within that time.
                if (poll(fds, 1, 50) <= 0) continue;
                int count = (int)read(master, buffer, (IntPtr)buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    lock (received) received.Add(buffer[i]);
                    // Each byte is recorded before any answer is sent, and an empty Answer sends
                    // nothing.
                    if (buffer[i] == 0x02 && Answer.Length > 0) Send(Answer);
                }
            }
        }

        public void Dispose()
        {
            running = false;
            // The 100 ms sleep is longer than a poll wait, so Serve can leave its loop before the
            // descriptors close.
            Thread.Sleep(100);
            close(master);
            close(slave);
            File.Delete(Link);
        }
    }
}
