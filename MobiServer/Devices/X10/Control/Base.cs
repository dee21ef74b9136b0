/*
 * Drives one X10 device as a small panel: On/Off radio buttons, brighter and darker buttons, a
 * read-only brightness bar, and a detach button that disables the panel. User actions become
 * X10EventArgs passed to serialWriteHandler, which greys the controls out until OnSerialReadEvent
 * receives a matching frame and redraws the state; commandSendFlag keeps those redraws from
 * sending commands again. Server requests arrive in OnServerReadEvent and become the same
 * commands, while attach and detach changes go back out as string arrays. Each panel's enabled
 * flag, power state and brightness live in a text file named after its address, which LoadX10All
 * scans to rebuild the enabled panels.
 */
using System;
using System.Windows.Forms;
using System.IO;

using System.Collections;
using System.Text.RegularExpressions;

using RegularExpressions = System.Text.RegularExpressions;
using Net = System.Net;
using MobiServer.Devices.X10.Data;

namespace MobiServer.Devices.X10.Control
{
    public class Base : MobiServer.Devices.ControlBase
    {
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Button buttonDettach;
        private System.Windows.Forms.GroupBox groupBoxDim;
        private System.Windows.Forms.Button buttonBright;
        private System.Windows.Forms.Button buttonDark;
        private System.Windows.Forms.TrackBar trackBarBright;
        private System.Windows.Forms.GroupBox groupBoxPower;
        private System.Windows.Forms.RadioButton radioButtonOff;
        private System.Windows.Forms.RadioButton radioButtonOn;

        /// <summary>
        /// Address and type of this panel; the constructor fixes them, except deviceType, which
        /// SetDeviceType can change.
        /// </summary>
        protected char houseCode;
        protected int unitCode;
        protected string deviceType;

        /// <summary>
        /// Delegates assigned by the owner; SendCommand does nothing while serialWriteHandler is
        /// null.
        /// </summary>
        public MobiServer.Devices.X10.Data.ReadHandler serialReadHandler;
        public MobiServer.Devices.X10.Data.WriteHandler serialWriteHandler;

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
            this.buttonDettach = new System.Windows.Forms.Button();
            this.groupBoxDim = new System.Windows.Forms.GroupBox();
            this.buttonBright = new System.Windows.Forms.Button();
            this.buttonDark = new System.Windows.Forms.Button();
            this.trackBarBright = new System.Windows.Forms.TrackBar();
            this.groupBoxPower = new System.Windows.Forms.GroupBox();
            this.radioButtonOff = new System.Windows.Forms.RadioButton();
            this.radioButtonOn = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBoxDim.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBright)).BeginInit();
            this.groupBoxPower.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBoxPower);
            this.groupBox1.Controls.Add(this.groupBoxDim);
            this.groupBox1.Size = new System.Drawing.Size(194, 84);
            // 
            // buttonDettach
            // 
            this.buttonDettach.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonDettach.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonDettach.Location = new System.Drawing.Point(173, 0);
            this.buttonDettach.Name = "buttonDettach";
            this.buttonDettach.Size = new System.Drawing.Size(20, 20);
            this.buttonDettach.TabIndex = 0;
            this.buttonDettach.Text = "x";
            this.buttonDettach.UseVisualStyleBackColor = true;
            this.buttonDettach.Click += new System.EventHandler(this.buttonDettach_Click);
            // 
            // groupBoxDim
            // 
            this.groupBoxDim.Controls.Add(this.buttonBright);
            this.groupBoxDim.Controls.Add(this.buttonDark);
            this.groupBoxDim.Controls.Add(this.trackBarBright);
            this.groupBoxDim.Location = new System.Drawing.Point(72, 11);
            this.groupBoxDim.Name = "groupBoxDim";
            this.groupBoxDim.Size = new System.Drawing.Size(116, 63);
            this.groupBoxDim.TabIndex = 44;
            this.groupBoxDim.TabStop = false;
            this.groupBoxDim.Text = "明るさ";
            // 
            // buttonBright
            // 
            this.buttonBright.Location = new System.Drawing.Point(6, 13);
            this.buttonBright.Name = "buttonBright";
            this.buttonBright.Size = new System.Drawing.Size(53, 20);
            this.buttonBright.TabIndex = 43;
            this.buttonBright.Text = "明るく";
            this.buttonBright.UseVisualStyleBackColor = true;
            this.buttonBright.Click += new System.EventHandler(this.buttonBright_Click);
            // 
            // buttonDark
            // 
            this.buttonDark.Location = new System.Drawing.Point(6, 37);
            this.buttonDark.Name = "buttonDark";
            this.buttonDark.Size = new System.Drawing.Size(53, 20);
            this.buttonDark.TabIndex = 42;
            this.buttonDark.Text = "暗く";
            this.buttonDark.UseVisualStyleBackColor = true;
            this.buttonDark.Click += new System.EventHandler(this.buttonDark_Click);
            // 
            // trackBarBright
            // 
            this.trackBarBright.Enabled = false;
            this.trackBarBright.LargeChange = 10;
            this.trackBarBright.Location = new System.Drawing.Point(65, 12);
            this.trackBarBright.Maximum = 16;
            this.trackBarBright.Name = "trackBarBright";
            this.trackBarBright.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBarBright.Size = new System.Drawing.Size(45, 45);
            this.trackBarBright.TabIndex = 41;
            this.trackBarBright.TickFrequency = 2;
            this.trackBarBright.Scroll += new System.EventHandler(this.trackBarBright_Scroll);
            // 
            // groupBoxPower
            // 
            this.groupBoxPower.Controls.Add(this.radioButtonOff);
            this.groupBoxPower.Controls.Add(this.radioButtonOn);
            this.groupBoxPower.Location = new System.Drawing.Point(8, 11);
            this.groupBoxPower.Name = "groupBoxPower";
            this.groupBoxPower.Size = new System.Drawing.Size(58, 63);
            this.groupBoxPower.TabIndex = 43;
            this.groupBoxPower.TabStop = false;
            this.groupBoxPower.Text = "電源";
            // 
            // radioButtonOff
            // 
            this.radioButtonOff.AutoSize = true;
            this.radioButtonOff.Checked = true;
            this.radioButtonOff.Location = new System.Drawing.Point(11, 39);
            this.radioButtonOff.Name = "radioButtonOff";
            this.radioButtonOff.Size = new System.Drawing.Size(39, 16);
            this.radioButtonOff.TabIndex = 2;
            this.radioButtonOff.TabStop = true;
            this.radioButtonOff.Text = "Off";
            this.radioButtonOff.UseVisualStyleBackColor = true;
            this.radioButtonOff.CheckedChanged += new System.EventHandler(this.radioButtonOff_CheckedChanged);
            // 
            // radioButtonOn
            // 
            this.radioButtonOn.AutoSize = true;
            this.radioButtonOn.Location = new System.Drawing.Point(11, 15);
            this.radioButtonOn.Name = "radioButtonOn";
            this.radioButtonOn.Size = new System.Drawing.Size(37, 16);
            this.radioButtonOn.TabIndex = 1;
            this.radioButtonOn.TabStop = true;
            this.radioButtonOn.Text = "On";
            this.radioButtonOn.UseVisualStyleBackColor = true;
            this.radioButtonOn.CheckedChanged += new System.EventHandler(this.radioButtonOn_CheckedChanged);
            // 
            // Base
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonDettach);
            this.Name = "Base";
            this.Size = new System.Drawing.Size(200, 90);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.buttonDettach, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBoxDim.ResumeLayout(false);
            this.groupBoxDim.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBright)).EndInit();
            this.groupBoxPower.ResumeLayout(false);
            this.groupBoxPower.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// True while the user drives the controls; OnSerialReadEvent clears it so that checking
        /// radio buttons there does not send On or Off back to the device.
        /// </summary>
        bool commandSendFlag = true;

        public Base()
            :base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The label, e.g. "Lamp:A3", is built by GetLabel before the base constructor runs, and
        /// this constructor chain attaches no messageHandler listener.
        /// </summary>
        public Base(char houseCode,int unitCode,string deviceType)
            : base("X10", Base.GetLabel(houseCode, unitCode, deviceType))
        {
            InitializeComponent();

            this.houseCode = houseCode;
            this.unitCode = unitCode;
            this.deviceType = deviceType;

            // Runs before any serialWriteHandler can be assigned, so CheckedChanged events fired
            // by restored radio values send nothing.
            LoadSetting();

            switch (deviceType)
            {
                case "Appliance":
                    {
                        groupBoxDim.Visible = false;
                        // Appliance panels have no dimming, so the power group moves right by half
                        // the dim group's width (116 / 2 = 58, so X goes from 8 to 66).
                        groupBoxPower.Location = new System.Drawing.Point(groupBoxPower.Location.X+groupBoxDim.Width/2,groupBoxPower.Location.Y);
                        break;
                    }
                case "Lamp":
                    {
                        break;
                    }
            }

        }
        public char HouseCode
        {
            get
            {
                return this.houseCode;
            }
        }
        public int UnitCode
        {
            get
            {
                return this.unitCode;
            }
        }
        public string DeviceType
        {
            get
            {
                return this.deviceType;
            }
        }
        /// <summary>
        /// Passes the current enabled state, so the click toggles it: an enabled panel becomes
        /// detached and reports "Dettach", and a detached one is re-enabled and reports "Attach".
        /// </summary>
        private void buttonDettach_Click(object sender, EventArgs e)
        {
            Dettach(groupBox1.Enabled);
            if (groupBox1.Enabled)
            {
                CreateServerWriteEvent("Attach");
            }
            else
            {
                CreateServerWriteEvent("Dettach");
            }
        }
        /// <summary>
        /// true disables the panel and saves its settings so the detached state persists; false
        /// only re-enables it, without saving.
        /// </summary>
        public void Dettach(bool flag)
        {
            if (flag)
            {
                buttonDettach.Text = "^";
                groupBox1.Enabled = false;
                SaveSetting();
            }
            else
            {
                groupBox1.Enabled = true;
                buttonDettach.Text = "x";
            }
        
        }

        /// <summary>
        /// On and Off always send one repetition; dim and bright pass the caller's step count.
        /// </summary>
        public void SendOn()
        {
            SendCommand(houseCode, unitCode, (int)Database.SpecFunc.On,1);
        }
        public void SendOff()
        {
            SendCommand(houseCode, unitCode, (int)Database.SpecFunc.Off,1);
        }
        public void SendDim(int cnt)
        {
            SendCommand(houseCode, unitCode, (int)Database.SpecFunc.Dim,cnt);
        }
        public void SendBright(int cnt)
        {
            SendCommand(houseCode, unitCode, (int)Database.SpecFunc.Bright,cnt);
        }

        /// <summary>
        /// The controls stay disabled after a send until OnSerialReadEvent gets a frame for this
        /// address; with no serialWriteHandler, nothing is disabled or sent.
        /// </summary>
        private void SendCommand(char houseCode,int unitCode,byte functionCode,int repeatCount)
        {
            X10EventArgs evt = new X10EventArgs(houseCode, unitCode, functionCode,repeatCount);
            if (serialWriteHandler != null)
            {
                ChangeGUIEnabled(false);
                serialWriteHandler(this, evt);
            }
        }
        /// <summary>
        /// Only frames whose address passes CheckAddress update the panel, and each handled
        /// function re-enables the controls.
        /// </summary>
        public void OnSerialReadEvent(object sender, X10EventArgs e)
        {
            if (CheckAddress(e.HouseCode, e.UnitCode))
            {
                commandSendFlag = false;

                switch (e.FunctionCode)
                {
                    case (int)MobiServer.Devices.X10.Data.Database.SpecFunc.On:
                        {
                            ChangeGUIEnabled(true);
                            // On shows the bar at its maximum of 16, and Off at its minimum of 0.
                            trackBarBright.Value = trackBarBright.Maximum;
                            radioButtonOn.Checked = true;
                            break;
                        }
                    case (int)MobiServer.Devices.X10.Data.Database.SpecFunc.Off:
                        {
                            ChangeGUIEnabled(true);
                            trackBarBright.Value = trackBarBright.Minimum;
                            radioButtonOff.Checked = true;
                            break;
                        }
                    case (int)MobiServer.Devices.X10.Data.Database.SpecFunc.Dim:
                        {
                            ChangeGUIEnabled(true);
                            // Each Dim or Bright frame moves the bar one step within 0..16,
                            // whatever repeat count was sent; Dim leaves the bar unchanged while
                            // the power shows Off.
                            if (radioButtonOn.Checked)
                            {
                                if (trackBarBright.Value > trackBarBright.Minimum)
                                {
                                    trackBarBright.Value -= 1;
                                }
                            }
                            break;
                        }
                    case (int)MobiServer.Devices.X10.Data.Database.SpecFunc.Bright:
                        {
                            ChangeGUIEnabled(true);
                            if (radioButtonOn.Checked)
                            {
                                if (trackBarBright.Value < trackBarBright.Maximum)
                                {
                                    trackBarBright.Value += 1;
                                }
                            }
                            else
                            {
                                // A Bright frame while Off is shown is taken as turning on at full
                                // brightness.
                                radioButtonOn.Checked = true;
                                trackBarBright.Value = trackBarBright.Maximum;
                            }
                            break;
                        }
                }
                commandSendFlag = true;
            }
            // Pumps pending window messages so the redrawn controls show at once.
            Application.DoEvents();
        }

        /// <summary>
        /// Fires both for user clicks and for Checked changes made in code; commandSendFlag decides
        /// whether a command goes out.
        /// </summary>
        private void radioButtonOn_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonOn.Checked)
            {
                if (commandSendFlag)
                {
                    SendOn();
                }
            }
        }
        private void radioButtonOff_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonOff.Checked)
            {
                if (commandSendFlag)
                {
                    SendOff();
                }
            }
        }

        /// <summary>
        /// Each press sends five bright steps; buttonDark_Click sends five dim steps the same way.
        /// </summary>
        private void buttonBright_Click(object sender, EventArgs e)
        {
            if (commandSendFlag)
            {
                SendBright(5);
            }
        }

        private void buttonDark_Click(object sender, EventArgs e)
        {
            if (commandSendFlag)
            {
                SendDim(5);
            }
        }


        /// <summary>
        /// Checks the address first, using elements 2 and 3 of e.Args as house and unit code, then
        /// parses. For "Out"/Power, Data 1 checks On and any other value checks Off; because
        /// commandSendFlag is true, the change handler then sends the command. For Bright, Data 3
        /// sends three bright steps, while -3 or 0 sends Dim with 3 or 0. Any exception, such as
        /// from a short array or a bad number, goes to PrintError.
        /// </summary>
        public override void OnServerReadEvent(object sender, ServerEventArgs e)
        {

            try
            {
                if (CheckAddress(e.Args))
                {
                    MobiServer.Devices.X10.Data.Base data = MobiServer.Devices.X10.Data.Base.Parse(e.Args);
                    if (data != null)
                    {
                        if (data.State == "Dettach")
                        {
                            Dettach(true);
                        }
                        else if (data.State == "Out")
                        {
                            switch (data.Type)
                            {
                                case "Power":
                                    {
                                        if (data.Data == 1)
                                        {
                                            radioButtonOn.Checked = true;
                                        }
                                        else
                                        {
                                            radioButtonOff.Checked = true;
                                        }
                                        break;
                                    }
                                case "Bright":
                                    {
                                        if (data.Data > 0)
                                        {
                                            SendBright(data.Data);
                                        }
                                        else
                                        {
                                            SendDim(Math.Abs(data.Data));

                                        }
                                        break;
                                    }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                PrintError(ex.Message);
            }

        }

        /// <summary>
        /// Only "Attach" and "Dettach" produce output: the state and address are packed into a
        /// string array and passed to the base overload. Other strings are ignored.
        /// </summary>
        private void CreateServerWriteEvent(string state)
        { 
            switch(state)
            {
                case "Attach":
                case "Dettach":
                    {
                        MobiServer.Devices.X10.Data.Base data = new MobiServer.Devices.X10.Data.Base(state, houseCode, unitCode,deviceType);
                        string[] args = data.ToArray();
                        CreateServerWriteEvent(args);
                        break;
                    }
            }

        }
        /// <summary>
        /// Formats type, colon, house code and unit code; e.g. ('A', 3, "Lamp") gives "Lamp:A3".
        /// </summary>
        static string GetLabel(char houseCode, int unitCode, string deviceType)
        {
            return string.Format("{2}:{0}{1}", houseCode, unitCode, deviceType);
        }
        /// <summary>
        /// Builds e.g. &lt;startup&gt;\setting\X10_A_3_Lamp.txt; LoadX10All reads the same name
        /// pattern back.
        /// </summary>
        string GetFilename()
        {
            string dir = Application.StartupPath + @"\" + SETTING_DIR;
            return dir + @"\" + string.Format("X10_{0}_{1}_{2}.txt", houseCode, unitCode, deviceType);
        }


        /// <summary>
        /// Each file in the setting folder whose name starts with X10_, one word character, digits
        /// and a word becomes a Base, which loads its own file in the constructor. Only enabled
        /// panels are kept, keyed 0, 1, 2 in the order they are added. Directory.GetFiles throws if
        /// the folder does not exist.
        /// </summary>
        public static Hashtable LoadX10All()
        {
            Hashtable physicals = new Hashtable();

            string[] filenames = System.IO.Directory.GetFiles(Application.StartupPath + @"\" + SETTING_DIR);

            foreach (string filename in filenames)
            {
                string label = Path.GetFileNameWithoutExtension(filename);

                Regex r = new Regex(@"^X10_(\w)_(\d+)_(\w+)");
                Match m = r.Match(label);

                if (m.Success)
                {
                    char houseCode = char.Parse(m.Groups[1].ToString());
                    int unitCode = int.Parse(m.Groups[2].ToString());
                    string deviceType = m.Groups[3].ToString();

                    Base x10 = new Base(houseCode, unitCode, deviceType);
                    
                    
                    if (x10.GetEnabled() == true)
                    {

                        physicals.Add(physicals.Count, x10);
                    }
                }


            }

            return physicals;
        }


        /// <summary>
        /// Overwrites the file with three lines, which LoadSetting reads back in the same order:
        /// enabled flag, On and Off states separated by a tab, then the bar value. Write errors are
        /// reported as a plain message.
        /// </summary>
        public override void SaveSetting()
        {
            StreamWriter writer = null;
            string filename = GetFilename();

            try
            {
                writer = new StreamWriter(filename, false);

                writer.WriteLine("{0}", GetEnabled());
                writer.WriteLine("{0}\t{1}", radioButtonOn.Checked, radioButtonOff.Checked);
                writer.WriteLine("{0}", trackBarBright.Value);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.Message);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }

        }
        public override void LoadSetting()
        {

            StreamReader reader = null;
            string filename = GetFilename();
            string line = "";
            string[] items = null;

            try
            {
                // Without a file, the designer defaults remain: enabled, Off checked, bar at 0.
                if (!File.Exists(filename))
                {
                    return;
                }

                reader = new StreamReader(filename);

                line = reader.ReadLine();
                // Lines are applied as they are read, so a bad or missing line stops loading there
                // and the earlier values stay; the error goes to PrintError. A bar value outside
                // 0..16 throws from TrackBar.
                groupBox1.Enabled = bool.Parse(line);


                line = reader.ReadLine();
                items = line.Split("\t".ToCharArray());
                radioButtonOn.Checked = bool.Parse(items[0]);
                radioButtonOff.Checked = bool.Parse(items[1]);

                line = reader.ReadLine();
                trackBarBright.Value = int.Parse(line);

            }
            catch (Exception ex)
            {
                PrintError(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }

        }

        /// <summary>
        /// The dim group is enabled only for Lamp panels; every other type keeps it disabled.
        /// </summary>
        private void ChangeGUIEnabled(bool flag)
        {
            groupBoxPower.Enabled = flag;
            if (deviceType == "Lamp")
            {
                groupBoxDim.Enabled = flag;
            }
            else
            {
                groupBoxDim.Enabled = false;
            }

        }
        /// <summary>
        /// The panel's own house code is used as a case-insensitive pattern against the incoming
        /// one, and unit code 0 matches every unit. For example, a panel at A3 accepts ('a', 3) and
        /// ('A', 0) but not ('A', 5).
        /// </summary>
        public bool CheckAddress(char houseCode, int unitCode)
        {
            bool flag = false;


            Regex r = new Regex(this.houseCode.ToString(), RegexOptions.IgnoreCase);
            Match m = r.Match(houseCode.ToString());

            if (m.Success)
            {
                if (unitCode == this.unitCode || unitCode == 0)
                {
                    flag = true;
                }
            }


            return flag;
        }
        bool CheckAddress(string[] args)
        {
            char houseCode = args[2].ToCharArray()[0];
            int unitCode = int.Parse(args[3]);

            return CheckAddress(houseCode, unitCode);
        }
        /// <summary>
        /// Does nothing when the type is unchanged. The Appliance and Lamp branches shift the power
        /// group by the same 58 pixels in opposite directions, so switching between them restores
        /// the layout.
        /// </summary>
        public void SetDeviceType(string deviceType)
        {
            if (deviceType != this.DeviceType)
            {
                this.deviceType = deviceType;
                this.groupBox1.Text = GetLabel(houseCode, unitCode, deviceType);

                switch (deviceType)
                {
                    case "Appliance":
                        {
                            groupBoxDim.Visible = false;
                            groupBoxPower.Location = new System.Drawing.Point(groupBoxPower.Location.X + groupBoxDim.Width / 2, groupBoxPower.Location.Y);
                            break;
                        }
                    case "Lamp":
                        {
                            groupBoxDim.Visible = true;
                            groupBoxPower.Location = new System.Drawing.Point(groupBoxPower.Location.X - groupBoxDim.Width / 2, groupBoxPower.Location.Y);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The enabled state doubles as the attached state and is what SaveSetting stores first.
        /// </summary>
        public bool GetEnabled()
        {
            return groupBox1.Enabled;
        }

        /// <summary>
        /// Returns false here; derived panels may override it.
        /// </summary>
        public virtual bool Start()
        {
            return false;
        }
        public void Stop()
        {
        }

        private void trackBarBright_Scroll(object sender, EventArgs e)
        {

        }



    }
}
