/*
 * Base class for XML settings files. Load reads the subclass's file, or its default document on
 * any failure. It then has the subclass read every value so that missing or malformed nodes are
 * filled with defaults, and saves the file if anything was replaced. Subclasses supply the default
 * XML, the file and folder names, and the value check. Typed get and set helpers work on one
 * in-memory document by XPath.
 */
using System;
using System.Xml;
using System.IO;
namespace peltazo.tools
{

    abstract class XmlConfig
    {
        private XmlDocument xml;
        /// <summary>
        /// Set by any repair and never cleared, so once it is true every later Load of the same
        /// object also saves.
        /// </summary>
        private bool nodeCorrectionFlag;	// ノードの異常を検出したときtrue

        public XmlConfig()
        {
            xml = new XmlDocument();
        }

        public void Load()
        {
            try
            {
                xml.Load( XmlFileName());
            }
            catch(Exception)
            {
                // Any load error, including a missing file or malformed XML, switches to the
                // defaults and marks the document for saving.
                LoadDefault();
                nodeCorrectionFlag = true;	// 訂正中
            }

            TestAllFilesValue();	// ノード検査（不足分は訂正中）

            if( nodeCorrectionFlag )// 訂正中
            {
                Save();		// 保存（訂正済み）
            }
        }

        private void LoadDefault()
        {
            xml.LoadXml( DefaultXml());
        }

        private void dumpXml( XmlDocument node)
        {
            using( StringWriter w = new StringWriter() ) {
    			node.Save(w);		
            }
        }

        protected abstract string DefaultXml();
        protected abstract string XmlFileName();
        protected abstract string XmlDirectoryName();
        protected abstract void TestAllFilesValue();

        // 指定のノードが無い場合は作成する。
        protected XmlNode MakeNode(String nodeName)
        {
            // The root path ends the recursion below: creating "/peltazo" asks for the parent "",
            // which returns the document itself.
            if( nodeName == String.Empty || nodeName == "/" )
            {	// ドキュメント自身
                return xml;
            }

            XmlNode node = xml.SelectSingleNode(nodeName);

            if( node != null)
            {	// ノード存在した場合
                return node;
            }

            // ノードが存在しなかったときは作成する

            // 親ノード作成
				
            // 目的ノードの親名称取得
            int slashposition = nodeName.LastIndexOf("/");

            // For "/peltazo/service/base/port" the parent is "/peltazo/service/base"; missing
            // parents are created first, from the top down.
            String parentNodeName = nodeName.Substring( 0, slashposition );
		
            // 親ノード作成
            XmlNode parentNode = MakeNode( parentNodeName );

            // ノード作成
            int length		  = nodeName.LastIndexOf("/") + 1;
            // Length of the text after the last slash. For "/a/b" the slash is at 2, so the start
            // is 3, the length is 4-2-1=1 and the child is "b".
            int parentLength  = nodeName.Length - nodeName.LastIndexOf("/") - 1;
            String childNodeName = nodeName.Substring(length,parentLength);

            node = xml.CreateNode( XmlNodeType.Element, childNodeName, null);//name,namespace

            parentNode.AppendChild( node );

            return node;
        }

        protected int getIntNode( String nodeName, int defValue)
        {
            try
            {
                // The path is evaluated relative to the root element; an absolute path such as
                // "/peltazo/..." still resolves from the document root.
                return int.Parse( xml.DocumentElement.SelectSingleNode( nodeName).InnerText);
            }
            catch
            {
                // Reached on a missing node, non-numeric text or an int overflow. The node is
                // created if needed and reset to the default.
                nodeCorrectionFlag = true;
                XmlNode node =  MakeNode(nodeName);
                node.InnerText = defValue.ToString();
                return defValue;
            }
        }

        protected String getStringNode( String nodeName, String defValue)
        {
            try
            {
                return xml.SelectSingleNode( nodeName).InnerText;
            }
            catch
            {
                nodeCorrectionFlag = true;
                XmlNode node = MakeNode(nodeName);
                node.InnerText = defValue;
                return defValue;
            }
        }

        protected void MakeDirectory()
        {
            if(! Directory.Exists( XmlDirectoryName()))
            {
                Directory.CreateDirectory( XmlDirectoryName() );
            }
        }

        /// <summary>
        /// Writes the in-memory document as it stands, creating the folder first if needed.
        /// </summary>
        public void Save()
        {
            MakeDirectory();
            xml.Save( XmlFileName());
        }

        protected void setIntNode( String nodeName, int value)
        {
            XmlNode node = xml.SelectSingleNode( nodeName);
            if( node == null)
            {
                // A missing node makes the whole document revert to the default XML before the
                // write, so earlier in-memory values are replaced.
                LoadDefault();
            }
            node = xml.SelectSingleNode( nodeName);
            node.InnerText = value.ToString();
        }

        protected void setStringNode( String nodeName, String value)
        {
            XmlNode node = xml.SelectSingleNode( nodeName);
            if( node == null)
            {
                LoadDefault();
            }
            node = xml.SelectSingleNode( nodeName);
            node.InnerText = value;
        }

    }

}
