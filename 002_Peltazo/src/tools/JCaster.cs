using System;
using System.ComponentModel;
using System.ServiceProcess;
using peltazo.tools.service;

namespace peltazo.tools
{
    /// <summary>
    /// サービスとして起動するクラス
    /// </summary>
    public class JCaster : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        private static readonly Peltazo.Logging.Logger logger
         = Peltazo.Logging.LoggerFactory.getLogger(typeof(JCaster));

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JCaster()
        {
            InitializeComponent();
        }

        /// <summary>
        /// サービスが開始したときのメソッド
        /// </summary>
        /// <param name="args">override元の引数</param>
        protected override void OnStart(string[] args)
        {
            bool isInst = false;
            if (args.Length > 0 && args[0] == "inst")
            {
                isInst = true;
            }

            try
            {
                //ネットワークの確認
                bool b = NetworkAlive();

                // A missing address only logs a warning; initialization and auto start still go
                // ahead.
                if (!b)
                {
                    logger.Warn("送信エラー（ネットワーク障害）");
                }
                //サービス初期化
                ServiceManager.Initialize();
            }
            catch (Exception e) {
                logger.Error(e);
                // Rethrown so that a failed lookup or initialization fails the service's start.
                throw;
            }
            ServiceManager.StartAuto();
        }

        private bool NetworkAlive()
        {
            // A failed lookup throws here and is caught in OnStart, which then fails the start.
            System.Net.IPHostEntry ip = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress add in ip.AddressList)
            {
                // Only IPv4 counts, so a host with only IPv6 addresses is reported as having no
                // network.
                if (!System.Net.IPAddress.IsLoopback(add)
                                    && add.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// サービスを停止したときのメソッド
        /// </summary>
        protected override void OnStop()
        {
            //サービスを停止させる
            ServiceManager.Stop();
        }

        /// <summary>
        /// 使用中のリソースを解放する。
        /// </summary>
        /// <param name="disposing">マネージリソースを解放する場合はtrue</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// サービスの名前
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "JCasterAuto";
        }
    }
}
