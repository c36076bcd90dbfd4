/*
 * Runs queued jobs on two background threads, one per PushPop queue. Each thread polls its queue,
 * looks the id up in JobControlTable and runs the job. The asynchronous thread publishes the
 * running job through JOB_ID and CURRENT_JOB for cancellation. The synchronous thread raises
 * Completed after every job, which releases the caller blocked in PushPop.Add. Nothing runs until
 * Start creates the threads, and Stop aborts both.
 */
using System;
using System.Threading;

using peltazo.service.net;
using peltazo.service.common;
using peltazo.service.tables;
using peltazo.service.basic;


namespace peltazo.service.link
{
	/// <summary>
	/// Sequencer の概要の説明です。
	/// </summary>
	public sealed class Sequencer
	{
		private static Sequencer instance = new Sequencer();

        private Executor async;
        private Executor sync;
        
        private string job_id = null;
        private Job job = null;
        public static Sequencer INSTANCE{get{return instance;}}
		public string JOB_ID{ get { return job_id;} set{job_id = value;}}
		public Job CURRENT_JOB{ get { return job;} set{job=value;}}

		public event EventHandler Completed;
		private void OnCompleted(EventArgs e) { if (Completed != null)  Completed(this, e); }

		private Sequencer(){}

        public void Start()
		{
			async = new Executor(false); async.Start();
			sync = new Executor(true); sync.Start();
		}
        public void Stop()
        {
            // Before Start, both executors are null and Stop does nothing.
            if (async != null) { async.Stop(); }
			if (sync != null) { sync.Stop(); }
        }

        
        internal sealed class Executor
        {
            
            private bool waitfor = false;
            private Thread thread = null;

			public Executor(bool waitfor){this.waitfor = waitfor;}
			public void Start()
			{
				thread = new Thread(new ThreadStart(Run));
				thread.Name=(waitfor) ? "Synchronized" : "Asynchronized";
				thread.IsBackground = true;
				thread.Start();
				Logger.Log(this.ToString(), "Open sireal job queue .....("+thread.Name+")");
			}
			public void Stop()
            {
                if (thread != null)
				{
					Logger.Log(this.ToString(), "Closing sireal job queue in progress.....("+thread.Name+")");
					// The abort surfaces in Run as a ThreadAbortException, which is logged as a
					// normal close.
					thread.Abort();
                }
            }

            private void Run()
            {
                try
                {
                 
                    string job_id = null;
                    
                    while (true)
                    {
                        // An empty queue makes the thread sleep 500 ms before polling again.
                        if ((job_id = PushPop.INSTANCE.Get(waitfor)) != null)
                        {
                            Run(job_id);
							if(waitfor) 
							{
								// Raised even when the id had no job or the job threw, since
								// Run(job_id) catches everything; without it, the synchronous
								// caller would keep waiting.
								Sequencer.INSTANCE.OnCompleted(EventArgs.Empty);
							}
						}
                        else { Thread.Sleep(500); continue; }
                    }
                        
                }
                catch (Exception e) 
                {
                    if (e.GetType().Equals(typeof(ThreadAbortException))) 
                    {
                        Logger.Log(this.ToString(), " Closed sireal job queue."); 
                    }
                    else 
                    {
                        Logger.Log(this.ToString(), e, true);
                    }
                }
            }
            private void Run(string job_id)
            {
				try
				{
					Job job = (Job) JobControlTable.INSTANCE.GetAt(job_id, true);

					if(!waitfor)
					{
						// Only the asynchronous thread publishes, so Linkage.Cancel can only reach
						// a running asynchronous job; the finally clears both even when the job
						// throws.
						Sequencer.INSTANCE.JOB_ID=job_id;
						Sequencer.INSTANCE.CURRENT_JOB=job;
					}
					if(job!=null)job.Run();
				}
				catch(Exception e)
				{
					// Exceptions are logged here, so one failing job does not end the polling
					// loop.
					Logger.Log(this.ToString(), e, true);
				}
				finally
				{
					if(!waitfor)
					{
						Sequencer.INSTANCE.JOB_ID=null;
						Sequencer.INSTANCE.CURRENT_JOB = null;
					}
				}
            }
        }
	}
}
