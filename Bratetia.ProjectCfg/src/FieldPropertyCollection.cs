/*
 * Typed CollectionBase list of FieldProperty entries that can be reconciled with the ProjectCfg
 * singleton. UpdateAlias refreshes each entry's TableAlias from its TableId and UpdateIds does the
 * reverse; both remove entries the configuration does not resolve. GetByTableAliasAndColumn finds
 * an entry by alias and column, ignoring case.
 */
namespace Bratetia
{
	using System;
	/// <summary>
	/// Summary description for FieldPropertyCollection.
	/// </summary>
	[Serializable]	
	public class FieldPropertyCollection : System.Collections.CollectionBase
	{
		public FieldPropertyCollection()
		{
		}

		public FieldPropertyCollection(FieldPropertyCollection value)
		{
			this.AddRange(value);
		}

		public FieldPropertyCollection(FieldProperty[] value)
		{
			this.AddRange(value);
		}

		public FieldProperty this[int index]
		{
			get { return (FieldProperty)List[index]; }
			set { List[index] = value; }
		}

		public int Add(FieldProperty value)
		{
			return List.Add(value);
		}

		public void AddRange(FieldProperty[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(FieldPropertyCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(FieldProperty value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(FieldProperty[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(FieldProperty value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, FieldProperty value) 
		{
			List.Insert(index, value);
		}

		public void Remove(FieldProperty value) 
		{
			List.Remove(value);
		}

		public void UpdateAlias()
		{
			ProjectCfg pcfg = ProjectCfg.GetInstance();
			// Walks from the last index down so that RemoveAt does not shift entries still to be
			// visited; a forward loop would skip the entry after each removal.
			for (int i = this.Count - 1; i > -1; i--)
			{
				FieldProperty fp = this[i];
				string tableAlias = pcfg.GetLayerAlias(fp.TableId);

				// A null alias from GetLayerAlias removes the entry; any other value, an empty
				// string included, replaces TableAlias.
				if (tableAlias == null)
				{
					this.RemoveAt(i);
				}
				else
				{
					fp.TableAlias = tableAlias;
				}
			}
		}

		public void UpdateIds()
		{
			ProjectCfg pcfg = ProjectCfg.GetInstance();
			// Same backward walk as UpdateAlias, for the same reason.
			for (int i = this.Count - 1; i > -1; i--)
			{
				FieldProperty fp = this[i];
				long tableId = pcfg.GetLayerId(fp.TableAlias);

				// long.MinValue from GetLayerId is the only result that drops the entry; every
				// other id is stored.
				if (tableId == long.MinValue)
				{
					this.RemoveAt(i);
				}
				else
				{
					fp.TableId = tableId;
				}
			}
		}

		public FieldProperty GetByTableAliasAndColumn(string tableAlias, string column)
		{
			foreach (FieldProperty field in this)
			{
				// Both sides are upper-cased, so alias Road with column NAME matches ROAD and
				// name; the first match in list order is returned.
				if ((field.TableAlias.ToUpper() == tableAlias.ToUpper()) && (field.Column.ToUpper() == column.ToUpper()))
				{
					return field;
				}
			}
			return null;
		}
	}
}
