/*
 * Small status window with three labels showing whether InSim is connected, whether TeamSpeak is
 * reachable and whether the local TeamSpeak user was found. Callers report state through
 * ISConnected, TSConnected and TSPlayerFound. Each stores the flag and repaints the labels only
 * when the value changes, moving to the UI thread if needed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TSWrapper;

namespace LFS_TeamSpeak
{
    public class MainWnd : Form
    {
        /// <summary>
        /// All three flags start false, so a first report of false changes nothing and the designer
        /// texts stay on screen.
        /// </summary>
        private bool ISConn;
        private bool TSConn;
        private bool TSPlayerOK;
        private string playerName;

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
            this.lblISStatus = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblTSStatus = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblTSUserStatus = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblISStatus
            // 
            this.lblISStatus.AutoSize = true;
            this.lblISStatus.Location = new System.Drawing.Point(6, 16);
            this.lblISStatus.Name = "lblISStatus";
            this.lblISStatus.Size = new System.Drawing.Size(111, 13);
            this.lblISStatus.TabIndex = 0;
            this.lblISStatus.Text = "InSim: Not Connected";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblISStatus);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(194, 40);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "LFS";
            // 
            // lblTSStatus
            // 
            this.lblTSStatus.AutoSize = true;
            this.lblTSStatus.Location = new System.Drawing.Point(6, 16);
            this.lblTSStatus.Name = "lblTSStatus";
            this.lblTSStatus.Size = new System.Drawing.Size(179, 13);
            this.lblTSStatus.TabIndex = 1;
            this.lblTSStatus.Text = "TeamSpeak not found: Is it running?";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblTSUserStatus);
            this.groupBox2.Controls.Add(this.lblTSStatus);
            this.groupBox2.Location = new System.Drawing.Point(12, 58);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(194, 56);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "TeamSpeak";
            // 
            // lblTSUserStatus
            // 
            this.lblTSUserStatus.AutoSize = true;
            this.lblTSUserStatus.Location = new System.Drawing.Point(6, 33);
            this.lblTSUserStatus.Name = "lblTSUserStatus";
            this.lblTSUserStatus.Size = new System.Drawing.Size(179, 13);
            this.lblTSUserStatus.TabIndex = 2;
            this.lblTSUserStatus.Text = "User not found: Are you connected?";
            // 
            // MainWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(218, 127);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "MainWnd";
            this.Text = "LFS TeamSpeak";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        public MainWnd()
        {
            playerName = "";
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        public void ISConnected(bool ok)
        {
            if (ISConn == ok) return;
            else
            {
                ISConn = ok;
                UpdateDisplay();
            }
        }

        public void TSConnected(bool ok)
        {
            if (TSConn == ok) return;
            else
            {
                TSConn = ok;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// The name is stored only when the found state flips. A new name reported while the state
        /// stays the same is not shown.
        /// </summary>
        public void TSPlayerFound(bool ok, string name)
        {
            if (TSPlayerOK == ok) return;
            else
            {
                TSPlayerOK = ok;
                playerName = name;
                UpdateDisplay();
            }
        }

        private void UpdateDisplay()
        {
            // When called from a non-UI thread, the method re-invokes itself on the form's thread
            // and waits for it to finish, because labels may only be changed there.
            if (InvokeRequired)
            {
                this.Invoke(new UpdateDisplayDelegate(UpdateDisplay));
                return;
            }

            if (ISConn) lblISStatus.Text = "InSim: Connected";
            else lblISStatus.Text = "Insim: Not connected";
            if (TSConn) lblTSStatus.Text = "TeamSpeak: Connected";
            else lblTSStatus.Text = "TeamSpeak not found: Is it running?";
            if (TSPlayerOK) lblTSUserStatus.Text = "Connected as " + playerName;
            else lblTSUserStatus.Text = "Local user not found";
        }

        private delegate void UpdateDisplayDelegate();


        public System.Windows.Forms.Label lblISStatus;
        private System.Windows.Forms.GroupBox groupBox1;
        public System.Windows.Forms.Label lblTSStatus;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblTSUserStatus;
        private System.ComponentModel.IContainer components;
    }
}
