/*
 * Directory carries out folder requests. Run checks that the session for the message's tran_id is
 * valid, then Execute dispatches on header.subcommand. Subcommand "50" resolves a special folder
 * without impersonation. The other subcommands first impersonate the session's user, then list,
 * delete, create, move or copy; each file operation sits between mounting and unmounting drives
 * from the session's networkDrives table. Every failure becomes an Error reply, which Run stores
 * in msg, so Result returns the reply only after Run has been called.
 */
using System;
using System.Collections;

namespace peltazo.service.basic
{
	/// <summary>
	/// フォルダー処理ジョブクラス
	/// </summary>
	public sealed class Directory : Job
	{
		/// <summary>
		/// Holds the incoming request until Run overwrites it with the reply that Result hands
		/// back.
		/// </summary>
		private peltazo.service.net.MESSAGE msg;

		public Directory(peltazo.service.net.MESSAGE msg)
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
			catch(peltazo.api.exceptions.PeltazoException je)
			{
				// A PeltazoException keeps its own error code in both the log entry and the reply,
				// instead of the generic ABORT_CODE used below.
				peltazo.service.common.Logger.Log(this.ToString(), je.ErrorCode, je, true);
				resMsg = this.Error(resMsg.header, je.ErrorCode, je.Message);	
			}
			catch(Exception e)
			{
				peltazo.service.common.Logger.Log(this.ToString(), ABORT_CODE, e, true);
				resMsg = this.Error(resMsg.header, ABORT_CODE, e.Message);	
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
			// The session lookup and cast run before Execute's try block, so a failure here
			// reaches Run's handlers and is logged. Failures inside the try block become error
			// replies without logging.
			peltazo.service.tables.SESSION s
				= (peltazo.service.tables.SESSION)peltazo.service.tables.SessionControlTable.INSTANCE.GetAt(resMsg.header.tran_id);
			// Stays IntPtr.Zero unless ImpersonateOn succeeds, so finally only calls
			// ImpersonateOff for a real token; for subcommand "50" it is never set.
			IntPtr newToken = IntPtr.Zero;
			try
			{
				// Subcommand "50" is tested before impersonation, so resolving a special folder
				// needs no session credentials.
				if (resMsg.header.subcommand.Equals("50"))
				{
					// フォルダ解決
					resMsg = SpecialFolder(resMsg);
				}
				else if ((newToken = peltazo.api.util.Identity.INSTANCE.ImpersonateOn(s.user_id, s.password, s.domain)) != IntPtr.Zero)
				{
					// Reached only with a non-zero token. A zero token skips this block and
					// replies with Identity's own error code and message.
					if (resMsg.header.subcommand.Equals("00"))
					{
						// 一覧
						resMsg = List(resMsg, s.networkDrives);
					}
					else if (resMsg.header.subcommand.Equals("10"))
					{
						// 削除
						resMsg = Delete(resMsg, s.networkDrives);
					}
					else if (resMsg.header.subcommand.Equals("20"))
					{
						// 作成
						resMsg = Create(resMsg, s.networkDrives);
					}
					else if (resMsg.header.subcommand.Equals("30"))
					{
						// 移動
						resMsg = Move(resMsg, s.networkDrives);
					}
					else if (resMsg.header.subcommand.Equals("40"))
					{
						// コピー
						resMsg = Copy(resMsg, s.networkDrives);
					}
					else
					{
						// アンマッチ
						resMsg = this.Error(resMsg.header, this.UNKNOWN_CODE, this.UNKNOWN_MSG);
					}
				}
				else
				{
					// エラー処理
					resMsg = this.Error(resMsg.header, peltazo.api.util.Identity.INSTANCE.GetErrorCode(), peltazo.api.util.Identity.INSTANCE.GetErrorMessage());
				}
			}
			catch (peltazo.api.exceptions.PeltazoException je)
			{
				resMsg = this.Error(resMsg.header, je.ErrorCode, je.Message);	
			}
			catch (Exception e)
			{
				resMsg = this.Error(resMsg.header, ABORT_CODE, e.Message);	
			}
			finally
			{
				// ImpersonateOff
				if (newToken != IntPtr.Zero)
				{
					// Runs whether the operation succeeded or threw, so impersonation is always
					// ended before the reply leaves Execute.
					peltazo.api.util.Identity.INSTANCE.ImpersonateOff(newToken);
				}
			}
			return resMsg;
		}

		/// <summary>
		/// The request's body[0] names the folder. The reply reuses the request message with a
		/// single block holding Dir.Convert of the listing.
		/// </summary>
		private peltazo.service.net.MESSAGE List(peltazo.service.net.MESSAGE msg, Hashtable networkDrives)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			// The array's elements start as default values, and their data and length fields are
			// filled in place below.
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			string foldername = msg.body[0].data;
			peltazo.api.util.NetworkDrive.INSTANCE.mount(foldername, networkDrives);
			try
			{
				newBody[0].data   = peltazo.api.util.Dir.INSTANCE.Convert(peltazo.api.util.Dir.INSTANCE.List(foldername));
				newBody[0].length = newBody[0].data.Length;
			}
			finally
			{
				// In finally, so the drive mounted for this folder is released even when listing
				// throws.
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(foldername, networkDrives);
			}
			resMsg.body = newBody;
			return resMsg;
		}

		/// <summary>
		/// On success the reply has block_count 0 and an empty body, so only the header reports the
		/// outcome.
		/// </summary>
		private peltazo.service.net.MESSAGE Delete(peltazo.service.net.MESSAGE msg, Hashtable networkDrives)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 0;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			string foldername = msg.body[0].data;
			peltazo.api.util.NetworkDrive.INSTANCE.mount(foldername, networkDrives);
			try
			{
				peltazo.api.util.Dir.INSTANCE.Delete(foldername);
			}
			finally
			{
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(foldername, networkDrives);
			}
			
			resMsg.body = newBody;
			
			return resMsg;
		}
		/// <summary>
		/// Same mount, act, unmount pattern as Delete, with Dir.Create on body[0]'s folder and an
		/// empty reply body.
		/// </summary>
		private peltazo.service.net.MESSAGE Create(peltazo.service.net.MESSAGE msg, Hashtable networkDrives)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 0;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			string foldername = msg.body[0].data;
			peltazo.api.util.NetworkDrive.INSTANCE.mount(foldername, networkDrives);
			try
			{
				peltazo.api.util.Dir.INSTANCE.Create(foldername);
			}
			finally
			{
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(foldername, networkDrives);
			}
			
			resMsg.body = newBody;
			
			return resMsg;
		}
		/// <summary>
		/// body[0] is the source and body[1] the destination. The destination is mounted inside
		/// try, so the source is still unmounted if that mount throws; finally unmounts both either
		/// way.
		/// </summary>
		private peltazo.service.net.MESSAGE Move(peltazo.service.net.MESSAGE msg, Hashtable networkDrives)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 0;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			string from_dir = msg.body[0].data;
			string to_dir = msg.body[1].data;
			
			peltazo.api.util.NetworkDrive.INSTANCE.mount(from_dir, networkDrives);
			try
			{
				peltazo.api.util.NetworkDrive.INSTANCE.mount(to_dir, networkDrives);
				peltazo.api.util.Dir.INSTANCE.Move(from_dir, to_dir);
			}
			finally
			{
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(from_dir, networkDrives);
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(to_dir, networkDrives);
			}
			
			resMsg.body = newBody;
			
			return resMsg;
		}
		/// <summary>
		/// Mirrors Move: both paths are mounted around Dir.Copy, both are unmounted in finally, and
		/// the reply body is empty.
		/// </summary>
		private peltazo.service.net.MESSAGE Copy(peltazo.service.net.MESSAGE msg, Hashtable networkDrives)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 0;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			string from_dir = msg.body[0].data;
			string to_dir = msg.body[1].data;
			
			peltazo.api.util.NetworkDrive.INSTANCE.mount(from_dir, networkDrives);
			try
			{
				peltazo.api.util.NetworkDrive.INSTANCE.mount(to_dir, networkDrives);
				peltazo.api.util.Dir.INSTANCE.Copy(from_dir, to_dir);
			}
			finally
			{
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(from_dir, networkDrives);
				peltazo.api.util.NetworkDrive.INSTANCE.unmount(to_dir, networkDrives);
			}
			
			resMsg.body = newBody;
			
			return resMsg;
		}
		/// <summary>
		/// Passes the requested folder name and the message's tran_id to GetSpecialFolder. No
		/// network drive is mounted, and the one-block reply holds the resolved text.
		/// </summary>
		private peltazo.service.net.MESSAGE SpecialFolder(peltazo.service.net.MESSAGE msg)
		{
			peltazo.service.net.MESSAGE resMsg = msg;
			resMsg.header.type = "A";	
			resMsg.header.block_count = 1;
			peltazo.service.net.BODY[] newBody = new peltazo.service.net.BODY[resMsg.header.block_count];
			
			newBody[0].data   = peltazo.api.util.Dir.INSTANCE.GetSpecialFolder(msg.body[0].data, resMsg.header.tran_id);
			newBody[0].length = newBody[0].data.Length;
			
			resMsg.body = newBody;
			
			return resMsg;
		}
	}
}
