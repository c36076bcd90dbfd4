namespace peltazo.tools
{
    partial class FormBroadcast
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txLog = new System.Windows.Forms.TextBox();
            this.btnEnter = new System.Windows.Forms.Button();
            this.btnEnd = new System.Windows.Forms.Button();
            this.stStrip = new System.Windows.Forms.StatusStrip();
            this.stLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.stLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tmTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.txAddress = new System.Windows.Forms.TextBox();
            this.optBroadcast = new System.Windows.Forms.RadioButton();
            this.optAddress = new System.Windows.Forms.RadioButton();
            this.stStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txLog
            // 
            this.txLog.Location = new System.Drawing.Point(15, 16);
            this.txLog.Multiline = true;
            this.txLog.Name = "txLog";
            this.txLog.ReadOnly = true;
            this.txLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txLog.Size = new System.Drawing.Size(369, 200);
            this.txLog.TabIndex = 0;
            this.txLog.TabStop = false;
            this.toolTip.SetToolTip(this.txLog, "通知ログを表示します。");
            // 
            // btnEnter
            // 
            this.btnEnter.Location = new System.Drawing.Point(58, 324);
            this.btnEnter.Name = "btnEnter";
            this.btnEnter.Size = new System.Drawing.Size(75, 23);
            this.btnEnter.TabIndex = 2;
            this.btnEnter.Text = "通知";
            this.btnEnter.UseVisualStyleBackColor = true;
            this.btnEnter.Click += new System.EventHandler(this.btnEnter_Click);
            // 
            // btnEnd
            // 
            this.btnEnd.Location = new System.Drawing.Point(261, 324);
            this.btnEnd.Name = "btnEnd";
            this.btnEnd.Size = new System.Drawing.Size(75, 23);
            this.btnEnd.TabIndex = 3;
            this.btnEnd.Text = "終了";
            this.toolTip.SetToolTip(this.btnEnd, "アプリケーションを終了します。");
            this.btnEnd.UseVisualStyleBackColor = true;
            this.btnEnd.Click += new System.EventHandler(this.btnEnd_Click);
            // 
            // stStrip
            // 
            this.stStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stLabel1,
            this.stLabel2});
            this.stStrip.Location = new System.Drawing.Point(0, 366);
            this.stStrip.Name = "stStrip";
            this.stStrip.Size = new System.Drawing.Size(397, 22);
            this.stStrip.SizingGrip = false;
            this.stStrip.TabIndex = 4;
            this.stStrip.Text = "statusStrip1";
            // 
            // stLabel1
            // 
            this.stLabel1.AutoSize = false;
            this.stLabel1.Name = "stLabel1";
            this.stLabel1.Size = new System.Drawing.Size(0, 17);
            this.stLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // stLabel2
            // 
            this.stLabel2.AutoSize = false;
            this.stLabel2.Name = "stLabel2";
            this.stLabel2.Size = new System.Drawing.Size(382, 17);
            this.stLabel2.Spring = true;
            this.stLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tmTimer
            // 
            this.tmTimer.Interval = 1000;
            this.tmTimer.Tick += new System.EventHandler(this.tmTimer_Tick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txAddress);
            this.panel1.Controls.Add(this.optBroadcast);
            this.panel1.Controls.Add(this.optAddress);
            this.panel1.Location = new System.Drawing.Point(12, 222);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(382, 92);
            this.panel1.TabIndex = 1;
            // 
            // txAddress
            // 
            this.txAddress.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txAddress.Location = new System.Drawing.Point(15, 35);
            this.txAddress.Name = "txAddress";
            this.txAddress.Size = new System.Drawing.Size(354, 19);
            this.txAddress.TabIndex = 1;
            this.txAddress.TextChanged += new System.EventHandler(this.txAddress_TextChanged);
            // 
            // optBroadcast
            // 
            this.optBroadcast.AutoSize = true;
            this.optBroadcast.Checked = true;
            this.optBroadcast.Location = new System.Drawing.Point(0, 60);
            this.optBroadcast.Name = "optBroadcast";
            this.optBroadcast.Size = new System.Drawing.Size(121, 16);
            this.optBroadcast.TabIndex = 2;
            this.optBroadcast.TabStop = true;
            this.optBroadcast.Text = "通知先を指定しない";
            this.optBroadcast.UseVisualStyleBackColor = true;
            this.optBroadcast.CheckedChanged += new System.EventHandler(this.optBroadcast_CheckedChanged);
            // 
            // optAddress
            // 
            this.optAddress.AutoSize = true;
            this.optAddress.Location = new System.Drawing.Point(0, 13);
            this.optAddress.Name = "optAddress";
            this.optAddress.Size = new System.Drawing.Size(278, 16);
            this.optAddress.TabIndex = 0;
            this.optAddress.Text = "通知先（機器のホスト名、またはIPアドレス）を指定する";
            this.optAddress.UseVisualStyleBackColor = true;
            this.optAddress.CheckedChanged += new System.EventHandler(this.optAddress_CheckedChanged);
            // 
            // FormBroadcast
            // 
            this.ClientSize = new System.Drawing.Size(397, 388);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.stStrip);
            this.Controls.Add(this.btnEnd);
            this.Controls.Add(this.btnEnter);
            this.Controls.Add(this.txLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(405, 415);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(405, 415);
            this.Name = "FormBroadcast";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "imagio カンタン文字認識エージェント 手動通知";
            this.Load += new System.EventHandler(this.FormBroadcast_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBroadcast_FormClosing);
            this.stStrip.ResumeLayout(false);
            this.stStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txLog;
        private System.Windows.Forms.Button btnEnter;
        private System.Windows.Forms.Button btnEnd;
        private System.Windows.Forms.StatusStrip stStrip;
        private System.Windows.Forms.ToolStripStatusLabel stLabel1;
        private System.Windows.Forms.ToolStripStatusLabel stLabel2;
        private System.Windows.Forms.Timer tmTimer;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txAddress;
        private System.Windows.Forms.RadioButton optBroadcast;
        private System.Windows.Forms.RadioButton optAddress;
    }
}
