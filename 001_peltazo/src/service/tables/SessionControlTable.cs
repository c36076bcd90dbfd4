/*
 * Tracks sessions by transaction id in two process-wide tables kept in step. htable maps each id
 * to its job object, and dtable maps it to the time it was added or last read. IsValidate and
 * COUNT look only at htable.
 */
using System;
using System.Collections;

namespace peltazo.service.tables
{
	public sealed class SessionControlTable
	{
		private static SessionControlTable instance = new SessionControlTable();
		private Hashtable htable;
		private Hashtable dtable;
		
		public static SessionControlTable INSTANCE {
			get { return instance; }
		}

		private SessionControlTable()
		{
			htable = new Hashtable();
			dtable = new Hashtable();
		}


		public int COUNT {
			get { return htable.Count; }
		}

		public void Clear()
		{
			htable.Clear();
			dtable.Clear();
		}

		public bool IsValidate(string transaction_id)
		{
			return htable.ContainsKey(transaction_id);
		}

		public void Add(string transaction_id, object job)
		{
			// A duplicate id throws here, before dtable is touched, so the two tables stay
			// matched.
			htable.Add(transaction_id, job);
			dtable.Add(transaction_id, DateTime.Now);
		}

		public void RemoveAt(string transaction_id)
		{
			htable.Remove(transaction_id);
			dtable.Remove(transaction_id);
		}

		public object GetAt(string transaction_id)
		{
			// Reading a session refreshes its time; an unknown id gets no time entry in dtable.
			if (htable.ContainsKey(transaction_id)) dtable[transaction_id] = DateTime.Now;
			return htable[transaction_id];
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return htable.GetEnumerator();
		}
	}
}
