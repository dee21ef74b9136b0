/*
 * Provides a WinForms base panel for devices: a titled group box, a label used for lookup, and
 * three event channels. Derived panels override OnServerReadEvent, LoadSetting and SaveSetting,
 * push output to the server through CreateServerWriteEvent, and report text through PrintError,
 * PrintMessage and PrintDebug. That text reaches messageControl only when the four-argument
 * constructor has wired it to messageHandler.
 */
using System.Windows.Forms;

using System.Text.RegularExpressions;

using RegularExpressions = System.Text.RegularExpressions;
using Net = System.Net;
using MobiServer.Devices.X10;
using MobiServer.Devices.X10.Control;

using MobiServer.Devices.X10.Data;

namespace MobiServer.Devices
{
    public class ControlBase:UserControl
    {
        public event ReadHandler serverReadHandler;
        public event WriteHandler serverWriteHandler;
        public event MessageHandler messageHandler;
        /// <summary>
        /// Folder name that derived panels join to the application startup path to find per-device
        /// setting files.
        /// </summary>
        protected const string SETTING_DIR = "setting";

        public TCPServer serverControl;
        public Message messageControl;

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.GroupBox groupBox1;

        string label = "";
        string device = "";

        public ControlBase(string device,string label)
        {
            InitializeComponent();
           
            this.device = device;
            this.label = label;
            this.groupBox1.Text = label;

        }
        public ControlBase(string device, string label,TCPServer server,Message message)
        {
            InitializeComponent();
           
            this.device = device;
            this.label = label;

            serverControl = server;
            messageControl = message;
            
            // Of the three constructors, only this one subscribes a listener, so the Print methods
            // reach messageControl only for panels built this way.
            messageHandler += new MessageHandler(this.messageControl.OnMessageEvent);
            this.groupBox1.Text = label;
         
 

        }

        public ControlBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Treats the argument as a regular expression searched anywhere in this panel's label,
        /// ignoring case; e.g. "lamp" matches "Lamp:A3".
        /// </summary>
        public bool CheckLabel(string label)
        {
            Regex r = new Regex(label, RegexOptions.IgnoreCase);
            Match m = r.Match(this.label);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        public string Label
        {
            get
            {
                return this.label;
            }
        }

        /// <summary>
        /// Does nothing here; panels that react to server input override it.
        /// </summary>
        public virtual void OnServerReadEvent(object sender, ServerEventArgs e)
        { 
        }
        /// <summary>
        /// Wraps the argument array in ServerEventArgs and raises serverWriteHandler with this
        /// panel as sender.
        /// </summary>
        public void CreateServerWriteEvent(string[] args)
        {
            ServerEventArgs evt = new ServerEventArgs(args);
            serverWriteHandler(this, evt);
        }

        public virtual void SaveSetting()
        {
         
        }
        public virtual void LoadSetting()
        {
     
        }
 
        /// <summary>
        /// Formats with string.Format, so braces in m are placeholders for args, and tags the text
        /// as an error before raising messageHandler.
        /// </summary>
        public void PrintError(string m, params object[] args)
        {
            string status = string.Format(m, args);
            MessageEventArgs evt = new MessageEventArgs(status, States.Error);
            if (messageHandler != null)
            {
                messageHandler(this, evt);
            }
        }
        /// <summary>
        /// Same as PrintError, but uses the default state of MessageEventArgs.
        /// </summary>
        public void PrintMessage(string m, params object[] args)
        {
            string status = string.Format(m, args);
            MessageEventArgs evt = new MessageEventArgs(status);
            if (messageHandler != null)
            {
                messageHandler(this, evt);
            }
        }
        /// <summary>
        /// Same formatting, tagged with the Debug state.
        /// </summary>
        public void PrintDebug(string m, params object[] args)
        {
            string status = string.Format(m, args);
            MessageEventArgs evt = new MessageEventArgs(status,States.Debug);
            if (messageHandler != null)
            {
                messageHandler(this, evt);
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 76);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // ControlBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "Base";
            this.Size = new System.Drawing.Size(212, 88);
            this.ResumeLayout(false);
        }
    }
}
