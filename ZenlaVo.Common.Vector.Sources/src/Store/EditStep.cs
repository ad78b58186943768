/*
 * Holds the geometry items touched in one edit step, keyed by entity ID. The dictionary is created
 * on the first Add and dropped by Clear, and Search, Count and Items treat a missing dictionary as
 * empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.Sources.Store
{
	internal class EditStep
	{
		public int EditStepID { get; set; }
		private Dictionary<long, GeometryStoreItem> items;

		public EditStep(int editStepID)
		{
			this.EditStepID = editStepID;
		}

		public void Add(GeometryStoreItem geoItem)
		{
			if (items == null)
				items = new Dictionary<long, GeometryStoreItem>();
			// Dictionary.Add throws ArgumentException when the step already holds an item with the
			// same entity ID, so each entity can appear only once per step.
			items.Add(geoItem.Entity.ID, geoItem);
		}

		public void Clear()
		{
			if (items != null)
			{
				items.Clear();
				items = null;
			}
		}

		public GeometryStoreItem Search(long ID)
		{
			if (items == null)
				return null;
			GeometryStoreItem item;
			if (items.TryGetValue(ID, out item))
				return item;
			return null;
		}

		public int Count
		{
			get
			{
				if (items != null)
					return items.Count;
				return 0;
			}
		}

		public ICollection<GeometryStoreItem> Items
		{
			get
			{
				if (items == null)
					return new GeometryStoreItem[0];
				return items.Values;
			}
		}

		public override string ToString()
		{
			return " EditStepID=" + EditStepID + " Count=" + Count;
		}
	}
}
