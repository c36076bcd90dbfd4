/*
 * Defines the PELTAZO settings on top of XmlConfig: the default document, the file and folder
 * location, and typed properties mapped to fixed XPath nodes. Getters go through getIntNode and
 * getStringNode, which write the matching default into a missing or unusable node. Setters change
 * only the in-memory document until Save is called. TestAllFilesValue reads every property so that
 * Load repairs all nodes in one pass.
 */
using System.Xml;
using System.IO;


namespace peltazo.tools
{
	/// <summary>
	/// Config stored in conf\PELTAZO.xml, two levels above the executable path, with defaults used on
	/// first start.
	/// </summary>
	internal class PELTAZOConfig : XmlConfig
	{
		// 初回起動時の設定値
		private const string DefaultDocPELTAZO =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<!-- PELTAZO System Configuration File -->" + 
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

		/// <summary>
		/// Every path must exist in DefaultDocPELTAZO, or setters throw after reloading the default and
		/// still finding no node.
		/// </summary>
		private const string NODE_DATA_PORT = "/peltazo/service/base/port";
		private const string NODE_ANNOUNCE_PORT = "/peltazo/browsing/broadcast/port";
		private const string NODE_ANNOUNCE_INTERVAL = "/peltazo/browsing/broadcast/interval";
		private const string NODE_ANNOUNCE_ENCODE = "/peltazo/browsing/broadcast/encode";
		private const string NODE_LOG_SAVE_PATH = "/peltazo/admintool/logstore/path";
		private const string NODE_ANNOUNCE_ADDRESS = "/peltazo/admintool/announce/address";
		/// <summary>
		/// These must match the values in DefaultDocPELTAZO, or a repaired node would disagree with a
		/// fresh default file.
		/// </summary>
		private const int DEFAULT_DATA_PORT = 52001;
		private const int DEFAULT_ANNOUNCE_PORT = 52001;
		private const int DEFAULT_ANNOUNCE_INTERVAL = 600;
		private const string DEFAULT_ANNOUNCE_ENCODE = "UTF-8";
		private const string DEFAULT_LOG_SAVE_PATH = "";
		private const string DEFAULT_ANNOUNCE_ADDRESS = "";

		private XmlDocument xml;

		public PELTAZOConfig()
		{
			this.xml = new XmlDocument();
		}	

		/// <summary>
		/// Parsed by XmlConfig when the file cannot be loaded and when a setter finds its node
		/// missing.
		/// </summary>
		protected override string DefaultXml()
		{
			return DefaultDocPELTAZO;
		}
		protected override string XmlDirectoryName()
		{
			// ExecutablePath includes the file name, so the first .. drops it and the second drops
			// the program's folder: C:\App\bin\tool.exe\..\..\conf\ names C:\App\conf\.
			return System.Windows.Forms.Application.ExecutablePath +  @"\..\..\conf\";
		}

		protected override string XmlFileName()
		{
			return System.Windows.Forms.Application.ExecutablePath +  @"\..\..\conf\PELTAZO.xml";
		}

		/// <summary>
		/// Each read fixes its node if needed and marks the document for saving. The values
		/// themselves are discarded.
		/// </summary>
		protected override void TestAllFilesValue()
		{
			_ = DataPort;
			_ = AnnouncePort;
			_ = AnnounceInterval;
			_ = IsAnnounceEnabled;
			_ = AnnounceEncode;
			_ = LogSavePath;
			_ = AnnounceAddress;
		}

		#region Accessor

		/// <summary>
		/// The Default properties return the constants without touching the document.
		/// </summary>
		public int DefaultDataPort
		{
			get { return DEFAULT_DATA_PORT; }
		}

		public int DataPort
		{
			// A missing or non-numeric port, such as the text abc, is replaced by 52001 in the
			// document, and 52001 is returned.
			get { return getIntNode(NODE_DATA_PORT, DEFAULT_DATA_PORT); }
			set { setIntNode(NODE_DATA_PORT, value); }
		}

		public int DefaultAnnouncePort
		{
			get { return DEFAULT_ANNOUNCE_PORT; }
		}

		public int AnnouncePort
		{
			get { return getIntNode(NODE_ANNOUNCE_PORT, DEFAULT_ANNOUNCE_PORT); }
			set { setIntNode(NODE_ANNOUNCE_PORT, value); }
		}

		public int DefaultAnnounceInterval
		{
			get { return DEFAULT_ANNOUNCE_INTERVAL; }
		}

		public int AnnounceInterval
		{
			get { return getIntNode(NODE_ANNOUNCE_INTERVAL, DEFAULT_ANNOUNCE_INTERVAL); }
			set { setIntNode(NODE_ANNOUNCE_INTERVAL, value); }
		}

		/// <summary>
		/// An interval of 0 turns announcing off. Reading this repairs the interval node just as
		/// AnnouncePort's getter repairs its own node.
		/// </summary>
		public bool IsAnnounceEnabled
		{
			get { return getIntNode(NODE_ANNOUNCE_INTERVAL, DEFAULT_ANNOUNCE_INTERVAL) != 0; }
		}

		public string AnnounceEncode
		{
			get { return getStringNode(NODE_ANNOUNCE_ENCODE, DEFAULT_ANNOUNCE_ENCODE); }
			set { setStringNode(NODE_ANNOUNCE_ENCODE, value); }
		}

		public string LogSavePath
		{
			// Only a missing node is repaired here; an existing element with no text is returned
			// unchanged.
			get { return getStringNode(NODE_LOG_SAVE_PATH, DEFAULT_LOG_SAVE_PATH); }
			set { setStringNode(NODE_LOG_SAVE_PATH, value); }
		}

		public string AnnounceAddress
		{
			get { return getStringNode(NODE_ANNOUNCE_ADDRESS, DEFAULT_ANNOUNCE_ADDRESS); }
			set { setStringNode(NODE_ANNOUNCE_ADDRESS, value); }
		}
		#endregion Accessor
	}
}
