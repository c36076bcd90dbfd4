/*
 * Runs a settings window for the data port, announce interval, announce port and log save path,
 * which it reads from PELTAZOConfig, and for the linked application's path, which it reads from
 * LinkApp.xml in a conf folder two levels above the executable path. FormMTool_Load creates the
 * config object, makes sure the conf folder exists, then calls ReadJAFXML and ReadLinkAppXML.
 * Either reader falls back to defaults and rewrites its file when loading or applying values
 * fails. btnExit_Click compares the controls with the loaded values and only asks to save when
 * something differs. The log group copies logs through LogSaver into a timestamped folder under
 * the chosen path.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Peltazo.Logging;

namespace peltazo.tools
{
	/// <summary>
	/// FormMTool の概要の説明です。
	/// </summary>
	public class FormMTool : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared by all instances; errors caught during load, saving settings and log copying are
		/// written here before a message box is shown.
		/// </summary>
		private static readonly Logger logger = LoggerFactory.getLogger(typeof(FormMTool));

		/// <summary>
		/// Fallback link-application table that is loaded when LinkApp.xml cannot be read or lacks
		/// the expected nodes; its mdcri/path element is empty, so the path box starts blank.
		/// </summary>
		private const string DefaultDocLinkApp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><!-- PELTAZO Link Application Tables --><peltazo><link><mdcri><args>\"%1\"</args><invoker>app</invoker><interaction>y</interaction><indesktop>y</indesktop><monitor>off</monitor><name>メディアドライブ　e.Typist for imagio</name><path></path><terminate>auto</terminate><type>app</type></mdcri><mdetver><args>\"%1\"</args><name>e.Typist Version Detector</name><path>Lmetver.exe</path><invoker>app</invoker></mdetver></link></peltazo>";
		/// <summary>
		/// Created in FormMTool_Load; holds both the stored values and the Default* values that
		/// btnDefault_Click restores.
		/// </summary>
		private PELTAZOConfig xmlPeltazo;

		/// <summary>
		/// Kept for the form's lifetime so WriteLinkAppXML can change only the mdcri/path node and
		/// save the rest of the loaded document unchanged.
		/// </summary>
		private System.Xml.XmlDocument docLinkApp = new System.Xml.XmlDocument();
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusStrip stStrip;
		private System.Windows.Forms.ToolStripStatusLabel stLabel1;
		private System.Windows.Forms.ToolStripStatusLabel stLabel2;
		private System.Windows.Forms.Timer tmTimer;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnDefault;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TextBox txAppName;
		private System.Windows.Forms.TextBox txAppPath;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox cxBox;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.Button btnRef;
		private System.Windows.Forms.NumericUpDown nmPort;
		private System.Windows.Forms.NumericUpDown nmInterval;
		private System.Windows.Forms.NumericUpDown nmUPort;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button btnLogSave;
		private System.Windows.Forms.Button btnLogRef;
		private System.Windows.Forms.TextBox txLogPath;
		private System.Windows.Forms.Label label6;

		public FormMTool()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			this.stStrip = new System.Windows.Forms.StatusStrip();
			this.stLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.stLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.tmTimer = new System.Windows.Forms.Timer(this.components);
			this.btnExit = new System.Windows.Forms.Button();
			this.btnDefault = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.txAppName = new System.Windows.Forms.TextBox();
			this.txAppPath = new System.Windows.Forms.TextBox();
			this.cxBox = new System.Windows.Forms.CheckBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.btnRef = new System.Windows.Forms.Button();
			this.nmPort = new System.Windows.Forms.NumericUpDown();
			this.nmInterval = new System.Windows.Forms.NumericUpDown();
			this.nmUPort = new System.Windows.Forms.NumericUpDown();
			this.btnLogSave = new System.Windows.Forms.Button();
			this.btnLogRef = new System.Windows.Forms.Button();
			this.txLogPath = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.stStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nmPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nmInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nmUPort)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// stStrip
			// 
			this.stStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.stLabel1,
			this.stLabel2});
			this.stStrip.Location = new System.Drawing.Point(0, 463);
			this.stStrip.Name = "stStrip";
			this.stStrip.Size = new System.Drawing.Size(496, 24);
			this.stStrip.SizingGrip = false;
			this.stStrip.TabIndex = 6;
			this.stStrip.Text = "statusStrip1";
			// 
			// stLabel1
			// 
			this.stLabel1.AutoSize = false;
			this.stLabel1.Name = "stLabel1";
			this.stLabel1.Size = new System.Drawing.Size(114, 19);
			this.stLabel1.Text = "toolStripStatusLabel1";
			this.stLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// stLabel2
			// 
			this.stLabel2.AutoSize = false;
			this.stLabel2.Name = "stLabel2";
			this.stLabel2.Size = new System.Drawing.Size(367, 19);
			this.stLabel2.Spring = true;
			this.stLabel2.Text = "toolStripStatusLabel2";
			this.stLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tmTimer
			// 
			this.tmTimer.Interval = 1000;
			this.tmTimer.Tick += new System.EventHandler(this.tmTimer_Tick);
			// 
			// btnExit
			// 
			this.btnExit.Location = new System.Drawing.Point(283, 413);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(112, 23);
			this.btnExit.TabIndex = 5;
			this.btnExit.Text = "終了";
			this.toolTip.SetToolTip(this.btnExit, "アプリケーションを終了します。");
			this.btnExit.UseVisualStyleBackColor = true;
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnDefault
			// 
			this.btnDefault.Location = new System.Drawing.Point(81, 413);
			this.btnDefault.Name = "btnDefault";
			this.btnDefault.Size = new System.Drawing.Size(110, 23);
			this.btnDefault.TabIndex = 4;
			this.btnDefault.Text = "既定値に戻す";
			this.toolTip.SetToolTip(this.btnDefault, "すべての設定を初期値に戻します。");
			this.btnDefault.UseVisualStyleBackColor = true;
			this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
			// 
			// txAppName
			// 
			this.txAppName.Location = new System.Drawing.Point(130, 28);
			this.txAppName.Name = "txAppName";
			this.txAppName.ReadOnly = true;
			this.txAppName.Size = new System.Drawing.Size(278, 19);
			this.txAppName.TabIndex = 1;
			this.toolTip.SetToolTip(this.txAppName, "起動するアプリケーション名です。");
			// 
			// txAppPath
			// 
			this.txAppPath.Location = new System.Drawing.Point(130, 67);
			this.txAppPath.Name = "txAppPath";
			this.txAppPath.Size = new System.Drawing.Size(278, 19);
			this.txAppPath.TabIndex = 4;
			this.toolTip.SetToolTip(this.txAppPath, "起動するアプリケーションのインストールパス名です。");
			// 
			// cxBox
			// 
			this.cxBox.AutoSize = true;
			this.cxBox.Checked = true;
			this.cxBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cxBox.Location = new System.Drawing.Point(13, 31);
			this.cxBox.Name = "cxBox";
			this.cxBox.Size = new System.Drawing.Size(157, 16);
			this.cxBox.TabIndex = 0;
			this.cxBox.Text = "自動通知機能を有効にする";
			this.toolTip.SetToolTip(this.cxBox, "自動通知機能の設定をします。");
			this.cxBox.UseVisualStyleBackColor = true;
			this.cxBox.CheckedChanged += new System.EventHandler(this.cxBox_CheckedChanged);
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(414, 28);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(45, 23);
			this.btnSearch.TabIndex = 2;
			this.btnSearch.Text = "検索";
			this.toolTip.SetToolTip(this.btnSearch, "起動するアプリケーション\r\nのインストールパス名を\r\n自動検索します。");
			this.btnSearch.UseVisualStyleBackColor = true;
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// btnRef
			// 
			this.btnRef.Location = new System.Drawing.Point(414, 67);
			this.btnRef.Name = "btnRef";
			this.btnRef.Size = new System.Drawing.Size(45, 23);
			this.btnRef.TabIndex = 5;
			this.btnRef.Text = "参照";
			this.toolTip.SetToolTip(this.btnRef, "起動するアプリケーションのインストール\r\nパス名を参照設定します。");
			this.btnRef.UseVisualStyleBackColor = true;
			this.btnRef.Click += new System.EventHandler(this.btnRef_Click);
			// 
			// nmPort
			// 
			this.nmPort.Location = new System.Drawing.Point(164, 28);
			this.nmPort.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.nmPort.Minimum = new decimal(new int[] {
			1024,
			0,
			0,
			0});
			this.nmPort.Name = "nmPort";
			this.nmPort.Size = new System.Drawing.Size(70, 19);
			this.nmPort.TabIndex = 1;
			this.toolTip.SetToolTip(this.nmPort, "データ通信ポート番号を設定します。範囲は1024から65535です。");
			this.nmPort.Value = new decimal(new int[] {
			1024,
			0,
			0,
			0});
			// 
			// nmInterval
			// 
			this.nmInterval.Location = new System.Drawing.Point(339, 28);
			this.nmInterval.Maximum = new decimal(new int[] {
			1200,
			0,
			0,
			0});
			this.nmInterval.Name = "nmInterval";
			this.nmInterval.Size = new System.Drawing.Size(70, 19);
			this.nmInterval.TabIndex = 2;
			this.toolTip.SetToolTip(this.nmInterval, "同報通知するインターバル時間を設定します。\r\n範囲は0から1200です。0を設定すると自動通知機能は無効になります。");
			// 
			// nmUPort
			// 
			this.nmUPort.Location = new System.Drawing.Point(339, 67);
			this.nmUPort.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.nmUPort.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.nmUPort.Name = "nmUPort";
			this.nmUPort.Size = new System.Drawing.Size(70, 19);
			this.nmUPort.TabIndex = 4;
			this.toolTip.SetToolTip(this.nmUPort, "アナウンスポート番号を設定します。範囲は1から65535です。");
			this.nmUPort.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// btnLogSave
			// 
			this.btnLogSave.Enabled = false;
			this.btnLogSave.Location = new System.Drawing.Point(351, 62);
			this.btnLogSave.Name = "btnLogSave";
			this.btnLogSave.Size = new System.Drawing.Size(108, 23);
			this.btnLogSave.TabIndex = 3;
			this.btnLogSave.Text = "実行";
			this.toolTip.SetToolTip(this.btnLogSave, "ログ一括取得ファイルをログ保存パスに保存します。");
			this.btnLogSave.UseVisualStyleBackColor = true;
			this.btnLogSave.Click += new System.EventHandler(this.btnLogSave_Click);
			// 
			// btnLogRef
			// 
			this.btnLogRef.Location = new System.Drawing.Point(414, 22);
			this.btnLogRef.Name = "btnLogRef";
			this.btnLogRef.Size = new System.Drawing.Size(45, 23);
			this.btnLogRef.TabIndex = 2;
			this.btnLogRef.Text = "参照";
			this.toolTip.SetToolTip(this.btnLogRef, "ログ一括取得ファイルを保存するパス名を参照設定します。");
			this.btnLogRef.UseVisualStyleBackColor = true;
			this.btnLogRef.Click += new System.EventHandler(this.btnLogRef_Click);
			// 
			// txLogPath
			// 
			this.txLogPath.Location = new System.Drawing.Point(130, 22);
			this.txLogPath.Name = "txLogPath";
			this.txLogPath.Size = new System.Drawing.Size(278, 19);
			this.txLogPath.TabIndex = 1;
			this.toolTip.SetToolTip(this.txLogPath, "ログ一括取得ファイルを保存するパス名です。");
			this.txLogPath.TextChanged += new System.EventHandler(this.txLogPath_TextChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.nmPort);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(470, 63);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "データ通信に関する設定";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(14, 30);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(109, 12);
			this.label5.TabIndex = 0;
			this.label5.Text = "データ通信ポート番号";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.nmInterval);
			this.groupBox2.Controls.Add(this.nmUPort);
			this.groupBox2.Controls.Add(this.cxBox);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(12, 81);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(470, 101);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "同報通知に関する設定";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(188, 70);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(103, 12);
			this.label2.TabIndex = 3;
			this.label2.Text = "アナウンスポート番号";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(188, 31);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(109, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = "通知インターバル（秒）";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnSearch);
			this.groupBox3.Controls.Add(this.btnRef);
			this.groupBox3.Controls.Add(this.txAppName);
			this.groupBox3.Controls.Add(this.txAppPath);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Location = new System.Drawing.Point(12, 188);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(470, 101);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "連携アプリケーションの設定";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(11, 70);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(79, 12);
			this.label3.TabIndex = 3;
			this.label3.Text = "インストールパス";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(11, 31);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(98, 12);
			this.label4.TabIndex = 0;
			this.label4.Text = "アプリケーション名称";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.btnLogSave);
			this.groupBox4.Controls.Add(this.btnLogRef);
			this.groupBox4.Controls.Add(this.txLogPath);
			this.groupBox4.Controls.Add(this.label6);
			this.groupBox4.Location = new System.Drawing.Point(12, 295);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(470, 101);
			this.groupBox4.TabIndex = 3;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "ログ一括取得";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(15, 25);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(66, 12);
			this.label6.TabIndex = 0;
			this.label6.Text = "ログ保存パス";
			// 
			// FormMTool
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(496, 487);
			this.ControlBox = false;
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnDefault);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.stStrip);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(502, 512);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(502, 512);
			this.Name = "FormMTool";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "imagio カンタン文字認識エージェント 管理ツール（設定値変更）";
			this.Load += new System.EventHandler(this.FormMTool_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMTool_FormClosing);
			this.stStrip.ResumeLayout(false);
			this.stStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nmPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nmInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nmUPort)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Fired every 1000 ms once enabled in FormMTool_Load, so the right status label shows a
		/// clock that updates each second.
		/// </summary>
		private void tmTimer_Tick(object sender, System.EventArgs e)
		{
			stLabel2.Text = System.DateTime.Now.ToString();
		}

		// アセンブリバージョンを取得
		public string GetVer()
		{
			string	strExepath;
			string	strVer;

			strExepath	= Application.ExecutablePath;
			FileVersionInfo	ver		= FileVersionInfo.GetVersionInfo(strExepath);
			strVer		= "ver_";
			strVer		+= ver.FileMajorPart.ToString()	+ ".";
			strVer		+= ver.FileMinorPart.ToString()	+ ".";
			strVer		+= ver.FileBuildPart.ToString();

			return	(strVer);
		}

		private void FormMTool_Load(object sender, System.EventArgs e)
		{
			// The version is appended to the title at load time, replacing the title text set by
			// the designer.
			this.Text = "imagio カンタン文字認識エージェント 管理ツール（設定値変更）  " + GetVer();
			xmlPeltazo = new PELTAZOConfig();
			try
			{
				// Runs before the readers so the rewrites done by ReadJAFXML and ReadLinkAppXML
				// have a folder to write into.
				CheckConfDir();

				//ステータスラベル初期化
				this.stLabel1.Width = 300;				//コントロールの幅
				this.stLabel1.Text = "";				//テキスト
				// The second label takes whatever strip width is left after the 300-pixel first
				// label.
				this.stLabel2.Width = this.stStrip.Width - 300;			//コントロールの幅

				//日付表示
				this.tmTimer_Tick(sender, e);
				// Called once directly so the clock is filled in at once instead of staying blank
				// until the first tick.
				this.tmTimer.Enabled = true;
				// 2012.09.09 defect #50 start
				this.cxBox_CheckedChanged(sender, e);
				// 2012.09.09 defect #50 end
				ReadJAFXML();
				// Runs after ReadJAFXML; any exception from either reader lands in the catch
				// below, which disposes the form.
				ReadLinkAppXML();
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				MessageBox.Show("初期化に失敗しました。" + Environment.NewLine + ex.Message, "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Dispose();
			}
		}

		private void FormMTool_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.Dispose();
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			bool reset = true;
            //入力チェック
			string strPath = txAppPath.Text;
			// An empty path is allowed and skips the existence check; only a non-empty path to a
			// missing file blocks closing.
			if (!System.IO.File.Exists(strPath) && strPath != "" && strPath != null)
			{
				MessageBox.Show("インストールパスに存在しないファイルが入力されています", "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

				// 2012.09.18 Defect #163 Start
				//	存在するフォルダのチェック	
				//	→　フォルダ名入力されていればチェックを行う
			string strLogPath = txLogPath.Text;
			// As with the application path, an empty log path is accepted and only a non-empty
			// path to a missing folder stops the exit.
			if (Directory.Exists(strLogPath) == false && strLogPath != "" && strLogPath != null)
			{
				MessageBox.Show("ログ保存パスに存在しないフォルダ名が入力されています", "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
				// 2012.09.18 Defect #163 End
			if (xmlPeltazo.DataPort == nmPort.Value)
			{
				// Because && binds tighter than ||, this matches when notification is off and the
				// stored interval is 0, or when it is on and the stored interval equals the
				// control, mirroring how WriteJAFXML stores a disabled state as 0.
				if (!cxBox.Checked && xmlPeltazo.AnnounceInterval == 0 || cxBox.Checked && xmlPeltazo.AnnounceInterval == nmInterval.Value)
				{
					if (xmlPeltazo.AnnouncePort == nmUPort.Value && docLinkApp.DocumentElement.SelectSingleNode("/peltazo/link/mdcri/path").InnerText == txAppPath.Text)
					{
						// Everything matches, so the form closes without asking to save.
						if (xmlPeltazo.LogSavePath == txLogPath.Text)
						{
						Close();
						return;
					}
						// Only the log path differs, so saving is still offered but the restart
						// notice is skipped.
						reset = false;
					}
				}
			}

			// Cancel leaves the form open with the edits intact; No closes without writing
			// anything.
			DialogResult ret = MessageBox.Show(this, "設定を保存しますか？", "管理ツール", MessageBoxButtons.YesNoCancel);
	        if(ret == DialogResult.Yes)
			{
				try
				{
					WriteJAFXML();
					WriteLinkAppXML();
					// Set when the port, interval, announce port or application path changed.
					if (reset)
					{
						MessageBox.Show("設定を反映するためOSの再起動を行ってください", "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					MessageBox.Show("設定保存に失敗しました。" + Environment.NewLine + ex.Message, "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// The form closes even when saving failed, after the error has been shown.
				Close();
			}
	 		else if(ret == DialogResult.No)
			{
				Close();
			}
			
		}

		private void btnDefault_Click(object sender, System.EventArgs e)
		{
			// Setting cxBox.Checked raises cxBox_CheckedChanged, which re-enables the interval and
			// announce port boxes. Clearing txLogPath raises txLogPath_TextChanged, which updates
			// the log save button.
			nmPort.Value = xmlPeltazo.DefaultDataPort;
			cxBox.Checked = true;
			nmInterval.Value = xmlPeltazo.DefaultAnnounceInterval;
			nmUPort.Value = xmlPeltazo.DefaultAnnouncePort;
			txAppPath.Text = null;
			// 2012.09.18 Defect #163 Start
			txLogPath.Text = null;
			// 2012.09.18 Defect #163 End
		}

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			try
			{
				// GetETypistExePath throws when the registry entry is missing or empty; the box is
				// left unchanged in that case.
				txAppPath.Text = GetETypistExePath();
			}
			catch(Exception)
			{
				MessageBox.Show("アプリケーションが見つかりません", "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnRef_Click(object sender, System.EventArgs e)
		{
			string strPath = SystemInfo.GetFilePathBrowserDialog(this.txAppPath.Text);
			// An empty result from the browse dialog keeps the current path.
			if (strPath == string.Empty) return;

			this.txAppPath.Text = strPath;
		}

// 2012.09.09 defect #50 start
		private void cxBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The interval and announce port boxes are editable only while automatic notification
			// is on.
			if (cxBox.Checked)
			{
				nmInterval.Enabled = true;
				nmUPort.Enabled = true;
			}
			else
			{
				nmInterval.Enabled = false;
				nmUPort.Enabled = false;
			}
		}
// 2012.09.09 defect #50 end

		//設定情報
		private void CheckConfDir()
		{
			// The executable path includes the file name, so the first ".." strips it and the
			// second goes up one folder; C:\App\bin\tool.exe\..\..\conf resolves to C:\App\conf.
			if(!System.IO.Directory.Exists(Application.ExecutablePath + "\\..\\..\\conf"))
			{
				System.IO.Directory.CreateDirectory(Application.ExecutablePath + "\\..\\..\\conf");
			}
		}

		private void ReadJAFXML()
		{
			// Set when loading the config or applying its values to the controls fails, so the
			// current control values are written back as a fresh config.
			bool reset = false;
			try
			{
				xmlPeltazo.Load();
			}
			catch (Exception)
			{
				reset = true;
			}
			
			
			try
			{
				// Assigning a stored value outside a NumericUpDown's range throws, which also
				// triggers the rewrite.
				SetPELTAZOValue();
			}
			catch (Exception)
			{
				reset = true;
			}

// 2012.09.09 defect #50 start
			if(nmInterval.Text == "0")
			{
				// A stored interval of 0 means notification is off. The box is unchecked and the
				// interval is replaced with the default, so re-enabling shows a usable value.
				// WriteJAFXML saves 0 again while the box stays unchecked.
				cxBox.Checked = false;
				nmInterval.Enabled = false;
				nmUPort.Enabled = false;
				nmInterval.Value = xmlPeltazo.DefaultAnnounceInterval;
			}
// 2012.09.09 defect #50 end

			if (reset)
			{
				WriteJAFXML();
			}
		}
		 
		private void SetPELTAZOValue()
		{
			nmPort.Value = xmlPeltazo.DataPort;
			nmInterval.Value = xmlPeltazo.AnnounceInterval;
			nmUPort.Value = xmlPeltazo.AnnouncePort;
			txLogPath.Text = xmlPeltazo.LogSavePath;
		}

		private void ReadLinkAppXML()
		{
			bool reset = false;
			try
			{
				// With no resolver, external resources referenced by the file are not fetched
				// while it is parsed.
				docLinkApp.XmlResolver = null;
				docLinkApp.Load(Application.ExecutablePath + "\\..\\..\\conf\\LinkApp.xml");
			}
			catch (Exception)
			{
				docLinkApp.LoadXml(DefaultDocLinkApp);
				reset = true;
			}
			
			try
			{
				// SelectSingleNode returns null for a missing node, so a file without mdcri/name
				// or mdcri/path throws here and the fallback table is used instead.
				SetLinkAppValue();
			}
			catch (Exception)
			{
				docLinkApp.LoadXml(DefaultDocLinkApp);
				SetLinkAppValue();
				reset = true;
			}
			
			if (reset)
			{
				WriteLinkAppXML();
			}
		}
		 
		/// <summary>
		/// Expects docLinkApp to hold mdcri/name and mdcri/path nodes; the name is only displayed
		/// because its box is read-only.
		/// </summary>
		private void SetLinkAppValue()
		{
			txAppName.Text = docLinkApp.DocumentElement.SelectSingleNode("/peltazo/link/mdcri/name").InnerText;
			txAppPath.Text = docLinkApp.DocumentElement.SelectSingleNode("/peltazo/link/mdcri/path").InnerText;
		}

		private void WriteJAFXML()
		{
			xmlPeltazo.DataPort = (int)nmPort.Value;
			xmlPeltazo.AnnounceInterval = (int)nmInterval.Value;
			xmlPeltazo.AnnouncePort = (int)nmUPort.Value;
			xmlPeltazo.LogSavePath = txLogPath.Text;
			
// 2012.09.09 defect #50 start
			if (cxBox.Checked == false) 
			{
				// Unchecked notification is stored as interval 0, overriding the value still shown
				// in the control.
				xmlPeltazo.AnnounceInterval = 0;
			}
// 2012.09.09 defect #50 end

			xmlPeltazo.Save();
		}

		private void WriteLinkAppXML()
		{
			// Only the path node is replaced; other entries from the loaded or fallback document
			// are saved as they are.
			CheckConfDir();
			
			docLinkApp.DocumentElement.SelectSingleNode("/peltazo/link/mdcri/path").InnerText = txAppPath.Text;
			docLinkApp.Save(Application.ExecutablePath + "\\..\\..\\conf\\LinkApp.xml");
		}

		/// <summary>
		/// Reads the default (unnamed) value of the application's App Paths key under
		/// HKEY_LOCAL_MACHINE. It throws if the key is absent or the value is null or empty, and
		/// btnSearch_Click turns that into a message.
		/// </summary>
		private string GetETypistExePath()
		{
			//連携アプリケーションのパス：e_TypistIMAGIO.exeのパスをレジストリから読み込む
			//HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\e_TypistIMAGIO.exe
			//の既定値
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\e_TypistIMAGIO.exe");
			if (regKey == null)
				throw new Exception("アプリケーションが見つかりません");

			string path = (string)regKey.GetValue("");
			regKey.Close();
			if (path == null || path == "")
				throw new Exception("アプリケーションが見つかりません");

			return path;
		}

		private void btnLogRef_Click(object sender, System.EventArgs e)
		{
			string strPath = SystemInfo.GetPathBrowserDialog(this.txLogPath.Text);
			if (strPath == string.Empty) return;

			this.txLogPath.Text = strPath;
		}

		private void btnLogSave_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				//日時情報取得
				DateTime dtTime = DateTime.Now;
				// The 14-digit year-to-second stamp names the folder created under the log path,
				// so runs in different seconds get separate folders.
				String strId = dtTime.ToString("yyyyMMddHHmmss");
				
				//保存先情報取得
				String strLogPath = this.txLogPath.Text;

				//保存先フォルダ作成
				if (false == SystemInfo.CreateSaveFolders(strLogPath, strId))
				{
					// A false result from CreateSaveFolders stops the copy; the wait cursor is
					// still reset in finally.
					return;
				}

				LogSaver Saver = new LogSaver();
				Saver.Save(strLogPath, strId);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				MessageBox.Show("予期しないエラーが発生しました: " + Environment.NewLine + ex.Message, "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		// 保存先チェック
		private void txLogPath_TextChanged(object sender, System.EventArgs e)
		{
			// The save button is enabled only while SystemInfo.CheckFolder accepts the typed path,
			// so it starts disabled until a path is loaded or entered.
			if (false == SystemInfo.CheckFolder(this.txLogPath.Text))
			{
				btnLogSave.Enabled = false;
			}
			else
			{
				btnLogSave.Enabled = true;
			}
		}
	}
}
