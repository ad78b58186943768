/*
 * Builds the topology definitions of a data model and answers which layers belong together. The
 * constructor reads them from a TOPOLOGIES code table when one exists, otherwise it asks the data
 * dispatcher for layers related by geometry and makes one area topology per group. Each definition
 * keeps its layer ids in order, and RelatedLayers, GetParentLyrId and GetChildLyrId read that
 * order: a layer's parent is the id listed before it, its child the id after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bratetia.Geometry;
using Bratetia.Data;

namespace Bratetia.DataModel
{
    internal class TopologySet
    {
        private static bool? rc = null;

        public TopologyDefCollection Topologies
        {
            get { return topologies; }
            set { topologies = value; }
        }

        private TopologyDefCollection topologies = new TopologyDefCollection();

        internal TopologySet(DinaNetDataModel dataModel)
        {
            // With a null model or catalog nothing is loaded and Topologies stays an empty
            // collection.
            if (dataModel != null && dataModel.Catalog != null)
            {
                long tableId = DinaNetDataPump.TableIdFromName(dataModel, "TOPOLOGIES");
                if (tableId > 0)
                {
                    TOPOLOGIES table = new TOPOLOGIES(dataModel.dataPump.GetCodeTable(tableId));
                    for (int i = 0; i < table.Count; i++)
                    {
                        TOPOLOGIES_Item row = table[i];

                        TopologyDef item = new TopologyDef();
                        item.Name = row.NAME;
                        item.ClusterTolerance = row.CLUSTER_TOLERANCE;
                        // LAYERS is a semicolon-separated list of table names; a name that
                        // resolves to no table id above zero is skipped, so three names with one
                        // unknown give two ids, order kept.
                        string[] layers = row.LAYERS.Split(';');
                        item.LyrIds = new LongCollection();
                        foreach (string layer in layers)
                        {
                            long layerId = DinaNetDataPump.TableIdFromName(dataModel, layer);
                            if (layerId > 0)
                            {
                                item.LyrIds.Add(layerId);
                            }
                        }

                        // This branch leaves Type unset, unlike the fallback below, which sets
                        // GType.Area.
                        item.FixedLyrIds = GetFixedLayers();

                        topologies.Add(item);
                    }
                }
                else
                {
                    using (PoolDataDisp dataDisp = new PoolDataDisp())
                    {
                        DataDispatcher dataDispatcher = dataDisp.DataDispatcher;
                        SortedList paths = dataDispatcher.GetRelatedLayersByGeometry();
                        if (paths != null)
                        {
                            foreach (string name in paths.Keys)
                            {
                                TopologyDef item = new TopologyDef();
                                item.Name = name;
                                item.ClusterTolerance = 0.50;
                                item.Type = GType.Area;
                                item.FixedLyrIds = GetFixedLayers();

                                // Each value must be an ArrayList of boxed long ids, since the
                                // loop below unboxes to long and any other element type throws
                                // InvalidCastException.
                                ArrayList lyrIds = (ArrayList)paths[name];
                                item.LyrIds = new LongCollection();
                                foreach (long lyrId in lyrIds)
                                {
                                    item.LyrIds.Add(lyrId);
                                }

                                topologies.Add(item);
                            }
                        }
                    }

                }
            }
        }

        #region RC

        /// <summary>
        /// Computed on first read only; later reads return the cached static value until
        /// CalculateRC is called again.
        /// </summary>
        public static bool RC
        {
            get
            {
                if (!rc.HasValue)
                {
                    CalculateRC();
                }
                return rc.Value;
            }
        }
        public static void CalculateRC()
        {
            using (PoolDataDisp dataDisp = new PoolDataDisp())
            {
                // comprobar parámetro RENOVACIONES_CATASTRALES
                DataDispatcher dataDispatcher = dataDisp.DataDispatcher;
                System.Data.DataRow[] parameters = dataDispatcher.GetParameters("RENOVACIONES_CATASTRALES");
                // True when at least one parameter row comes back, whatever its content; a null or
                // empty result gives false.
                rc = (parameters != null && parameters.Length > 0);
            }
        }
        #endregion

        #region obsoleta
        private static void SetSIGPACFixedLayers()
        {
            // With RC on, the name gets the _NEW suffix, so either the plain or the _NEW parcel
            // table is fixed, never both.
            string parcelaN = "T$PARCELA" + (RC ? "_NEW" : string.Empty);
            string[] fixedLayerNames = new string[] {
                                                    parcelaN
                                                };
            List<long> lyrIds;
            foreach (string lyrName in fixedLayerNames)
            {
                lyrIds = GetAllLayerIds(lyrName);
                DinaNetDataModel.GetInstance().SetFixedLayers(lyrIds);
            }
        }
        /// <summary>
        /// Compares names case-insensitively with invariant culture and collects every match, so
        /// several tables with the same name give several ids and no match gives an empty list.
        /// </summary>
        private static List<long> GetAllLayerIds(string layerName)
        {
            List<long> ids = new List<long>();
            foreach (TableDef tableDef in DinaNetDataModel.GetInstance().Catalog.TableDefs)
            {
                if (tableDef.TableName.Equals(layerName, StringComparison.InvariantCultureIgnoreCase))
                {
                    ids.Add(tableDef.TableId);
                }
            }
            return ids;
        }
        #endregion
        /// <summary>
        /// Returns a new empty collection on each call, so no two topologies share one FixedLyrIds
        /// instance.
        /// </summary>
        private static LongCollection GetFixedLayers()
        {
            return new LongCollection();
        }
        
        

        #region RelatedLayers
        /// <summary>
        /// Returns a copy of the ids of the last topology containing the layer, or a one-item list
        /// with the layer itself when none does, so the result is never empty.
        /// </summary>
        public LongCollection RelatedLayers(long inLyrId)
        {
            LongCollection list = new LongCollection();
            //puede haber más de una topología por capa.
            TopologyDef topologyItem = GetTopology(inLyrId);
            if (topologyItem != null)
            {
                foreach (long lyrId in topologyItem.LyrIds)
                {
                    list.Add(lyrId);
                }
            }
            else
            {
                list.Add(inLyrId);
            }
            return list;
        }
        #endregion

        #region GetTopology
        /// <summary>
        /// devuelve la última topología que contiene una capa
        /// </summary>
        /// <param name="inLyrId"></param>
        /// <returns></returns>
        public TopologyDef GetTopology(long inLyrId)
        {
            // The loop has no break, so when a layer sits in several topologies the one added last
            // wins.
            TopologyDef topology = null;
            foreach (TopologyDef top in this.topologies)
            {
                int pos = top.LyrIds.IndexOf(inLyrId);
                if (pos >= 0)
                {
                    topology = top;
                }
            }
            return topology;
        }
        #endregion

        #region ParentLyrId
        /// <summary>
        /// Example: with ids [10, 20, 30], 20 gives 10 and 10 gives 0, as position 0 has no
        /// predecessor; a layer in no topology also gives 0. A duplicated id resolves to its first
        /// position.
        /// </summary>
        public long GetParentLyrId(long lyrId)
        {
            LongCollection lyrIds = RelatedLayers(lyrId);
            int pos = lyrIds.IndexOf(lyrId);
            if (pos > 0)
            {
                return lyrIds[pos - 1];
            }
            return 0;
        }
        public long GetChildLyrId(long lyrId)
        {
            LongCollection lyrIds = RelatedLayers(lyrId);
            int pos = lyrIds.IndexOf(lyrId);
            // With ids [10, 20, 30], 20 gives 30 and 30 gives 0; a layer in no topology is alone
            // in its list, so position 0 equals Count - 1 and the result is 0.
            if (pos < (lyrIds.Count - 1))
            {
                return lyrIds[pos + 1];
            }
            return 0;
        }
        #endregion
    }
}
