/*
 * Serves line-based TCP clients for the window. The Start button toggles listening on the port
 * typed in. One thread accepts connections, and each client gets its own reader thread that raises
 * serverReadHandler with the line split on commas. OnServerWriteEvent sends one CRLF-ended line to
 * every connected client. The clients list is shared by the accept, reader and writer paths and is
 * locked wherever it changes or is walked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MobiServer
{
    /// <summary>
    /// TCP server for device clients on all local addresses: every line a client sends is raised on
    /// serverReadHandler split on commas, and OnServerWriteEvent sends a line to every client.
    /// </summary>
    public class TCPServer : UserControl
    {
        /// <summary>
        /// Raised on each client's reader thread, so handlers must cope with being called off the
        /// UI thread.
        /// </summary>
        public event ReadHandler serverReadHandler;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.TextBox textBoxPort;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ListBox listBoxClients;

        /// <summary>
        /// Null means stopped; buttonStart_Click uses this to choose between starting and stopping.
        /// </summary>
        private TcpListener listener;
        /// <summary>
        /// Locked by every thread that adds, removes or walks it.
        /// </summary>
        private List<TcpClient> clients = new List<TcpClient>();

        public TCPServer()
        {
            InitializeComponent();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            if (listener == null)
            {
                StartServer();
            }
            else
            {
                StopServer();
            }
        }

        private void StartServer()
        {
            try
            {
                // int.Parse throws on a non-number such as "abc", and Start throws if the port is
                // in use; both end in the catch below.
                listener = new TcpListener(IPAddress.Any, int.Parse(textBoxPort.Text));
                listener.Start();
            }
            catch (Exception ex)
            {
                // A bad port number or a port in use is shown, and the server stays stopped.
                listener = null;
                labelStatus.Text = ex.Message;
                return;
            }
            labelStatus.Text = "開始 " + listener.LocalEndpoint;
            buttonStart.Text = "停止";
            textBoxPort.Enabled = false;

            // The listener goes to the thread as an argument, so the thread keeps it after
            // StopServer sets the field to null.
            Thread thread = new Thread(AcceptClients);
            thread.IsBackground = true;
            thread.Start(listener);
        }

        private void StopServer()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends
            // AcceptClients.
            listener.Stop();
            listener = null;
            lock (clients)
            {
                // Each client's reader drops it from the list once its stream is closed.
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
            }
            labelStatus.Text = "停止";
            buttonStart.Text = "開始";
            textBoxPort.Enabled = true;
        }

        private void AcceptClients(object state)
        {
            TcpListener server = (TcpListener)state;
            try
            {
                while (true)
                {
                    TcpClient client = server.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                        // The list box shows each client by its remote endpoint, and ReadClient
                        // removes it by the same string.
                        listBoxClients.Items.Add(client.Client.RemoteEndPoint.ToString());
                    }
                    Thread thread = new Thread(ReadClient);
                    thread.IsBackground = true;
                    thread.Start(client);
                }
            }
            catch (Exception)
            {
                // Stop ends the wait for the next client.
            }
        }

        private void ReadClient(object state)
        {
            TcpClient client = (TcpClient)state;
            // The endpoint is read before any reading starts, since a closed socket can no longer
            // report it.
            string endPoint = client.Client.RemoteEndPoint.ToString();
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                // ReadLine returns null once the client closes its side; "a,b,c" raises
                // {"a","b","c"}, and an empty line raises one empty string.
                while ((line = reader.ReadLine()) != null)
                {
                    if (serverReadHandler != null)
                    {
                        serverReadHandler(this, new ServerEventArgs(line.Split(',')));
                    }
                }
            }
            catch (Exception)
            {
                // The client left or was closed by Stop.
            }
            finally
            {
                lock (clients)
                {
                    // The finally runs on a normal end and on an error alike, so each client
                    // leaves the list exactly once.
                    clients.Remove(client);
                    listBoxClients.Items.Remove(endPoint);
                }
                client.Close();
            }
        }

        public void OnServerWriteEvent(object sender, ServerEventArgs e)
        {
            // Args {"X10","A"} go out as "X10,A\r\n"; the lock keeps the list from changing while
            // it is walked.
            byte[] data = Encoding.UTF8.GetBytes(string.Join(",", e.Args) + "\r\n");
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        // A client that cannot be written to is closed; its reader drops it.
                        client.Close();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelPort = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.listBoxClients = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(4, 9);
            this.labelPort.Name = "labelPort";
            this.labelPort.Text = "ポート";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(48, 6);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(60, 19);
            this.textBoxPort.TabIndex = 0;
            this.textBoxPort.Text = "10000";
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(114, 4);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(60, 23);
            this.buttonStart.TabIndex = 1;
            this.buttonStart.Text = "開始";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(180, 9);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(146, 16);
            this.labelStatus.Text = "停止";
            // 
            // listBoxClients
            // 
            this.listBoxClients.Location = new System.Drawing.Point(4, 32);
            this.listBoxClients.Name = "listBoxClients";
            this.listBoxClients.Size = new System.Drawing.Size(322, 76);
            this.listBoxClients.TabIndex = 2;
            // 
            // TCPServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listBoxClients);
            this.Name = "TCPServer";
            this.Size = new System.Drawing.Size(330, 110);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
