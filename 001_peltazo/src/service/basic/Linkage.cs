/*
 * Handles linkage requests on a connection. Run first checks that the header's transaction id
 * belongs to a valid session, then Execute picks a mode from the two-digit subcommand. The
 * outcome, or an error message built from any exception, is kept for Result. Queued modes register
 * a job in JobControlTable and put its id in PushPop for the Sequencer threads. The asynchronous
 * modes answer at once with the job id, while "20" blocks in PushPop until the synchronous queue
 * has run the job. "10" and "40" run a LinkProvider inline on the calling thread.
 */
using System;

using peltazo.service.net;
using peltazo.service.common;
using peltazo.service.link;
using peltazo.service.tables;
using peltazo.service.basic.linkage;


namespace peltazo.service.basic
{
	/// <summary>
	/// Linkage の概要の説明です。
	/// </summary>
	public sealed class Linkage : Job
	{
		private MESSAGE msg;
		private Client client = null;
		private string remote_ip;
		
		public Linkage(MESSAGE msg, Client client, string remote_ip) 
		{
			this.msg = msg;
			this.client = client;
			this.remote_ip = remote_ip;
		}

		public override void Run()
		{
			MESSAGE result = msg;
			
			try
			{
				if (SessionControlTable.INSTANCE.IsValidate(result.header.tran_id))
				{
					result = Execute(result);
				}
				else
				{
					result = Error(result.header, INVALID_CODE, INVALID_MSG);
				}
			}
			catch(peltazo.api.exceptions.PeltazoException e)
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
				// Stored on success and on failure alike, so after Run, Result returns either the
				// outcome or the error message.
				this.msg = result;
			}
		}

		public override MESSAGE Cancel(MESSAGE msg)
		{
			MESSAGE cancellation = msg;
			// The first body block carries the id of the job to cancel.
			string job_id = cancellation.body[0].data;
			string current_job_id = Sequencer.INSTANCE.JOB_ID;		

			Job current_job = Sequencer.INSTANCE.CURRENT_JOB;

			// Sequencer publishes JOB_ID and CURRENT_JOB only for the job running on the
			// asynchronous queue, so only that job is cancelled in place; any other id is only
			// removed from JobControlTable.
			if(current_job_id != null && current_job != null && current_job_id.Equals(job_id)) 
			{ 
				current_job.Cancel(cancellation);
			}
			else 
			{
				JobControlTable.INSTANCE.RemoveAt(cancellation.body[0].data);
			}

			
			// The request message itself, marked with type "A", is returned as the
			// acknowledgement.
			cancellation.header.type = "A";
			return cancellation;

		}

		public override MESSAGE Result()
		{
			return msg;
		}

		private MESSAGE Execute(MESSAGE msg)
		{
			MESSAGE result = msg;

			if(result.header.subcommand.Equals("00"))
			{/* Synchronized with streaming	*/							
				result = PullPushPrint(result, client);
			}
			else if(result.header.subcommand.Equals("10"))
			{/* Synchronized without exclusive	*/
				result = SynchronizedWithoutExclusive(result);
			}
			else if(result.header.subcommand.Equals("20"))
			{/* Synchronized with exclusive		*/
				result = SynchronizedWithExclusive(result);
			}
			else if(result.header.subcommand.Equals("30"))
			{/* Asynchronized with exclusive		*/
				result = AsynchronizedWithExclusive(result, client);
			}
			else if(result.header.subcommand.Equals("40"))
			{/* Despatch without exclusive		*/
				result = DispatchWithoutExclusive(result);
			}
			else if(result.header.subcommand.Equals("99"))
			{/* Cancel							*/
				result = Cancel(result);
			}
			else
			{
				result = Error(result.header, UNKNOWN_CODE, UNKNOWN_MSG);
			}
			return result;
		}

		/// <summary>
		/// DDS拡張
		/// PullAndSelPrint
		/// 1. 非同期実行（runAsync）
		/// </summary>
		private MESSAGE PullPushPrint(MESSAGE msg, Client client)
		{
			MESSAGE result = msg;
            
			PullPrint provider = new PullPrint(result, client, this.remote_ip);
			// The job is registered before its id is queued, so the Sequencer thread can find it
			// by id; false selects the asynchronous queue, so this returns without waiting.
			JobControlTable.INSTANCE.Add(provider.JOB_ID, provider);
			PushPop.INSTANCE.Add(provider.JOB_ID, false);

			result.header.type = "A";
			// The reply is one block holding the new job id, which a later cancel request
			// (subcommand "99") sends back in its first block.
			result.header.block_count = 1;
			BODY[] instance = new BODY[result.header.block_count];
			instance[0].data = provider.JOB_ID;
			instance[0].length = instance[0].data.Length;
			result.body = instance;

			return result;

		}


		/// <summary>
		/// DDS拡張
		/// 非同期同時実行（ジョブ制御）
		/// </summary>
		private MESSAGE AsynchronizedWithExclusive(MESSAGE msg, Client client)
		{
			MESSAGE result = msg;

			// With a client, the provider also sends its own result over the connection when the
			// queued job finishes, in addition to this immediate job-id reply.
			LinkProvider provider = new LinkProvider(msg, true, this.client);
			JobControlTable.INSTANCE.Add(provider.JOB_ID, provider);
			PushPop.INSTANCE.Add(provider.JOB_ID, false);

			result.header.type = "A";
			result.header.block_count = 1;
			BODY[] instance = new BODY[result.header.block_count];
			instance[0].data = provider.JOB_ID;
			instance[0].length = instance[0].data.Length;
			result.body = instance;

			return result;
		}
		private MESSAGE SynchronizedWithExclusive(MESSAGE msg)
		{
			LinkProvider provider = new LinkProvider(msg, true);
			JobControlTable.INSTANCE.Add(provider.JOB_ID, provider);
			// true selects the synchronous queue, where Add blocks until the Sequencer's
			// synchronous thread reports a finished job, so Result here already holds the job's
			// outcome.
			PushPop.INSTANCE.Add(provider.JOB_ID, true);
			return provider.Result();
		}

		private MESSAGE SynchronizedWithoutExclusive(MESSAGE msg)
		{
			LinkProvider provider = new LinkProvider(msg, true);
			provider.Run();
			return provider.Result();
		}

		private MESSAGE DispatchWithoutExclusive(MESSAGE msg)
		{
			// false makes the provider return the started process's id instead of waiting for its
			// exit code, which "10" gets.
			LinkProvider provider = new LinkProvider(msg, false);
			provider.Run();
			return provider.Result();
		}
	}
}
