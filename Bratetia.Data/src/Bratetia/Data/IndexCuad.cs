using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// The spatial index of a cache file as CacheCreate writes it: a tree of cells, halves of
    /// the range of their parent, each with the ranges of its elements and where their data are.
    /// </summary>
    public class IndexCuad
    {
        public ParamCuad param;
        private readonly ulong rootPosition;
        private readonly StreamPag sp;
        private readonly CacheGlob glob;

        public IndexCuad(ulong rootPosition, StreamPag sp, CacheGlob glob)
        {
            this.rootPosition = rootPosition;
            this.sp = sp;
            this.glob = glob;
        }

        /// <summary>
        /// Hands to the cache unit every element whose range meets ran (all of them when ran is
        /// null); returns how many.
        /// </summary>
        internal int CollectInRange(Rangee ran, CacheUnit man)
        {
            if (rootPosition == 0)
                return 0;
            int count = 0;
            Walk(rootPosition, new Rangee(param.ranmax), ran, man, ref count);
            return count;
        }

        private void Walk(ulong position, Rangee cellRange, Rangee ran, CacheUnit man, ref int count)
        {
            if (ran != null && !cellRange.Intersec(ran))
                return;
            CuadDisk cell = new CuadDisk();
            cell.ReadRecord(sp, position);
            if (cell.RangePos != 0)
            {
                int found = 0;
                HeadBlock block = new HeadBlock();
                FormatRan format = new FormatRan();
                block.readElems(sp, cell.RangePos, delegate(StreamPag s, ulong pos, ref uint size, object a0, object a1, object a2)
                {
                    if (format.read(s, pos) != 0)
                        return 1;
                    size = format.sizeUR();
                    if (ran != null && !format.ran.Intersec(ran))
                        return 0;
                    ElemDat e = format.nTable < man.elemData.Length ? man.elemData[format.nTable] : null;
                    if (e == null || e.use == 0)
                        return 0;
                    if (e.read(s, format.posDat) != 0)
                        return 1;
                    man.ProcessElement(e, ran);
                    found++;
                    return 0;
                }, null, null, null);
                count += found;
            }
            ulong[] subCells = { cell.SubCell0Pos, cell.SubCell1Pos };
            for (short s = 0; s < 2; s++)
            {
                if (subCells[s] == 0)
                    continue;
                Rangee half = new Rangee(cellRange);
                half.Cut(s, 0);
                Walk(subCells[s], half, ran, man, ref count);
            }
        }
    }
}
