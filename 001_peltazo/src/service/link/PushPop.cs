/*
 * Holds the two job-id queues that the Sequencer threads drain. On the asynchronous queue, Add
 * returns at once. On the synchronous queue, Add blocks the caller until the Sequencer raises
 * Completed after running a job. Get returns null when the chosen queue is empty.
 */
using System;
using System.Collections;


namespace peltazo.service.link
{
	/// <summary>
	/// PushPop の概要の説明です。
	/// </summary>
	public sealed class PushPop
	{
		private static PushPop instance = new PushPop();

		private JobQue async;
		private JobQue sync;
		
		public static PushPop INSTANCE{get{return instance;}}

		private PushPop() 
		{                
			async = new JobQue(false);
			sync = new JobQue(true);
		}

		public void Add(string job_id, bool waitfor)
		{
			if(waitfor)
			{
				sync.Add(job_id);
			}
			else
			{
				async.Add(job_id);
			}

		}
		public string Get(bool waitfor)
		{
			string job_id = null;
            
			if(waitfor)
			{
				job_id = sync.Get();
			}
			else
			{
				job_id = async.Get();
			}

			return job_id;
		}


		internal sealed class JobQue
		{
			private bool waitfor = false;            
			private bool bCompleted = false;
            
			private void JobCompleted(object sender, EventArgs e) { bCompleted = true; }

			private Queue queue = Queue.Synchronized(new Queue());
            
			public JobQue(bool waitfor)
			{
				this.waitfor = waitfor;

				if(waitfor) 
				{ 
					// Only the synchronous queue listens, so its flag is set after each job the
					// Sequencer's synchronous thread finishes.
					Sequencer.INSTANCE.Completed += new EventHandler(JobCompleted); 
				}
			}

			public void Add(string job_id)
			{
				if(waitfor) 
				{
					// One waiting job at a time, so that the completion seen is its own.
					lock(this)
					{
						bCompleted =false;
						queue.Enqueue(job_id);

						while (!bCompleted) 
						{
							// Polls every 100 ms; until Completed is raised, this caller and every
							// later synchronous Add stay blocked.
							System.Threading.Thread.Sleep(100);
						}
					}
				}
				else 
				{
					queue.Enqueue(job_id);
				} 
                
			}
            
			public string Get()
			{
				string job_id = null;

				if(queue.Count > 0)
				{
					job_id=(string) queue.Dequeue();
				}
				return job_id;
			}
		}
	}
}
