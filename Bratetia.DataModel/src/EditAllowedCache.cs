/*
 * Caches an editable flag per geometry in nested Hashtables keyed by layer id, then by PK.
 * Contains creates the cache lazily and subscribes to ProjectChanged, which discards every entry;
 * Set and Editable assume Contains has already run.
 */
using System;
using System.Collections;

using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	static class EditAllowedCache
    {
		static Hashtable layers;

		#region ProjectCfg cache

		static void Init()
		{
			ProjectCfg.ProjectChanged+=new EventHandler(ProjectCfg_ProjectChanged);
			layers = new Hashtable();
		}

		static public void Clear()
		{
            if(layers!=null)
			    layers.Clear();
		}

		static void ProjectCfg_ProjectChanged(object sender, EventArgs e)
		{
			layers = new Hashtable();
		}

		#endregion

		public static bool Contains(IGeometry ig)
		{
			if (layers == null) Init();
			Hashtable tl = (Hashtable)layers[ig.LyrId];
			if (tl == null || tl[ig.PK]==null) return false;
			return true;
		}

		public static bool Editable(IGeometry ig)
		{
			Hashtable tl = (Hashtable)layers[ig.LyrId];
			// Casting throws if no flag was Set for this layer and PK.
			return (bool)tl[ig.PK];
		}

		public static void Set(IGeometry ig, bool editable)
		{
			if (layers[ig.LyrId] == null)
				layers[ig.LyrId] = new Hashtable();

			Hashtable tl = (Hashtable)layers[ig.LyrId];
			tl[ig.PK] = editable;
		}
	}
}
