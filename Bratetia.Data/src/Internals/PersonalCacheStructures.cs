/*
 * Plain in-memory holders: apart from constructors that set an id, a range or a pair, these
 * classes carry no behaviour, and their fields are internal, so access is limited to the same
 * assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Bratetia.Data.DataUtils;

namespace Internals {
  class CacheSlot {
    internal bool IsLocked;
    internal bool IsDirty;
    internal long Key;
    /// <summary>
    /// Starts with room for one item and grows as needed.
    /// </summary>
    internal ArrayList Items = new ArrayList(1);

    public CacheSlot (long key) {
      Key = key;
    }
  }

  /// <summary>auxiliar para estructuras</summary>
  partial class TableState {
    internal long Id = 0;
    internal uint PageCount;
    internal uint RowCount;

    internal uint BlockSize;
    internal uint ColumnTotal;
    internal uint ValueTotal;
    internal uint Generation;
    internal uint Revision;
    internal long MaxOffset;
    internal uint Capacity;

    internal Bratetia.Data.arrayVersion Version = new Bratetia.Data.arrayVersion();
    internal DataTable Table;
    internal short[] ColumnTypes, Slots = new short[2], Ranks = new short[4];
    internal bool[] NullFlags;
    internal short ColumnCount;
    internal short KeyIndex;
    internal short TypeCode;
    internal byte Precision;
    internal byte Scale;
    internal uint[] Offsets;
    internal uint Total;
    internal int MinIndex;
    internal int MaxIndex;
    internal uint[] Sizes;
    internal ulong[] Positions;
    internal short Mode;
    internal DataRow CurrentRow;
    internal DataTable SourceTable;
    internal Bratetia.Data.DataUtils.DataTableStream Stream = new DataTableStream();

    internal long Timestamp;
    /// <summary>
    /// MaxRows defaults to 300000 and BatchSize to 50000; the constructor leaves both as set here.
    /// </summary>
    internal int MaxRows = 300000;
    internal uint BatchSize = 50000u;

    public TableState(long arowpos) {
      Id = arowpos;
      new DataTableStream();
    }
  }

  /// <summary>auxiliar para estructuras</summary>
  partial class RangeEntry {
    internal long Index = 0;
    internal Bratetia.Data.Rangee Range = new Bratetia.Data.Rangee();

    public RangeEntry(Bratetia.Data.Rangee rang, long next) {
      Index = next;
      // Each entry creates its own Rangee and passes rang to its SetR, while Index takes next.
      Range.SetR(rang);
    }

    public RangeEntry() {
    }
  }

  partial class LongPair {
    internal long Start;
    internal long End;

    public LongPair() {
    }

    public LongPair(long id, long prio) {
      Start = id;
      End = prio;
    }
  }

  partial class TableGroup {
    public const int MaxDepth = 10;
    internal int Level;
    internal uint Generation;
    internal int Depth;
    internal short Flag;
    internal uint Counter;
    internal ulong Token;
    internal uint Tally;
    internal byte Marker;
    internal int Sum;
    /// <summary>
    /// Pages starts with room for 256 TableState entries and grows beyond that.
    /// </summary>
    internal System.Collections.Generic.List<TableState> Pages = new System.Collections.Generic.List<TableState>(256);
    /// <summary>
    /// Ranges has MaxDepth (10) slots, all null until assigned.
    /// </summary>
    internal LongPair[] Ranges = new LongPair[MaxDepth];
  }
}
