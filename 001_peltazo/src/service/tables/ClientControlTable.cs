/*
 * Keeps client objects as one process-wide set, each stored as both key and value. Add throws for
 * a client already present, while RemoveAt on an absent one does nothing.
 */
using System.Collections;

namespace peltazo.service.tables
{
	public sealed class ClientControlTable
	{
		private static ClientControlTable instance = new ClientControlTable();
		private Hashtable htable;

		public static ClientControlTable INSTANCE {
			get { return instance; }
		}


		private ClientControlTable()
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

		public void Add(object client)
		{
			htable.Add(client, client);
		}

		public void RemoveAt(object client)
		{
			htable.Remove(client);
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return htable.GetEnumerator();
		}
	}
}
