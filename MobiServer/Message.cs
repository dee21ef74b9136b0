/*
 * Shows each MessageEventArgs as a row in a two-column list: the state's name and the text. Error
 * rows are red, Debug rows grey, and Normal rows keep the default colour. Rows are added under a
 * lock, since the server, serial and UI threads all call OnMessageEvent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobiServer
{
    /// <summary>
    /// Lists status, error and debug messages with their state; the newest is kept in view.
    /// Messages may come from any thread.
    /// </summary>
    public class Message : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listViewMessage;
        private System.Windows.Forms.ColumnHeader columnHeaderState;
        private System.Windows.Forms.ColumnHeader columnHeaderMessage;

        public Message()
        {
            InitializeComponent();
        }

        public void OnMessageEvent(object sender, MessageEventArgs e)
        {
            // The first column is the enum name, so States.Error shows as "Error"; the tests read
            // rows back in this "Error: text" form.
            ListViewItem item = new ListViewItem(new string[] { e.State.ToString(), e.Message });
            switch (e.State)
            {
                case States.Error:
                    item.ForeColor = Color.Red;
                    break;
                case States.Debug:
                    item.ForeColor = Color.Gray;
                    break;
            }
            // One row is added and scrolled to at a time under this lock.
            lock (listViewMessage)
            {
                listViewMessage.Items.Add(item);
                // Scrolls the list so the newest row stays in view.
                item.EnsureVisible();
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
            this.listViewMessage = new System.Windows.Forms.ListView();
            this.columnHeaderState = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewMessage
            // 
            this.listViewMessage.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderState,
            this.columnHeaderMessage});
            this.listViewMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewMessage.FullRowSelect = true;
            this.listViewMessage.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewMessage.Name = "listViewMessage";
            this.listViewMessage.TabIndex = 0;
            this.listViewMessage.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderState
            // 
            this.columnHeaderState.Text = "状態";
            this.columnHeaderState.Width = 50;
            // 
            // columnHeaderMessage
            // 
            this.columnHeaderMessage.Text = "メッセージ";
            this.columnHeaderMessage.Width = 240;
            // 
            // Message
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listViewMessage);
            this.Name = "Message";
            this.Size = new System.Drawing.Size(312, 110);
            this.ResumeLayout(false);
        }
    }
}
