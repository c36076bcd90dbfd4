/*
 * Holds launch settings as LINK records keyed by name, loaded from LinkApp.xml in the
 * configuration folder. Parse hands the file to the nested Parser, which skips everything before
 * the first "link" element and then reads entries up to the end of the file. Parse adds each entry
 * to the process-wide table.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace peltazo.service.tables
{
	public sealed class LinkTable
	{		
	
		private static LinkTable instance = new LinkTable();
		private Hashtable htable;

		public static LinkTable INSTANCE {
			get { return instance; }
		}

		private LinkTable() 
		{
			htable = new Hashtable();
		}

		public int COUNT {
			get { return htable.Count; }
		}

		public void Clear()
		{
			htable.Clear();
		}

		public void Add(string link_key, object link)
		{
			htable.Add(link_key, link);
		}

		public void RemoveAt(string link_key)
		{
			htable.Remove(link_key);
		}

		public LINK GetAt(string link_key, bool remove)
		{
			LINK link = (LINK)htable[link_key];
			if( remove ) {
				htable.Remove(link_key) ;
			}

			return link;
		}
		
		public IDictionaryEnumerator GetEnumerator()
		{
			return htable.GetEnumerator();
		}
		
		public void Parse()
		{
			Parser parser = new Parser();
			// A missing file yields an empty list, which leaves the table as it was.
			ArrayList al = parser.Parse(ServiceManager.GetConfigurationDirectory() + @"\" + "LinkApp.xml");

			System.Collections.IEnumerator enumer = al.GetEnumerator();
			while( enumer.MoveNext() )
			{
				LINK_TABLE lt = (LINK_TABLE)enumer.Current;
				// Hashtable.Add throws on a key already present, so a name repeated in the file,
				// or a second Parse without Clear, stops here.
				htable.Add( lt.key, lt.link);
			}
		}



		internal sealed class Parser
		{
			public ArrayList Parse(string xml_path)
			{
				ArrayList entries = new ArrayList();
				
				if(File.Exists(xml_path))
				{
					XmlTextReader xtr = null;
					try
					{
						// Once the first "link" element has been seen, the entry parser reads its
						// entries one after another, each from where the last one ended.
						bool in_process_file = false;
						xtr = new XmlTextReader( xml_path );
						// With no resolver, external resources named in the file, such as a DTD,
						// are not fetched.
						xtr.XmlResolver = null;
						while( xtr.Read() )
						{
							if( xtr.NodeType.Equals( XmlNodeType.Element ) && xtr.Name.ToLower().Equals( "link" ) )
								in_process_file = true;
		
							if( in_process_file )
							{
								LINK_TABLE lt;
								// The inner parser returns a null key only when the reader reaches
								// the end without starting another entry. So this loop takes every
								// remaining entry, and the outer Read then ends.
								while( (lt = Parse(ref xtr)).key != null ) {
									entries.Add( lt );
								}
							}
						}
					}
					catch(Exception e)
					{
						common.Logger.Log( this.ToString() , e.Message + "\r\n" + e.StackTrace, true );
					}
					finally
					{
						if( xtr != null ) xtr.Close();
					}
				}

				return entries;
			}
			
			private LINK_TABLE Parse(ref XmlTextReader xtr)
			{
				string root_name = null;
				string node_name = null;
				LINK_TABLE lit = new LINK_TABLE();
				LINK link = new LINK();
				
				while( xtr.Read() )
				{
					if( xtr.NodeType.Equals( XmlNodeType.Element ) )
					{
						node_name = xtr.Name.ToLower() ;
						// Any element other than these nine field names opens an entry, and its
						// lower-cased name becomes the key: <Viewer> is stored as "viewer".
						if( !node_name.Equals( "args" ) && !node_name.Equals( "invoker" ) && !node_name.Equals( "interaction" ) &&
							!node_name.Equals( "monitor" ) && !node_name.Equals( "name" ) && !node_name.Equals( "path" ) &&
							!node_name.Equals( "terminate" ) && !node_name.Equals( "type" ) && !node_name.Equals("indesktop") )
						{
							root_name = node_name; lit.key = node_name;
						}
					}
					else if( xtr.NodeType.Equals( XmlNodeType.Text ) )
					{
						if( node_name.Equals( "args" ) ) { link.args	= xtr.Value; }
						// interaction and indesktop are true only for "y", monitor only for "on"
						// and terminate only for "auto", in any letter case; any other text gives
						// false.
						if( node_name.Equals( "interaction" ) ) { link.interaction = xtr.Value.ToLower().Equals( "y" ) ? true : false; }
						if( node_name.Equals( "invoker" ) ) { link.invoke = xtr.Value; }
						if( node_name.Equals( "indesktop" ) ) { link.indesktop = xtr.Value.ToLower().Equals( "y" ) ? true : false; }
						if( node_name.Equals( "monitor" ) ) { link.monitor = xtr.Value.ToLower().Equals( "on" ) ? true : false; }
						if( node_name.Equals( "name" ) ) { link.name = xtr.Value; }
						if( node_name.Equals( "path" ) ) { link.path = xtr.Value; }
						if( node_name.Equals( "terminate" ) ) { link.terminate = xtr.Value.ToLower().Equals( "auto" ) ? true : false; }
						if( node_name.Equals( "type" ) ) { link.type = xtr.Value; }
					}
					else if( xtr.NodeType.Equals( XmlNodeType.EndElement ) )
					{
						node_name = xtr.Name.ToLower() ;
						// The entry closes at the end tag of the element that opened it, and only
						// then is the filled LINK attached.
						if( root_name == node_name ) { lit.link = link; break; }
					}
				}
				return lit;
			}
		}
	}

}
