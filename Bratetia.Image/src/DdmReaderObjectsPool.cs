/*
 * Caches loaded DDM readers keyed by their normalised path, so that each file is read only once,
 * and caps how many readers stay cached. GetOrLoad looks up the key under the pool lock and, on a
 * miss, reads a new reader and stores it. resizePool evicts entries whenever the cap is lowered or
 * a new entry needs room.
 */
using System;
using System.Collections;
using Bratetia.DinaMap;

namespace Bratetia.Image
{
    public static class DdmReaderObjectsPool
    {
        /// <summary>
        /// SortedList keeps its keys in sorted order, so index 0 holds the alphabetically first
        /// path, not the oldest one.
        /// </summary>
        private static readonly SortedList pool = new SortedList();

        #region #1 Propiedades
        #region Parámetros
        private static int maxDdm = int.MaxValue;
        public static int MaxDdm
        {
            get { return DdmReaderObjectsPool.maxDdm; }
            set
            {
                DdmReaderObjectsPool.maxDdm = value;
                resizePool(DdmReaderObjectsPool.maxDdm);
            }
        }
        #endregion

        #region De estado
        public static int Count
        {
            get { return DdmReaderObjectsPool.pool.Count; }
        }
        #endregion

        #endregion

        #region Métodos Públicos
        public static void ResetDdm()
        {
            lock (DdmReaderObjectsPool.pool)
            {
                DdmReaderObjectsPool.pool.Clear();
            }
        }
        #endregion

        #region Métodos Internos con lógica
        internal static DDMReader GetOrLoad(string url,short huso)
        {
            // Upper-casing and trimming make " a.ddm" and "A.DDM" share one entry. The huso is
            // used only on a miss: a path that is already cached returns its reader as first
            // loaded, whatever zone is passed now.
            url = url.Trim().ToUpper();
            lock (DdmReaderObjectsPool.pool)
            {
                DDMReader ddm;
                if (DdmReaderObjectsPool.pool.Contains(url))
                {
                    ddm = (DDMReader)DdmReaderObjectsPool.pool[url];
                }
                else
                {
                    try
                    {
                        ddm = new DDMReader();
                        ddm.ReadDDM(url, huso);
                        bool add = addDdm(url, ddm);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                return ddm;
            }
        }
        #endregion

        #region Métodos Privados
        private static bool addDdm(string url, DDMReader ddm)
        {
            // Makes room for one entry. With a cap of 2 holding "A.DDM" and "C.DDM", loading
            // "B.DDM" drops "A.DDM" and then adds "B.DDM". With a cap of 0 or less nothing is
            // stored, but the caller still gets the new reader.
            DdmReaderObjectsPool.resizePool(DdmReaderObjectsPool.maxDdm - 1);
            if (DdmReaderObjectsPool.pool.Count < DdmReaderObjectsPool.maxDdm)
            {
                DdmReaderObjectsPool.pool.Add(url, ddm);
                return true;
            }
            else
            {
                return false;
            }
        }
        private static void resizePool(int max)
        {
            while (DdmReaderObjectsPool.pool.Count > max && DdmReaderObjectsPool.pool.Count > 0)
            {
                DdmReaderObjectsPool.pool.RemoveAt(0);
            }
        }
        #endregion
    }
}
