/*
 * Base for jobs that start an external program described by a LINK table entry. The constructor
 * takes a new job id and looks up the caller's SESSION from the transaction id. Run resolves the
 * program path and substitutes arguments through the subclass hooks. It then either hands the
 * launch to Executor.INSTANCE with the session credentials (interactive links), or starts the
 * process itself while impersonating the session user with the network drives mounted. The result,
 * or an error message, is stored for Result and also sent to the client when one was given.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

using peltazo.api.exceptions;
using peltazo.api.util;
using peltazo.api.switcher;
using peltazo.service.tables;
using peltazo.service.common;
using peltazo.service.net;


namespace peltazo.service.basic.linkage
{
	/// <summary>
	/// LinkageJobBase の概要の説明です。
	/// </summary>
	public abstract class LinkageJobBase : Job
	{
		private MESSAGE msg;
		private Client client = null;
		private bool waitfor = false;
		protected string selectedPath = null;
		private string job_id;

		protected SESSION session = new SESSION();


		public override string JOB_ID{get{return job_id;}}

		protected abstract string getLinkKey();
		protected abstract string getLinkPathWhenNULL();
		protected abstract string convertLinkArgs(string linkArgs);


		protected LinkageJobBase(MESSAGE msg, bool waitfor, Client client)
		{
			this.msg = msg;
			this.waitfor = waitfor;
			this.client = client;
			this.job_id = ServiceManager.CreateJobID();
			session = (SESSION)SessionControlTable.INSTANCE.GetAt(msg.header.tran_id);
		}

		public override void Run()
		{
			MESSAGE result = msg;
			
			try
			{
				LINK link = LinkTable.INSTANCE.GetAt(getLinkKey(),false);
				if(link.path == null || link.path == string.Empty)
				{
					link.path = getLinkPathWhenNULL();
				}
				// A bare file name is taken as relative to the service's bin directory: "tool.exe"
				// becomes the bin directory plus "tool.exe", while a path with a directory part is
				// left unchanged.
				if(link.path != null && link.path != string.Empty && (link.path == System.IO.Path.GetFileName(link.path)))
				{
					link.path = System.IO.Path.Combine(ServiceManager.GetBinDirectory(), link.path);
				}
				// Throws a PeltazoException naming the path if it does not exist, and the catch
				// below turns it into an error reply.
				Assert(link.path);

				link.args = convertLinkArgs(link.args);

				if(link.interaction) 
				{
					result = Execute(link, result);
				}
				else
				{
					result = Execute(result, link);
				}
			}
			catch(PeltazoException e)
			{
				Logger.Log(this.ToString(), e.ErrorCode, e, true);
				result = Error(result.header, e.ErrorCode, e.Message);
			}
			catch(Exception e)
			{
				Logger.Log(this.ToString(), ABORT_CODE, e, true);
				result = Error(result.header, ABORT_CODE, e.Message);
			}
			finally
			{
				this.msg = result;
				// Runs after msg is updated, so the client receives the same message that Result
				// returns.
				this.Dispose(result);
			}
		}
		/// <summary>
		/// The value as it stands between the link's quotes ("%1"): each quote, the backslashes
		/// before it and those at its end are escaped, so that it stays one argument.
		/// </summary>
		protected static string Escape(string value)
		{
			// For example, say "hi" becomes say \"hi\", and a\" becomes a\\\".
			value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			// Trailing backslashes are doubled, so C:\dir\ becomes C:\dir\\ and the closing quote
			// placed after it is not escaped.
			return Regex.Replace(value, @"(\\+)$", "$1$1");
		}
		protected void Assert(string path)
		{
			if(!Dir.INSTANCE.IsExist(path))throw new PeltazoException(Identity.INSTANCE.GetErrorCode(), Identity.INSTANCE.GetErrorMessage()+ "\r\n"+ path);
		}

		public override MESSAGE Cancel(MESSAGE msg)
		{
			return base.Cancel(msg);
		}
        
		public override MESSAGE Result() { return msg; }

		private MESSAGE Execute(LINK link, MESSAGE msg)
		{
			MESSAGE result = msg;

			result.header.type = "A";
			result.header.block_count = 1;
			BODY[] instance = new BODY[result.header.block_count];

			// The mount information for the selected file's location is passed to Executor rather
			// than mounted here.
			string network_drive = NetworkDrive.INSTANCE.getMountInfo(selectedPath, session.networkDrives);
			// The reply's single block holds whatever Executor.Run returns, as text.
			instance[0].data = Executor.INSTANCE.Run(session.user_id, session.password, session.domain, link.path, link.args, network_drive, link.indesktop).ToString();

			instance[0].length = instance[0].data.Length;
			result.body = instance;
			return result;
		}

		private MESSAGE Execute(MESSAGE msg, LINK link)
		{
			MESSAGE result = msg;
			IntPtr switch_user_tok = IntPtr.Zero;
			try
			{
				switch_user_tok = Identity.INSTANCE.ImpersonateOn(session.user_id, session.password, session.domain);
				// Mounting happens after impersonation starts, and the inner finally unmounts
				// before the outer one reverts impersonation, so both are undone in reverse order
				// even when Invoke throws.
				NetworkDrive.INSTANCE.mount(selectedPath, session.networkDrives);
				try
				{
					result=Invoke(link, result.header);
				}finally
				{
					NetworkDrive.INSTANCE.unmount(selectedPath, session.networkDrives);
				}

			}finally{ if(switch_user_tok != IntPtr.Zero) { Identity.INSTANCE.ImpersonateOff(switch_user_tok); } }
			return result;

		}
		private MESSAGE Invoke(LINK link, HEADER header)
		{
			int exitCode = 0;
			HEADER copy_header = header;

			ProcessStartInfo info = new ProcessStartInfo();
			info.WindowStyle = ProcessWindowStyle.Hidden;
			info.CreateNoWindow = true;
			// With invoke set to "shell", the argument string itself is opened through the shell
			// and link.path is not used; otherwise link.path runs with link.args as its command
			// line.
			info.UseShellExecute = (link.invoke.ToLower().Equals("shell")) ? true : false;

			if(info.UseShellExecute)
			{
				info.FileName = link.args;
			} 
			else 
			{
				info.Arguments = link.args;
				info.FileName = link.path; 
			}

			Process process = new Process();
			process.StartInfo = info;
			process.Start();
			// Waiting jobs report the process exit code; non-waiting ones report the process id as
			// soon as the process has started.
			if (waitfor)
			{
				process.WaitForExit();
				exitCode = process.ExitCode;
			} 
			else 
			{
				exitCode = process.Id;			
			}
			// Close frees the Process object; the started program keeps running.
			process.Close();


			copy_header.type = "A";
			copy_header.block_count = 1;
			BODY[] instance = new BODY[copy_header.block_count];
			instance[0].data = exitCode.ToString();
			instance[0].length = instance[0].data.Length;
			return new MESSAGE(){header = copy_header, body = instance};
		}

		private void Dispose(MESSAGE msg)
		{
			try
			{
				// Send failures are ignored, so a lost connection cannot fail a job that has
				// already run.
				if(client!=null) client.Send(Message.Conversion(msg));
			}
			catch{}
		}
	}
}
