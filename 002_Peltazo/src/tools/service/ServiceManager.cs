/*
 * Static coordinator for the notification service. Initialize loads settings through Parser.Parse
 * into the shared bc and logs them along with the MELNETRA service state. Start or StartAuto then
 * starts the shared broadcast and a UDP request listener, both on bc's port and encoding. Stop
 * shuts both down. Initialize must run before either start method, since they read bc, and Stop
 * relies on requestCheck having been set by an earlier start.
 */
using System;
using peltazo.tools.service.net;
using peltazo.tools.service.util;
using Peltazo.Logging;
using System.ServiceProcess;

namespace peltazo.tools.service
{
    /// <summary>
    /// サービスマネージャクラス
    /// </summary>
    public sealed class ServiceManager
    {
        //ロガーのインスタンス取得
        private static readonly Logger logger = LoggerFactory.getLogger(typeof(ServiceManager));

        //自動通知クライアントリスナー
        private static UpdateRequestListener requestCheck;
        /// <summary>
        /// Public so that UpdateRequestListener.HostNameNotification can lock on it; every reply it
        /// sends is made under this lock.
        /// </summary>
        public static object thisLock = new object();
        /// <summary>
        /// One instance, created at type load, that Start, StartAuto and Stop all reuse.
        /// </summary>
        private static Broadcast broadcast = new Broadcast();
        //通知情報：初期化処理にて読み込み
        private static BROADCAST bc = new BROADCAST();

        /// <summary>
        /// サービスマネージャ初期化処理
        /// </summary>
        public static void Initialize()
        {
            string data = "自動通知サービス起動処理開始";
            string msg = "通知中です";

            //自動通知情報取得
            bc = Parser.Parse();
            data = data + Environment.NewLine + "通知先ポート番号：" + bc.port;
            data = data + Environment.NewLine + "通知インターバル（秒）：" + bc.interval;

            // These checks only change the logged text and add a warning; Initialize carries on
            // either way. The listener itself declines to start when the port is zero or below, so
            // port 0 with interval 60 leaves it unstarted.
            if (bc.port <= 0)
            {
                msg = "自動通知機能は無効です";
                logger.Warn("非通知（ポート）");
            }
            if (bc.interval <= 0)
            {
                msg = "自動通知機能は無効です";
                logger.Warn("非通知（インターバル）");
            }

            data = data + Environment.NewLine + msg;
            // The MELNETRA state is only logged; a stopped or missing service does not stop
            // initialization.
            ServiceControllerStatus sr = checkMELNETRAService();
            if (sr != ServiceControllerStatus.Running)
            {
                logger.Warn("imagio KM Agent サービスエラー");
            }
            // The array fills the placeholders in order: the accumulated text, a newline, then the
            // service status.
            logger.Info("{}{}MELNETRA サービス状態：{}", new object[] { data, System.Environment.NewLine, sr });
        }

        /// <summary>
        /// 処理開始
        /// </summary>
        public static void Start()
        {
            // The broadcast starts first in the same try block, so if it throws, the listener is
            // never created and the exception is only logged.
            try
            {
                // ブロードキャスト通信開始
                broadcast.Start(ServiceManager.bc.port, ServiceManager.bc.encode);

                // 自動通知情報クライアント受信スレッド開始
                requestCheck = new UpdateRequestListener(ServiceManager.bc.port, ServiceManager.bc.encode);
                requestCheck.StartThread();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 自動通知処理開始
        /// </summary>
        public static void StartAuto()
        {
            // Differs from Start only by passing bc.interval to broadcast.Start.
            try
            {
                // ブロードキャスト通信開始
                broadcast.Start(ServiceManager.bc.port, bc.encode, bc.interval);

                // 自動通知情報クライアント受信スレッド開始
                requestCheck = new UpdateRequestListener(ServiceManager.bc.port, ServiceManager.bc.encode);
                requestCheck.StartThread();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 処理停止
        /// </summary>
        public static void Stop()
        {
            // The broadcast is stopped first. If no start method ran, requestCheck is null, so the
            // StopThread call throws and that exception is caught and logged.
            try
            {
                broadcast.Stop();
                requestCheck.StopThread();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

         /// <summary>
        /// JASサービス起動確認メソッド
        /// </summary>
        private static ServiceControllerStatus checkMELNETRAService()
        {
            // The controller is created outside the try, so only reading Status falls back to
            // Stopped.
            ServiceController sc = new ServiceController("MELNETRA");
            try
            {
                return sc.Status;
            }
            catch (Exception)
            {
                // A missing service, or a status that can't be read, counts as not running.
                return ServiceControllerStatus.Stopped;
            }
            finally
            {
                // Close errors are swallowed, so the finally block cannot replace the returned
                // status with an exception.
                try { sc.Close(); } catch (Exception) { }
            }
        }
    }
}
