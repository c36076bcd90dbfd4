/*
 * Loads the service settings from PELTAZO.xml in the configuration folder into one shared
 * CONFIGURATION_BASE. The nested Parser starts from a default record. If the file exists, it moves
 * one XmlReader through the base, ftp, network, snmp and broadcast sections, and each section
 * overwrites only the settings it names. ServiceManager supplies the folder, so its root must be
 * set before Parse runs, and CONF_BASE and DEBUG_LOG reflect the file only after that.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

using peltazo.service.common;

namespace peltazo.service.tables
{
	public sealed class ConfigurationTable
	{
		private static ConfigurationTable instance = new ConfigurationTable();
		private CONFIGURATION_BASE configuration_base;
		
		public static ConfigurationTable INSTANCE {
			get { return instance; }
		}

		public CONFIGURATION_BASE CONF_BASE {
			get { return configuration_base; }
		}

		public bool DEBUG_LOG {
			get { return configuration_base.debug; }
		}


		private ConfigurationTable()
		{
		}

		/// <summary>
		/// When PELTAZO.xml is missing or unreadable, the defaults below are kept.
		/// </summary>
		public void Parse()
		{
			Parser parser = new Parser();
			configuration_base = parser.Parse(ServiceManager.GetConfigurationDirectory() + @"\" + "PELTAZO.xml");
		}


		
		internal sealed class Parser
		{
			public CONFIGURATION_BASE Parse(string xml_path)
			{				
				// Defaults are built first, so any setting the file leaves out keeps its default
				// value.
				return Parse(xml_path, Parse());
			}
			
			private CONFIGURATION_BASE Parse()
			{
				CONFIGURATION_BASE temp = new CONFIGURATION_BASE();
				temp.debug				= false;
				temp.backlog			= 5;
				temp.port				= 34000;
				temp.session_expire		= 180;
				temp.dtp_backlog		= 0;
				temp.dtp_port			= 0;
				temp.local_host			= false;
				temp.ipv6				= false;
				temp.browsing			= new BROWSING();
				temp.browsing.snmp_port		= 0;
				temp.browsing.snmp_trap		= 0;
				temp.browsing.interval		= 0;
				temp.browsing.broadcast_port= 0;
				temp.browsing.encoding		= "UTF-8";
				return temp;
			}
			
			private CONFIGURATION_BASE Parse(string xml_path, CONFIGURATION_BASE configuration)
			{
				CONFIGURATION_BASE temp = configuration;
				
				if(File.Exists(xml_path))
				{
					XmlReaderSettings xs = new XmlReaderSettings();
					xs.IgnoreWhitespace = true;

					// A parse error stops reading. Sections already read keep their values and the
					// rest keep their defaults.
					XmlReader xtr = null;
					try
					{
						xtr = XmlReader.Create(xml_path, xs);
					
						// ReadToFollowing only moves forward, so the sections must appear in this
						// order. If one is not found, the reader sits at the end, and that section
						// and every later one keep their earlier values.
						xtr.ReadToFollowing("base");
						temp = Parse(ref xtr, "base", temp);
						
						xtr.ReadToFollowing("ftp");
						temp = Parse(ref xtr, "ftp", temp);

						xtr.ReadToFollowing("network");
						temp = Parse(ref xtr, "network", temp);
						
						xtr.ReadToFollowing("snmp");
						temp = Parse(ref xtr, "snmp", temp);						
						
						xtr.ReadToFollowing("broadcast");
						temp = Parse(ref xtr, "broadcast", temp);
					}
					catch(Exception e)
					{
						Logger.Log( this.ToString() , e.Message + "\r\n" + e.StackTrace, true);
					}
					finally
					{
						if(xtr != null) xtr.Close();
					}
				}

				return temp;
			}
			
			
			/// <summary>
			/// Reads from just after the section's start tag to its end tag, assigning each text
			/// node by the latest element name seen: &lt;port&gt;34100&lt;/port&gt; sets port
			/// inside base but dtp_port inside ftp.
			/// </summary>
			private CONFIGURATION_BASE Parse(ref XmlReader xtr, string target_tag, CONFIGURATION_BASE configuration)
			{
				CONFIGURATION_BASE cb		= configuration;
				string sNodeName			= null;
				
				while( xtr.Read() )
				{
					if( xtr.NodeType.Equals( XmlNodeType.Element ) ) {
						sNodeName = xtr.Name.ToLower();
					}
					else if( xtr.NodeType.Equals( XmlNodeType.Text ) )
					{
						if( target_tag.Equals( "base" ) )
						{
							// Only "on", in any letter case, turns debug on; any other text turns
							// it off.
							if( sNodeName.Equals( "debug" ) ) { cb.debug = xtr.Value.ToLower().Equals( "on" ) ? true : false;	}
							// Int32.Parse throws FormatException on text such as "5a", which ends
							// reading in the caller's catch.
							if( sNodeName.Equals( "backlog" ) ) { cb.backlog = Int32.Parse( xtr.Value );						}
							if( sNodeName.Equals( "port" ) ) { cb.port = Int32.Parse( xtr.Value );								}
							if( sNodeName.Equals( "expire" ) ) { cb.session_expire = Int32.Parse( xtr.Value );					}
						}
						else if( target_tag.Equals( "ftp" ) )
						{
							if( sNodeName.Equals( "backlog" ) ) { cb.dtp_backlog = Int32.Parse( xtr.Value ); }
							if( sNodeName.Equals( "port" ) ) { cb.dtp_port = Int32.Parse( xtr.Value ); }
						}
						else if( target_tag.Equals( "network" ) )
						{
							// Both flags are true only for "y" or "Y".
							if( sNodeName.Equals( "localhost" ) ) { cb.local_host	= xtr.Value.ToLower().Equals( "y" ) ? true : false; }
							if( sNodeName.Equals( "ipv6" ) ) { cb.ipv6 = xtr.Value.ToLower().Equals( "y" ) ? true : false; }
						}
						else if( target_tag.Equals( "snmp" ) )
						{
							if( sNodeName.Equals( "port" ) ) { cb.browsing.snmp_port = Int32.Parse( xtr.Value ); }
							if( sNodeName.Equals( "trap" ) ) { cb.browsing.snmp_trap = Int32.Parse( xtr.Value ); }
						}
						else if( target_tag.Equals( "broadcast" ) )
						{
							if( sNodeName.Equals( "interval" ) ) { cb.browsing.interval = Int32.Parse( xtr.Value ); }
							if( sNodeName.Equals( "port" ) ) { cb.browsing.broadcast_port = Int32.Parse( xtr.Value ); }
							// The encoding text is stored as written.
							if( sNodeName.Equals( "encode" ) ) { cb.browsing.encoding = xtr.Value; }
						}
					}
					else if( xtr.NodeType.Equals( XmlNodeType.EndElement ) ) {
						// The end tag is compared lower-cased, so </BASE> also closes the base
						// section.
						if( xtr.Name.ToLower().Equals( target_tag ) ) break;
					}
				}
				return cb;
			}
		}
	}
}
