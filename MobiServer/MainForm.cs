/*
 * Builds the main window, adds the X10 panel in code beside the designer controls, and links that
 * panel to the serial port in both directions. Reads from the SerialManager go to the panel, and
 * the panel's writes go back to the SerialManager. Text messages go out through messageHandler,
 * which the constructor points at messageControl. The form's height follows the X10 panel's height
 * by way of a stored last-known height.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using MobiServer;
using MobiServer.Devices.X10.Data;
using MobiServer.Devices.X10.Control;
using MobiServer.Management;

namespace MobiServer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Last seen panel height, which the resize handler uses to work out how much the form must
        /// grow or shrink.
        /// </summary>
        private int panelX10Height;
        private MessageHandler messageHandler;
 
        // Form methods

        public MainForm()
        {
            InitializeComponent();
            
            // Init
            InitPanelX10();
            // Lets handlers that run off the UI thread, such as serial read events, update
            // controls without the cross-thread check throwing.
            Control.CheckForIllegalCrossThreadCalls = false;

            // event Subscribe
            this.messageHandler += new MessageHandler(messageControl.OnMessageEvent);

            // Serial link to the X10 controller
            SerialManager serialManager = new SerialManager(serialPort1, messageControl);
            serialManager.serialReadHandler += panelX10.OnSerialReadEvent;
            panelX10.serialWriteHandler += serialManager.OnSerialWriteEvent;
            serialManager.Open();

            // Variable Init
            this.panelX10Height = panelX10.Height;
        }

        /// <summary>
        /// Must run after InitializeComponent, because the panel is built from serverControl and
        /// messageControl.
        /// </summary>
        private void InitPanelX10()
        {
            this.panelX10 = new MobiServer.Devices.X10.Control.Panel(this.serverControl, this.messageControl);
            this.panelX10.Location = new System.Drawing.Point(1, 114);
            this.panelX10.Name = "panelX10";
            this.panelX10.Size = new System.Drawing.Size(655, 122);
            this.panelX10.TabIndex = 2;

            // Subscribed after Size is set, so the initial sizing does not fire the handler.
            this.panelX10.Resize += new System.EventHandler(this.panelX10_Resize);
            this.Controls.Add(this.panelX10);
        }
        
        private void panelX10_Resize(object sender, System.EventArgs e)
        {
            // Example: if the panel grows from 122 to 150, the form grows by 28.
            this.Height += panelX10.Height - this.panelX10Height;
            this.panelX10Height = this.panelX10.Height;
        }



        // ------------------------------------------------
        // - Messages
        // ------------------------------------------------

        public void PrintError(string m, params object[] args)
        {
            // String.Format throws if m has more placeholders than args, and the message is
            // dropped when nothing is subscribed.
            MessageEventArgs evt = new MessageEventArgs(String.Format(m, args), States.Error);
            if (messageHandler != null)
            {
                messageHandler.Invoke(this, evt);
            }      
        }

        public void PrintMessage(string m, params object[] args)
        {
            MessageEventArgs evt = new MessageEventArgs(String.Format(m, args));
            if (messageHandler != null)
            {
                messageHandler.Invoke(this, evt);
            }
        }

        public void PrintDebug(string m, params object[] args)
        {
            MessageEventArgs evt = new MessageEventArgs(String.Format(m, args), States.Debug);
            if (messageHandler != null)
            {
                messageHandler.Invoke(this, evt);
            }
        }
    }
}
