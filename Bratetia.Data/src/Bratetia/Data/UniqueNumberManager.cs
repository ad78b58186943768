/*
 * Issues integer ids in ranges reserved per file and maps an id back to the file it was issued
 * for. Each file holds one current KeyRanges, whose first and last mark the ids handed out and
 * whose maxUsable marks the end of its reserve. Every range ever created is kept in a SortedList
 * keyed by its first id, which GetFileIdFromKey searches; since the counter only grows, ranges
 * never overlap.
 */
using System;
using System.Collections;

namespace Bratetia.Data
{
	public partial class GenericDataProvider
	{
		public class UniqueNumberManager
		{
			public class KeyRanges : IComparable
			{
				public int first;
				public int last;
				public int maxUsable;
				public Object fileId;
				
				public KeyRanges()
				{				
				}
					
				public KeyRanges(int first, int last, int maxUsable, object fileId)
				{
					this.first = first;
					this.last = last;
					this.maxUsable = maxUsable;
					this.fileId = fileId;
				}

				public int CompareTo(object obj)
				{
					return this.first.CompareTo((int)obj);
				}
			}


			private string _Name;
			private int _maxnumOid = 1;
			private int _AdditionalPoolSize = 1000;

			private SortedList user = new SortedList();
			private Hashtable fileIDKeyRangewHash= new Hashtable();
			public UniqueNumberManager(string name)
			{
				_Name = name;
			}

			public int AdditionalPoolSize
			{
				get {return _AdditionalPoolSize;}
				set { if (value>0) _AdditionalPoolSize = value; }
			}

			/// <summary>
			/// Trace on a fresh manager: GetNext(A,1) returns 1, reserves 1 to 1001 and moves the
			/// counter to 1002. A second GetNext(A,1) sees the counter just past A's reserve,
			/// extends it and returns 2. After GetNext(B,1) takes 1003 to 2003, GetNext(A,1)
			/// returns 3 from A's reserve.
			/// </summary>
			public long GetNext(Object fileId, int numItems)
			{
				int rsul;
				KeyRanges kr = (KeyRanges)fileIDKeyRangewHash[fileId];
				if ((kr != null) && (_maxnumOid == kr.maxUsable+1))
				{
					rsul = kr.last + 1;
					kr.last += numItems;
					kr.maxUsable += numItems;
					_maxnumOid += numItems;
					return rsul;
				}

				if ((kr != null) && ((kr.last + numItems) < kr.maxUsable))
				{
					rsul=kr.last+1;
					kr.last+=numItems;
					return rsul;
				}
			
				
				rsul= _maxnumOid;
				kr = new KeyRanges(_maxnumOid, _maxnumOid + numItems - 1, _maxnumOid + numItems + _AdditionalPoolSize - 1, fileId);
				
				
				_maxnumOid += numItems + _AdditionalPoolSize;

				// A new range replaces the file's current one below, but the old range stays in
				// this list, so its ids still map to the file.
				user.Add(rsul, kr);
								
				if (fileIDKeyRangewHash[fileId] != null)
					fileIDKeyRangewHash.Remove(fileId);

				fileIDKeyRangewHash.Add(fileId, kr);
				return rsul;

			}

			/// <summary>
			/// Ids reserved but not yet handed out, beyond last, map to null, as do ids below the
			/// first range.
			/// </summary>
			public Object GetFileIdFromKey(long keyLong)
			{
				int tamano = (int)keyLong;

				UniqueNumberManager.KeyRanges kr ;
				if (user.Count == 0)
					return null;
				Object index= busquedaDicotomica(user, tamano);
				if (index == null)
					return null;
				 kr = (KeyRanges)user.GetByIndex((int)index);
				if (kr.first <= tamano && kr.last >= tamano)
				{
					return kr.fileId;
				}

				return null;
			}

			/// <summary>
			/// Scans in key order and returns the index of the last range whose first id is at most
			/// Key, or null if there is none.
			/// </summary>
			private Object busquedaDicotomica(SortedList user, int Key)
			{
				if (user.Count == 0)
					return null;

				int idx = 0;
				for (; idx < user.Count; idx++)
				{
					if ((int)user.GetKey(idx) > Key)
						break;
				}
				idx -= 1;
				if (idx < 0)
					return null;

				return idx;
			}
		}

	}
}
