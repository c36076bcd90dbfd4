/*
 * Exposes the data port and the announce settings of the service's XML configuration as typed
 * properties over the XmlConfig base. Each getter reads its node through the base helpers. When
 * the node is missing or unreadable, those helpers write the matching default into the in-memory
 * document. TestAllFilesValue reads every property once so that Load can detect and save such
 * repairs. Setters change only the in-memory document, and Save in the base class writes it out.
 */
using System;
using System.Xml;
using System.Windows.Forms;
 
namespace peltazo.tools
{
	/// <summary>
	/// Settings stored in conf\PELTAZO.xml, located relative to the executable path; the default
	/// document below is used whenever the file cannot be loaded.
	/// </summary>
	class PELTAZOConfig : XmlConfig
	{
        //新しいスキーマ ここから
        private const String DefaultDocPELTAZO =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                              // ■XML宣言

            "<!-- PELTAZO System Configuration File -->" + //はじめに
            "<peltazo>" +

            "<service>" +
            "<base>" +
            "<debug>off</debug>" +
            "<backlog>5</backlog>" +
            "<port>52001</port>" +
            "<expire>180</expire>" +
            "</base>" +
            "<ftp>" +
            "<backlog>0</backlog>" +
            "<port>0</port>" +
            "</ftp>" +
            "<network>" +
            "<localhost>N</localhost>" +
            "<ipv6>N</ipv6>" +
            "</network>" +
            "</service>" + 

            "<browsing>" +
            "<snmp>" +
            "<port>161</port>" +
            "<trap>162</trap>" +
            "</snmp>" +
            "<broadcast>" +
            "<interval>600</interval>" +
            "<port>52001</port>" +
            "<encode>UTF-8</encode>" +
            "</broadcast>" +
            "</browsing>" +

            "<admintool>" +
            "<announce>" +
            "<address></address>" +
            "</announce>" +

            "<logstore>" +
            "<path></path>" +
            "</logstore>" +
            "</admintool>" +

            "</peltazo>";
        //end
        private const string NODE_DATA_PORT             = "/peltazo/service/base/port";

        /// <summary>
        /// XPath of each node read by the properties below. Many other nodes of the default
        /// document, such as the SNMP ports, have no property here.
        /// </summary>
        private const string NODE_ANNOUNCE_PORT         = "/peltazo/browsing/broadcast/port";
        private const string NODE_ANNOUNCE_INTERVAL     = "/peltazo/browsing/broadcast/interval";
        private const string NODE_ANNOUNCE_ENCODE       = "/peltazo/browsing/broadcast/encode";

        private const string NODE_LOG_SAVE_PATH         = "/peltazo/admintool/logstore/path";
        private const string NODE_ANNOUNCE_ADDRESS      = "/peltazo/admintool/announce/address";

		/// <summary>
		/// These defaults match the values in the default document, so a repaired node gets the
		/// same value a fresh file would have.
		/// </summary>
		private const int    DEFAULT_DATA_PORT          = 52001;
        private const int    DEFAULT_ANNOUNCE_PORT      = 52001;
        private const int    DEFAULT_ANNOUNCE_INTERVAL  = 600;
        private const string DEFAULT_ANNOUNCE_ENCODE    = "UTF-8";

        private const string DEFAULT_LOG_SAVE_PATH      = "";
        private const string DEFAULT_ANNOUNCE_ADDRESS   = "";

		private XmlDocument xml;

        public PELTAZOConfig()
        {
            xml = new XmlDocument();
        }

        /// <summary>
        /// Parsed by the base class when the configuration file cannot be loaded, and again when a
        /// setter finds its node missing.
        /// </summary>
        protected override String DefaultXml()
        {
            return DefaultDocPELTAZO;
        }

        /// <summary>
        /// ExecutablePath ends with the program's file name, so the first ".." steps from the file
        /// to its folder and the second to that folder's parent. A program at
        /// &lt;dir&gt;\bin\svc.exe therefore uses &lt;dir&gt;\conf\.
        /// </summary>
        protected override String XmlDirectoryName() 
        {
            return Application.ExecutablePath + @"\..\..\conf\";
        }
        
        /// <summary>
        /// Same folder as XmlDirectoryName, which Save creates before writing this file.
        /// </summary>
        protected override String XmlFileName()
        {
            return Application.ExecutablePath + @"\..\..\conf\PELTAZO.xml";
        }
        
        /// <summary>
        /// Reading every property forces each getter's repair path. That path sets the base class's
        /// correction flag, which makes Load save the completed document.
        /// </summary>
        protected override void TestAllFilesValue()
        {
            // The discards keep only the side effects of these reads.
            _ = this.DataPort;
            _ = this.AnnouncePort;
            _ = this.AnnounceInterval;
            _ = this.IsAnnounceEnabled;
            _ = this.AnnounceEncode;
            _ = this.LogSavePath;
            _ = this.AnnounceAddress;
        }

        // ポート
        public int DefaultDataPort   { get { return DEFAULT_DATA_PORT; } }
        
        /// <summary>
        /// Missing or non-numeric text returns 52001 and also writes 52001 into the document.
        /// </summary>
        public int DataPort
        {
            get
            {
                return getIntNode( NODE_DATA_PORT, DEFAULT_DATA_PORT );
            }
            set
            {
                setIntNode( NODE_DATA_PORT, value );
            }
        }

        // 通知ポート
        public int DefaultAnnouncePort  { get { return DEFAULT_ANNOUNCE_PORT; } }

        public int AnnouncePort
        {
            get
            {
                return getIntNode( NODE_ANNOUNCE_PORT, DEFAULT_ANNOUNCE_PORT );
            }
            set
            {
                setIntNode( NODE_ANNOUNCE_PORT, value );
            }
        }
        
        // 通知間隔
        public int DefaultAnnounceInterval { get { return DEFAULT_ANNOUNCE_INTERVAL; } }

        /// <summary>
        /// A value of 0 turns announcing off, as IsAnnounceEnabled reports.
        /// </summary>
        public int AnnounceInterval
        {
            get
            {
                return getIntNode( NODE_ANNOUNCE_INTERVAL, DEFAULT_ANNOUNCE_INTERVAL);
            }
            set
            {
                setIntNode( NODE_ANNOUNCE_INTERVAL, value );
            }
        }
        
        // 自動通知オンオフ
        public bool IsAnnounceEnabled
        {
            // True for any nonzero interval, negative values included; a missing node counts as
            // the default 600 and so as enabled.
            get
            {
                return ( getIntNode( NODE_ANNOUNCE_INTERVAL, DEFAULT_ANNOUNCE_INTERVAL) != 0);
            }
        }

        // 自動通知文字コード
        public String AnnounceEncode
        {
            get
            {
                // The string getters return empty node text as it is; only a missing node falls
                // back to the default.
                return getStringNode( NODE_ANNOUNCE_ENCODE, DEFAULT_ANNOUNCE_ENCODE);
            }
            set
            {
                setStringNode( NODE_ANNOUNCE_ENCODE, value);
            }
        }

        // ログ保存先
        public String LogSavePath
        {
            get
            {
                return getStringNode( NODE_LOG_SAVE_PATH, DEFAULT_LOG_SAVE_PATH);
            }
            set
            {
                setStringNode( NODE_LOG_SAVE_PATH, value);
            }
        }

        // 通知先アドレス（ユニキャスト）
        public String AnnounceAddress
        {
            get
            {	
                return getStringNode( NODE_ANNOUNCE_ADDRESS, DEFAULT_ANNOUNCE_ADDRESS);
            }
            set
            {
                setStringNode( NODE_ANNOUNCE_ADDRESS, value);
            }
        }
	}
}
