/*
 * Environment answers requests for environment information. Run checks the session for tran_id,
 * then Execute dispatches on subcommand to list registered applications, describe one application,
 * list network printers or list processes. Each handler reuses the request message, sets type "A"
 * and returns one body block of text. In that text records are separated by tabs and fields by
 * commas. Any exception is logged and becomes an ABORT_CODE error reply stored for Result.
 */
using System;
using System.Collections;

namespace peltazo.service.basic
{
	/// <summary>
	/// 環境設定・情報処理ジョブクラス
	/// </summary>
	public sealed class Environment : Job
	{
		/// <summary>
		/// Holds the request until Run replaces it with the reply.
		/// </summary>
		private peltazo.service.net.MESSAGE msg;

		public Environment(peltazo.service.net.MESSAGE msg)
		{
			this.msg = msg;
		}

		public override void Run()
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			try
			{
				//試行テーブルのバリデートチェック
				if (peltazo.service.tables.SessionControlTable.INSTANCE.IsValidate(resMsg.header.tran_id))
				{
					resMsg = Execute(resMsg);
				}
				else
				{
					//バリデートエラー
					resMsg = this.Error(resMsg.header, this.INVALID_CODE, this.INVALID_MSG);
				}
			}
			catch(Exception e)
			{
				// A single catch covers everything here, so even a PeltazoException is reported
				// with ABORT_CODE rather than its own code.
				peltazo.service.common.Logger.Log(this.ToString(), e, true);
				resMsg = this.Error(resMsg.header, this.ABORT_CODE, e.Message);	
			}
			
			this.msg = resMsg;
		}
		
		public override peltazo.service.net.MESSAGE Result()
		{
			return msg;
		}

		/// <summary>
		/// 各処理の実行
		/// </summary>
		private peltazo.service.net.MESSAGE Execute(peltazo.service.net.MESSAGE msg)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			// Codes "00", "01", "10" and "20" select a handler. Any other code produces the
			// UNKNOWN_CODE error reply.
			if (resMsg.header.subcommand.Equals("00"))
			{
				// アプリケーションリスト
				resMsg = ApplicationList(resMsg);
			}
			else if (resMsg.header.subcommand.Equals("01"))
			{
				//アプリケーション取得
				resMsg = ApplicationDetail(resMsg);
			}
			else if (resMsg.header.subcommand.Equals("10"))
			{
				// プリンターリスト
				resMsg = PrinterList(resMsg);
			}
			else if (resMsg.header.subcommand.Equals("20"))
			{
				// プロセスリスト
				resMsg = ProcessList(resMsg);
			}
			else
			{
				// アンマッチ
				resMsg = this.Error(resMsg.header, this.UNKNOWN_CODE, this.UNKNOWN_MSG);
			}
			return resMsg;
		}

		/// <summary>
		/// アプリケーションリストの取得
		/// </summary>
		private peltazo.service.net.MESSAGE ApplicationList(peltazo.service.net.MESSAGE msg)
		{
			// Walks every LinkTable entry and emits key,name per record. For example, entries a→A
			// and b→B give "a,A\tb,B", in the enumerator's order.
			peltazo.service.net.MESSAGE resMsg = msg;
			string importList = null;
			IDictionaryEnumerator e = peltazo.service.tables.LinkTable.INSTANCE.GetEnumerator();
			while(e.MoveNext())
			{
				string name =(string)e.Key;
				peltazo.service.tables.LINK s = (peltazo.service.tables.LINK)e.Value;
				// A null list marks the first record, so no leading tab is written.
				if (importList == null)
				{
					importList = name + "," + s.name;	
				}
				else 
				{
					importList = importList + "\t" + name + "," + s.name;
				}
			}
			// An empty table leaves importList null, which becomes "" in the reply.
			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			//対象リストの格納
			newBody[0].data   = (importList == null) ? "" : importList;
			newBody[0].length = newBody[0].data.Length;
			
			resMsg.body = newBody;
			
			return resMsg;
		}
		
		/// <summary>
		/// アプリケーション情報の取得
		/// </summary>
		private peltazo.service.net.MESSAGE ApplicationDetail(peltazo.service.net.MESSAGE msg)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			peltazo.service.net.BODY[] body = resMsg.body;
			// body[0].data is the key looked up in LinkTable. The false argument is passed through
			// unchanged.
			peltazo.service.tables.LINK link = peltazo.service.tables.LinkTable.INSTANCE.GetAt(body[0].data, false);
			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			// The request body is replaced by a fresh one-block array once the key has been read.
			body = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			// bodyの解釈
			body[0].data = 
				link.args + "," + 
				link.invoke + "," + 
				link.monitor.ToString() + "," + link.name + "," + 
				link.path  + "," + 
				link.terminate.ToString() + "," + 
				link.type;
			// The reply lists args, invoke, monitor, name, path, terminate and type, in that
			// order, joined by commas.
			body[0].length = body[0].data.Length;
			resMsg.body = body;
			
			return resMsg;
		}

		/// <summary>
		/// プリンターリストの取得
		/// </summary>
		private peltazo.service.net.MESSAGE PrinterList(peltazo.service.net.MESSAGE msg)
		{
			peltazo.service.net.MESSAGE resMsg = msg;

			// Uses the empty string as the first-record marker, so an empty printer list yields
			// "". Each record is ip_addr,printer_name.
			string plist = "";
			foreach(peltazo.api.util.PRINTER_INFO info in peltazo.api.util.Printer.PRINTER.ListNetworkPrinters())
			{
				if (plist == "")
				{
					plist = info.ip_addr + "," + info.printer_name;
				}
				else
				{
					plist += "\t" + info.ip_addr + "," + info.printer_name;
				}
			}

			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			//対象リストの格納
			newBody[0].data   = plist;
			newBody[0].length = newBody[0].data.Length;
			
			resMsg.body = newBody;
			
			return resMsg;
		}

		/// <summary>
		/// プロセスリストの取得
		/// </summary>
		private peltazo.service.net.MESSAGE ProcessList(peltazo.service.net.MESSAGE msg)
		{
			peltazo.service.net.MESSAGE resMsg = msg;

			// Each record has five comma-separated fields: process_name, process_id, session_id,
			// user and domain. A null plist marks the first record.
			string plist = null;
			foreach(peltazo.api.tools.PROCESS_INFORMATION info in peltazo.api.tools.Process32Snapshot.INSTANCE.List())
			{
				string tmp = info.process_name + "," + info.process_id + "," + info.session_id + "," + info.user + "," + info.domain;
				if (plist == null)
				{
					plist = tmp;
				}
				else
				{
					plist = plist + "\t" + tmp;
				}
			}

			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			//対象リストの格納
			newBody[0].data   = plist;
			newBody[0].length = newBody[0].data.Length;
			
			resMsg.body = newBody;
			
			return resMsg;
		}

	}
}
