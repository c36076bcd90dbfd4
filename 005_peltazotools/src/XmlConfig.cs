/*
 * Base class for XML-backed settings; subclasses supply the default document, the file path and a
 * routine that reads every value. Load parses the file or falls back to the default, then runs
 * that routine. The typed getters create missing nodes, write defaults into invalid ones and set
 * nodeCorrectionFlag. When the flag is set, Load saves the repaired document.
 */
using System;
using System.Xml;
using System.IO;

namespace peltazo.tools
{
	internal abstract class XmlConfig
	{
		private XmlDocument xml;
		/// <summary>
		/// Never reset, so once it is set, every later Load also saves.
		/// </summary>
		private bool nodeCorrectionFlag;

		public XmlConfig()
		{
			this.xml = new XmlDocument();
		}

		protected abstract string DefaultXml();

		protected abstract string XmlFileName();

		protected abstract string XmlDirectoryName();

		protected abstract void TestAllFilesValue();

		public void Load()
		{
			try
			{
				this.xml.Load(XmlFileName());
			}
			catch (Exception)
			{
				// 初回起動時等nodeがない場合は、デフォルトを読みだして自動保存する
				LoadDefault();
				nodeCorrectionFlag = true;
			}
			// 各ファイル処理確認
			TestAllFilesValue();

			// デフォルトを読みだしてた場合は保存する
			if (nodeCorrectionFlag )
			{
				Save();
			}
		}

		private void LoadDefault()
		{
			this.xml.LoadXml(DefaultXml());
		}

		private void dumpXml(XmlDocument node)
		{
			using (StringWriter wr = new StringWriter())
			{
				node.Save(wr);
			}
		}

		/// <summary>
		/// /hoge/fuga/piyoでnode作成
		/// </summary>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		protected XmlNode MakeNode(string nodeName)
		{
			// Recursion ends here; "/peltazo/a" walks up to "/peltazo", then "" and the document itself.
			if (nodeName == string.Empty || nodeName == "/")
			{
				return this.xml;
			}

			// 存在しているならそのまま使う
			XmlNode node = this.xml.SelectSingleNode(nodeName);
			if (node != null)
			{
				return node;
			}

			// 親階層がないならば、親階層で探します
			int delimitorIndex = nodeName.LastIndexOf("/");
			// For /peltazo/a the parent is /peltazo. The recursion creates any missing ancestors
			// before this node.
			string parentNodeName = nodeName.Substring(0, delimitorIndex); ;
			node = MakeNode(parentNodeName);

			// 親階層にお目当てのノードを作る
			int indexStart = nodeName.LastIndexOf("/")+1;
			int length = nodeName.Length - nodeName.LastIndexOf("/")-1;
			// Takes the last segment: for /peltazo/a the last slash is at 8, so start 9 and length
			// 10 - 8 - 1 = 1 give a.
			string targetName = nodeName.Substring(indexStart, length);
			XmlNode newNode = this.xml.CreateNode(XmlNodeType.Element, targetName, null);
			node.AppendChild(newNode);
			return newNode;
		}

		protected int getIntNode(string nodeName, int defValue)
		{
			try
			{
				// Parse throws for a missing node, empty or non-numeric text, or a value outside
				// int, and each of these lands in the catch.
				return Int32.Parse(xml.DocumentElement.SelectSingleNode(nodeName).InnerText);
			}
			catch
			{
				// 数値でないもしくは存在しないnode
				nodeCorrectionFlag = true;
				MakeNode(nodeName).InnerText = defValue.ToString();
				return defValue;
			}
		}

		protected string getStringNode(string nodeName, string defValue)
		{
			try
			{
				// An element with no text is returned as it is. Only a missing node throws and
				// gets repaired.
				return xml.SelectSingleNode(nodeName).InnerText;
			}
			catch
			{
				// 空文字もしくは存在しないnode
				nodeCorrectionFlag = true;
				MakeNode(nodeName).InnerText = defValue;
				return defValue;
			}
		}

		protected void MakeDirectory()
		{
			if (!Directory.Exists(XmlDirectoryName()))
			{
				Directory.CreateDirectory(XmlDirectoryName());
			}
		}

		public void Save()
		{
			MakeDirectory();
			xml.Save(XmlFileName());
		}

		// 個別の項目を設定する場合には、Loadは行わないようにする
		protected void setIntNode(string nodeName, int value)
		{
			XmlNode node = xml.SelectSingleNode(nodeName);
			if (node == null)
			{
				// A missing node replaces the whole in-memory document with the default, dropping
				// any unsaved values set before.
				LoadDefault();
			}
			node = xml.SelectSingleNode(nodeName);
			node.InnerText = value.ToString();
		}

		// 個別の項目を設定する場合には、Loadは行わないようにする
		protected void setStringNode(string nodeName, string value)
		{
			XmlNode node = xml.SelectSingleNode(nodeName);
			if (node == null)
			{
				LoadDefault();
			}
			node = xml.SelectSingleNode(nodeName);
			node.InnerText = value;
		}
	}
}
