/*
 * A linkage job whose request names a link key in its first body block and a selected file in its
 * second. Both blocks must be present, or the constructor throws an index error, which Linkage.Run
 * reports as an abort.
 */
using System;
using System.IO;

using peltazo.api.exceptions;
using peltazo.api.util;
using peltazo.api.switcher;
using peltazo.service.tables;
using peltazo.service.common;
using peltazo.service.net;


namespace peltazo.service.basic.linkage
{
	/// <summary>
	/// LinkProvider の概要の説明です。
	/// </summary>
	public sealed class LinkProvider : LinkageJobBase
	{
		string linkKey;
		public LinkProvider(MESSAGE msg, bool waitfor) : this(msg, waitfor, null)
		{
		}
		public LinkProvider(MESSAGE msg, bool waitfor, Client client) : base(msg, waitfor, client)
		{
			linkKey = msg.body[0].data;
			selectedPath = msg.body[1].data;
		}
		protected override string getLinkKey(){return linkKey;}
		protected override string getLinkPathWhenNULL()
		{
			// Used when the link has no path: the program registered for the selected file's
			// extension, for example ".pdf" for "a.pdf".
			return Executor.INSTANCE.GetExecutablePath(Path.GetExtension(selectedPath));
		}
		protected override string convertLinkArgs(string linkArgs)
		{
			// DDS拡張
			//	%1 selected file
			return linkArgs.Replace("%1", Escape(selectedPath));
		}
	}
}
