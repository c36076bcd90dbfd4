/*
 * Keeps job objects by job id in one process-wide table. Add throws on an id already present.
 * GetAt returns null for an unknown id and, when remove is true, also drops the entry, so one call
 * can fetch and take a job.
 */
using System.Collections;

namespace peltazo.service.tables
{
	public sealed class JobControlTable
	{
		private static JobControlTable instance = new JobControlTable();
		private Hashtable htable;

		public static JobControlTable INSTANCE {
			get { return instance; }
		}

		private JobControlTable()
		{
			htable = new Hashtable();
		}

		public int COUNT {
			get { return htable.Count; }
		}

		public void Clear()
		{
			htable.Clear();
		}
		
		
		public void Add(string job_id, object job)
		{
			htable.Add(job_id, job);
		}

		public void RemoveAt(string job_id)
		{
			htable.Remove(job_id);
		}

		public object GetAt(string job_id, bool remove)
		{
			object job_object = htable[job_id];
			if( remove ) {
				htable.Remove(job_id) ;
			}

			return job_object;
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return htable.GetEnumerator();
		}
	}
}
