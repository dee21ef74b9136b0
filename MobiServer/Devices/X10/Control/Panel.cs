using System;
using System.Collections;
using System.Windows.Forms;

using MobiServer.Devices.X10.Data;

namespace MobiServer.Devices.X10.Control
{
    /// <summary>
    /// Holds the X10 modules in rows of three and joins them to the server, the serial link and the
    /// message control. The panel grows with its rows.
    /// </summary>
    public class Panel : MobiServer.Devices.ControlBase
    {
        private const int COLUMNS = 3;
        private ArrayList modules = new ArrayList();
        private System.Drawing.Size moduleSize = new System.Drawing.Size(200, 90);

        public MobiServer.Devices.X10.Data.WriteHandler serialWriteHandler;

        public Panel(TCPServer server, Message message)
            : base("X10", "X10", server, message)
        {
            this.groupBox1.Dock = DockStyle.Fill;
            server.serverReadHandler += new ReadHandler(this.OnServerReadEvent);

            try
            {
                // LoadX10All keys the attached modules 0, 1, 2… in file order.
                Hashtable physicals = Base.LoadX10All();
                for (int i = 0; i < physicals.Count; i++)
                {
                    AddModule((Base)physicals[i]);
                }
            }
            catch (Exception ex)
            {
                PrintError(ex.Message);
            }
        }

        /// <summary>
        /// The owner sets the panel's size after constructing it, so the rows are laid out again
        /// once the panel is shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LayoutRows();
        }

        private void AddModule(Base module)
        {
            module.serverWriteHandler += new WriteHandler(serverControl.OnServerWriteEvent);
            module.messageHandler += new MessageHandler(messageControl.OnMessageEvent);
            module.serialWriteHandler += new MobiServer.Devices.X10.Data.WriteHandler(this.OnSerialWriteEvent);

            moduleSize = module.Size;
            module.Location = new System.Drawing.Point(6 + (modules.Count % COLUMNS) * moduleSize.Width, 16 + (modules.Count / COLUMNS) * moduleSize.Height);
            modules.Add(module);
            groupBox1.Controls.Add(module);
            LayoutRows();
        }

        private void LayoutRows()
        {
            int rows = Math.Max(1, (modules.Count + COLUMNS - 1) / COLUMNS);
            // One row of 200x90 modules gives the designer's height of 122; the width grows only
            // where the modules are wider (Mono scales them with their font).
            this.Size = new System.Drawing.Size(Math.Max(this.Width, 12 + COLUMNS * moduleSize.Width), 32 + rows * moduleSize.Height);
        }

        /// <summary>
        /// Every module takes the message (Out and Dettach, and its own parse errors); Attach is
        /// handled here, since the addressed module may not exist yet.
        /// </summary>
        public override void OnServerReadEvent(object sender, ServerEventArgs e)
        {
            foreach (Base module in modules.ToArray())
            {
                module.OnServerReadEvent(sender, e);
            }

            MobiServer.Devices.X10.Data.Base data = MobiServer.Devices.X10.Data.Base.Parse(e.Args);
            if (data != null && data.State == "Attach")
            {
                // A module is made on the panel's own thread: Mono shows no window made on a
                // client's thread.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate { Attach(data); }));
                }
                else
                {
                    Attach(data);
                }
            }
        }

        private void Attach(MobiServer.Devices.X10.Data.Base data)
        {
            bool found = false;
            foreach (Base module in modules.ToArray())
            {
                if (module.CheckAddress(data.HouseCode, data.UnitCode))
                {
                    // Saving as detached before the type changes keeps the file of the old type
                    // from loading again at the next start.
                    module.Dettach(true);
                    module.SetDeviceType(data.Type);
                    module.Dettach(false);
                    module.SaveSetting();
                    found = true;
                }
            }
            if (!found)
            {
                Base module = new Base(data.HouseCode, data.UnitCode, data.Type);
                // A setting saved as detached was loaded by the constructor.
                module.Dettach(false);
                AddModule(module);
                module.SaveSetting();
            }
        }

        public void OnSerialWriteEvent(object sender, X10EventArgs e)
        {
            if (serialWriteHandler != null)
            {
                serialWriteHandler(sender, e);
            }
        }

        public void OnSerialReadEvent(object sender, X10EventArgs e)
        {
            foreach (Base module in modules.ToArray())
            {
                module.OnSerialReadEvent(sender, e);
            }
        }
    }
}
