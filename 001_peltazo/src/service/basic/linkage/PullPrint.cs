/*
 * A print job on the linkage path: the first body block is the file and the optional second is a
 * comma-separated option string. The printer comes from the option's printer key, or, when that is
 * missing or "default", from the network printer whose IP matches the requesting client's address.
 * When no printer is found, the constructor throws. Run then uses the "print" link entry, falling
 * back to StandardPrint in the bin directory, with %1 to %4 filled from the file, printer, login
 * and option string.
 */
using System;
using System.Collections;

using peltazo.api.exceptions;
using peltazo.api.util;
using static peltazo.api.util.Printer;
using peltazo.api.switcher;
using peltazo.service.tables;
using peltazo.service.common;
using peltazo.service.net;

namespace peltazo.service.basic.linkage
{
	/// <summary>
	/// PullPrint の概要の説明です。
	/// </summary>
	public class PullPrint : LinkageJobBase
	{
		string login_info;
		private string printer_name = "";
		private string print_option = "";

		public PullPrint(MESSAGE msg, Client client, string remote_ip)
			: base(msg, false, client)
		{
			BODY[] body = msg.body;
			selectedPath = body[0].data;
			if(body.Length>1)
			{
				print_option = body[1].data;
			}

			string[] tbl = ParsePrintOption(print_option);

			printer_name = tbl[0];
			if(printer_name.Equals(""))
			{
				printer_name = GetPrinterName(session.user_id, session.password, session.domain, remote_ip);
				if(printer_name==null)
				{
					throw new System.Exception("IPに対応するプリンタドライバが見つかりませんでした from "+remote_ip);
				}
			}
			login_info = "u=" + session.user_id + ",d=" + session.domain;
		}

		protected override string getLinkKey() {return "print";}

		protected override string getLinkPathWhenNULL() {return "StandardPrint";}

		protected override string convertLinkArgs(string linkArgs)
		{
			//DDS拡張
			//	1. %1 selected file
			//	2. %2 printer_name
			//   この場合のプリンタ名は、IP アドレスから解決したプリンタ名
			//	3. %3 login_info
			//	4. %4 print option ドライバー固有
			//   この場合の印刷文字列。
			linkArgs = linkArgs.Replace("%1", Escape(selectedPath));
			linkArgs = linkArgs.Replace("%2", Escape(printer_name));
			// The login info is inserted unescaped, unlike the other three values.
			linkArgs = linkArgs.Replace("%3", login_info);
			linkArgs = linkArgs.Replace("%4", Escape(print_option));
			return linkArgs;
		}


		private static string GetPrinterName(string uid,string pwd,string domain,string remote_ip)
		{
			ArrayList ar = new ArrayList();
			foreach(PRINTER_INFO p in PRINTER.ListNetworkPrinters())
			{
				if(p.ip_addr==remote_ip)
				{
					ar.Add(p.printer_name);
				}
			}
			// Zero matches yield null, which makes the constructor throw.
			if(ar.Count==0)
			{
				return null;
			}
			else if(ar.Count ==1)
			{
				return (string)ar[0];
			}
			else
			{
				//複数ハードウエアでマルチポートを使用している場合
				// Port1 MELNETRA
				// Port2 MELNETRA2
				// として複数存在する場合があるので名前で解決する
				foreach(string name in ar)
				{
					// When several printers share one IP, the first whose name contains the
					// parenthesized marker wins; if none does, null is returned.
					if(name.IndexOf("(MELNETRA)") >= 0)
					{
						return name;
					}
				}
			}
			return null;

		}

		// {printer=(string|default)}{,copy=(numeric)}{,paper=(A5|A4|A3)}
		// {,color=(c|m)}{,face=(s|d)}{,orient=(p|l)}
		private static string[] ParsePrintOption(string print_opt)
		{
			string[] tbl = new string[6];
			tbl[0] = "";		// printer_name
			tbl[1] = "s";		// face	short
			tbl[2] = "c";		// color
			tbl[3] = "A4";		// paper
			tbl[4] = "p";		// orient	portrait
			tbl[5] = "1";		// copy

			if(print_opt!=null)
			{
				// Example: "printer=default,copy=2,paper=a3" leaves tbl[0] empty, sets tbl[5] to
				// "2" and sets tbl[3] to "A3". Unknown keys are ignored, and an empty string
				// yields one empty key, so all defaults stay.
				string[] sp = print_opt.Split(',');
				foreach (string s in sp) 
				{
					// A known key without "=" has no prop[1] and throws an index error.
					string[] prop = s.Split('=');
					switch (prop[0].ToLower())
					{
						case "printer":
							tbl[0] = prop[1].ToLower().Equals("default") ? "" : prop[1];
							break;
						case "copy":
							tbl[5] = prop[1];
							break;
						case "face":
							tbl[1] = prop[1].ToLower();
							break;
						case "color":
							tbl[2] = prop[1].ToLower();
							break;
						case "paper":
							tbl[3] = prop[1].ToUpper();
							break;
						case "orient":
							tbl[4] = prop[1].ToLower();
							break;
					}
				}
			}
			return tbl;
		}

	}
}
