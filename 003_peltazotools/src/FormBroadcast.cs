/*
 * A manual notification window. On load it reads the saved announce address and uses it to choose
 * broadcast or addressed mode. It then starts a clock in the status strip, checks that the host
 * has a usable IPv4 address and calls ServiceManager.Initialize. Any failure during load shows a
 * message and disposes the form. The send button either calls ServiceManager.Start or resolves the
 * typed address through Notification and sends to it. The end button offers to save a changed
 * address before closing. The radio and text handlers enable sending only in broadcast mode or
 * when the address is 1 to 63 characters long.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using peltazo.tools.service;
using peltazo.tools.service.util;
using peltazo.tools.service.net;
using Peltazo.Logging;

namespace peltazo.tools
{
    public partial class FormBroadcast : Form
    {
        #region private constants
        /// <summary>
        /// Shared by the load, send and save handlers to record exceptions before a message box is
        /// shown.
        /// </summary>
        private static readonly Logger logger = LoggerFactory.getLogger(typeof(FormBroadcast));
        private const string DLG_TITLE = "手動通知";
        private const string DLG_ERR_SEND = "送信エラー";
        #endregion

        #region constructor/destructor
        public FormBroadcast()
        {
            InitializeComponent();
        }
        #endregion

        #region event method
        private void tmTimer_Tick(object sender, EventArgs e)
        {
            stLabel2.Text = DateTime.Now.ToString();
        }

        /*
         * 画面表示を開始します。
         */
        private void FormBroadcast_Load(object sender, EventArgs e)
        {

            // The form and the log box are registered with MessageForm first, before any
            // configuration or service call below.
            MessageForm.Frm = this;
            MessageForm.TxtBox = txLog;
            this.Text = "imagio カンタン文字認識エージェント 手動通知  " + GetVer();

            // The status strip is split into a fixed 100-pixel left label, with the rest going to
            // the clock; a 397-pixel strip leaves 297 pixels.
            stLabel1.Width = 100;
            stLabel1.Text = "";
            stLabel2.Width = stStrip.Width - 100;

            PELTAZOConfig jc;
            try
            {
                jc = new PELTAZOConfig();
                jc.Load();

                txAddress.Text = jc.AnnounceAddress;
                // The designer already checks optBroadcast, so setting it again raises no
                // CheckedChanged event; the address box is therefore disabled explicitly.
                if (txAddress.Text.Length == 0)
                {
                    optBroadcast.Checked = true;
                    txAddress.Enabled = false;
                }
                else
                {
                    // Checking optAddress raises optAddress_CheckedChanged, which enables the box
                    // and applies the length rule to the send button.
                    optAddress.Checked = true;
                }

                // The clock is filled once here so it does not stay blank for the first 1000 ms
                // timer interval.
                tmTimer_Tick(sender, e);
                tmTimer.Enabled = true;

                if (!NetworkAlive())
                {
                    MessageBox.Show("送信エラー（ネットワーク障害）",
             DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Disposing and returning here skips ServiceManager.Initialize and the tooltip
                    // setup.
                    this.Dispose();
                    return;
                }

                ServiceManager.Initialize();
            }
            catch (PortException)
            {
                MessageBox.Show("非通知",
                    DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Dispose();
                return;
            }
            catch (MELNETRAServiceException)
            {
                MessageBox.Show("imagio KM Agent サービスエラー",
                    DLG_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                this.Dispose();
                return;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBox.Show("初期化エラー",
                    DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Dispose();
                return;
            }

            // The tooltip is owned by components, so it is disposed along with the form.
            ToolTip myToolTip = new ToolTip(this.components);
            myToolTip.ShowAlways = true;
            myToolTip.SetToolTip(this.btnEnter, "デジタル複合機へPCの所在情報を通知します。");
        }

        private bool NetworkAlive()
        {
            // Returns true at the first address that is IPv4 and not loopback, so a host with only
            // IPv6 or loopback addresses counts as offline. A DNS exception thrown here is caught
            // by the general catch in the load handler.
            IPHostEntry iphostentry = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ip in iphostentry.AddressList)
            {
                if (!IPAddress.IsLoopback(ip) &&
                    ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return true;
                }
            }
            return false;
        }

        private void FormBroadcast_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Dispose();
        }

        private void btnEnter_Click(object sender, EventArgs e)
        {
            // The finally block restores the cursor on every path, including the early returns.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (optBroadcast.Checked == true)
                {
                    // Only NetworkException is handled in this branch; after it the error is shown
                    // and the form closes.
                    try
                    {
                        //全報でパケットを送信します。
                        ServiceManager.Start();
                    }
                    catch (NetworkException ex)
                    {
                        logger.Error(ex);
                        MessageBox.Show(DLG_ERR_SEND,
                        DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.Close();
                        return;
                    }

                }
                else
                {
                    try
                    {
                        // Parser.Parse supplies the port and encoding that the addressed
                        // notification is built with.
                        BROADCAST bc = Parser.Parse();

                        //通知先を指定して、パケットを送信します。
                        Notification n = new Notification(bc.port, bc.encode);

                        IPAddress[] address;
                        string strErr = n.GetIPAddress(txAddress.Text, out address);

                        // A non-empty string from GetIPAddress means resolution failed; it is
                        // shown as information and the form stays open so the address can be
                        // corrected.
                        if (strErr != string.Empty)
                        {
                            MessageBox.Show(strErr,
                                DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                        n.StartSend(address);

                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        MessageBox.Show(DLG_ERR_SEND,
                        DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.Close();
                        return;
                    }
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnEnd_Click(object sender, EventArgs e)
        {
            //通知先を設定へ保存します。
            if (txAddress.Text.Length != 0)
            {
                // An empty address skips this check, but a non-empty one must be 63 characters or
                // fewer; 64 characters keeps the form open.
                if (!strLengthCheck(txAddress.Text.Length))
                {
                    MessageBox.Show("通知先に不正なアドレスが指定されています",
                    DLG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            try
            {
                PELTAZOConfig jc = new PELTAZOConfig();

                jc.Load();

                // The user is asked only when the text differs from the saved value. Yes saves and
                // falls through to Close, No closes without saving, and Cancel keeps the form
                // open.
                if (txAddress.Text != jc.AnnounceAddress)
                {
                    DialogResult dr = MessageBox.Show(this, "設定を保存しますか？",
                        DLG_TITLE, MessageBoxButtons.YesNoCancel);

                    if (dr == DialogResult.Yes)
                    {
                        jc.AnnounceAddress = txAddress.Text;

                        jc.Save();
                    }
                    else if (dr == DialogResult.No)
                    {
                        this.Close();
                        return;
                    }
                    else if (dr == DialogResult.Cancel)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load or save is reported, and the form still closes below.
                logger.Error(ex);
                MessageBox.Show("設定保存に失敗しました。" + Environment.NewLine + ex.Message,
                                "管理ツール", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Close();
        }

        public string GetVer()
        {
            // Builds "ver_" plus major.minor.build; file version 1.2.3 gives "ver_1.2.3". Any
            // failure yields an empty string, so the title then ends with just the two spaces.
            string result;
            try
            {
                string strFilename = Application.ExecutablePath;
                System.Diagnostics.FileVersionInfo version;
                
                version = System.Diagnostics.FileVersionInfo.GetVersionInfo(strFilename);
                result = "ver_";
                result = result + version.FileMajorPart.ToString() + ".";
                result = result + version.FileMinorPart.ToString() + ".";
                result = result + version.FileBuildPart.ToString();

            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 文字列の長さがスコープ以内かどうかを返却します。
        /// </summary>
        /// <param name="length">
        /// 判定対象とする文字数
        /// </param>
        /// <returns>
        /// スコープ以内ならTrue、以外の場合はFalse
        /// </returns>
        private bool strLengthCheck(int length)
        {
            // Lengths from 1 to 63 inclusive are accepted.
            if (length < 1)
            {
                return false;
            }
            if (length > 63)
            {
                return false;
            }
            return true;
        }

        private void txAddress_TextChanged(object sender, EventArgs e)
        {
            // This runs even while the box is disabled, so it is the single place that ties the
            // send button to the address length.
            if (!strLengthCheck(txAddress.Text.Length))
            {
                btnEnter.Enabled = false;
            }
            else
            {
                btnEnter.Enabled = true;
            }
        }
        private void optBroadcast_CheckedChanged(object sender, EventArgs e)
        {
            // Broadcast mode needs no address, so sending is always allowed here whatever the box
            // contains.
            txAddress.Enabled = false;
            btnEnter.Enabled = true;
        }
        private void optAddress_CheckedChanged(object sender, EventArgs e)
        {
            txAddress.Enabled = true;
            // The length check is re-run so that switching to addressed mode with an empty box
            // disables sending.
            txAddress_TextChanged(sender, e);
        }
    }
}
