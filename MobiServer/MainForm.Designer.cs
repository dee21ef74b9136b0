namespace MobiServer
{
    partial class MainForm
    {
        private global::System.ComponentModel.IContainer components;

        private global::System.IO.Ports.SerialPort serialPort1;
        private global::MobiServer.Message messageControl;
        private global::MobiServer.Devices.X10.Control.Panel panelX10;
        private global::MobiServer.TCPServer serverControl;


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.messageControl = new global::MobiServer.Message();
            this.serverControl = new global::MobiServer.TCPServer();            
            this.SuspendLayout();
            // serialPort1
            this.serialPort1.PortName = "COM4";
            // messageControl
            this.messageControl.Location = new System.Drawing.Point(328, 2);
            this.messageControl.Name = "messageControl";
            this.messageControl.Size = new System.Drawing.Size(312, 110);
            this.messageControl.TabIndex = 1;
            // serverControl
            this.serverControl.Location = new System.Drawing.Point(2, 2);
            this.serverControl.Name = "serverControl";
            this.serverControl.Size = new System.Drawing.Size(330, 110);
            this.serverControl.TabIndex = 2;
            // MainForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(659, 239);
            this.Controls.Add(this.serverControl);
            this.Controls.Add(this.messageControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = " X10Server";
            this.ResumeLayout(false);

        }
    }
}
