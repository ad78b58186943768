using System;
using System.Data;
using System.IO;
using Bratetia.Data;

namespace Internals {
  /// <summary>
  /// The signature of the configuration and catalogue a personal cache was made for.
  /// </summary>
  partial class LongPair {
    /// <summary>True when the cache holds this signature among its ranges.</summary>
    internal bool PassCacheCheckSum(LongPair[] ranges) {
      foreach (LongPair range in ranges)
        if (range != null && range.Start == Start && range.End == End)
          return true;
      return false;
    }

    /// <summary>Records this signature in the first free range; false when none is free.</summary>
    internal bool PassCacheGenerated(LongPair[] ranges) {
      if (PassCacheCheckSum(ranges))
        return true;
      for (int i = 0; i < ranges.Length; i++) {
        if (ranges[i] == null) {
          ranges[i] = new LongPair(Start, End);
          return true;
        }
      }
      return false;
    }
  }

  /// <summary>
  /// The header of the personal cache file, at its start: the status word (offset 0), the end of
  /// the data (offset 4), the counters, the signatures and the state of each layer cached.
  /// </summary>
  partial class TableGroup {
    /// <summary>Bytes kept for the header at the start of the file; the data follow.</summary>
    internal const int HeaderSpace = 1 << 20;

    internal void Create(StreamPag sp) {
      if (sp.EndOffset < HeaderSpace)
        sp.EndOffset = HeaderSpace;
      Generation = (uint)sp.EndOffset;
    }

    internal void WriteData(ulong pos, StreamPag sp) {
      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      bw.Write(Level);
      bw.Write(Generation);
      bw.Write(Depth);
      bw.Write(Flag);
      bw.Write(Counter);
      bw.Write(Token);
      bw.Write(Tally);
      bw.Write(Marker);
      bw.Write(Sum);
      foreach (LongPair range in Ranges) {
        bw.Write(range != null);
        if (range != null) {
          bw.Write(range.Start);
          bw.Write(range.End);
        }
      }
      bw.Write(Pages.Count);
      foreach (TableState page in Pages) {
        bw.Write(page != null);
        if (page != null)
          page.WriteTo(bw);
      }
      if (ms.Length > HeaderSpace)
        throw new InvalidOperationException(Bratetia.Globalization.Translator.T("La cabecera del caché personal no cabe en su espacio"));
      sp.writeD(pos, ms.GetBuffer(), (int)ms.Length);
    }

    /// <summary>Reads the header; with a status other than cacheSt (cacheSt not negative) only the status is read.</summary>
    internal void ReadData(ulong pos, StreamPag sp, DataTable template, int cacheSt) {
      Level = sp.readD(pos);
      if (cacheSt >= 0 && Level != cacheSt)
        return;
      byte[] bytes = new byte[Math.Min((long)HeaderSpace, sp.MainStream.Length - (long)pos)];
      sp.readD(pos, bytes, bytes.Length, null);
      BinaryReader br = new BinaryReader(new MemoryStream(bytes));
      Level = br.ReadInt32();
      Generation = br.ReadUInt32();
      Depth = br.ReadInt32();
      Flag = br.ReadInt16();
      Counter = br.ReadUInt32();
      Token = br.ReadUInt64();
      Tally = br.ReadUInt32();
      Marker = br.ReadByte();
      Sum = br.ReadInt32();
      for (int i = 0; i < Ranges.Length; i++)
        Ranges[i] = br.ReadBoolean() ? new LongPair(br.ReadInt64(), br.ReadInt64()) : null;
      Pages.Clear();
      int count = br.ReadInt32();
      for (int i = 0; i < count; i++) {
        TableState page = null;
        if (br.ReadBoolean()) {
          page = new TableState(0);
          page.ReadFrom(br, template);
        }
        Pages.Add(page);
      }
    }
  }

  /// <summary>How a cached layer is laid out and where its rows are.</summary>
  partial class TableState {
    /// <summary>
    /// Works out the layout of the layer's rows from its table: the type of each column, which are
    /// serialised, and the columns of the oid, the dates, the version, the box and the key.
    /// </summary>
    internal void BindColumns(DataTable template) {
      int n = Table.Columns.Count;
      ColumnTypes = new short[n];
      TypeCode = KeyIndex = ColumnCount = -1;
      Slots = new short[] { -1, -1 };
      Ranks = new short[] { -1, -1, -1, -1 };
      for (short i = 0; i < n; i++) {
        DataColumn column = Table.Columns[i];
        ColumnTypes[i] = (short)Type.GetTypeCode(column.DataType);
        short kind = types_extract.findType(column.ColumnName);
        if (kind == types_extract.dn_oid) TypeCode = i;
        else if (kind == types_extract.dn_initialdate) Slots[0] = i;
        else if (kind == types_extract.dn_enddate) Slots[1] = i;
        else if (kind == types_extract.dn_version) ColumnCount = i;
        else if (kind >= types_extract.dn_x1 && kind <= types_extract.dn_y2) Ranks[kind - types_extract.dn_x1] = i;
      }
      if (Table.PrimaryKey.Length == 1)
        KeyIndex = (short)Table.PrimaryKey[0].Ordinal;
      NullFlags = Stream.GetCamposSerializables(ColumnTypes, Table.Columns);
    }

    /// <summary>Works out the layout of a layer that has its table.</summary>
    internal void LoadColumns(DataTable template) {
      if (Table != null)
        BindColumns(template);
    }

    private static void WriteArray<T>(BinaryWriter bw, T[] values, Action<T> write) {
      bw.Write(values == null ? -1 : values.Length);
      if (values != null)
        foreach (T value in values)
          write(value);
    }

    private static T[] ReadArray<T>(BinaryReader br, Func<T> read) {
      int n = br.ReadInt32();
      if (n < 0)
        return null;
      T[] values = new T[n];
      for (int i = 0; i < n; i++)
        values[i] = read();
      return values;
    }

    internal void WriteTo(BinaryWriter bw) {
      bw.Write(Id);
      bw.Write(PageCount); bw.Write(RowCount); bw.Write(BlockSize); bw.Write(ColumnTotal); bw.Write(ValueTotal);
      bw.Write(Generation); bw.Write(Revision); bw.Write(MaxOffset); bw.Write(Capacity); bw.Write(Total);
      bw.Write(MinIndex); bw.Write(MaxIndex); bw.Write(Mode); bw.Write(Timestamp); bw.Write(MaxRows); bw.Write(BatchSize);
      bw.Write(Precision); bw.Write(Scale);
      Version.writev(bw);
      WriteArray(bw, Offsets, bw.Write);
      WriteArray(bw, Sizes, bw.Write);
      WriteArray(bw, Positions, bw.Write);
      bw.Write(Table != null);
      if (Table != null) {
        StringWriter schema = new StringWriter();
        Table.WriteXmlSchema(schema);
        bw.Write(schema.ToString());
      }
    }

    internal void ReadFrom(BinaryReader br, DataTable template) {
      Id = br.ReadInt64();
      PageCount = br.ReadUInt32(); RowCount = br.ReadUInt32(); BlockSize = br.ReadUInt32(); ColumnTotal = br.ReadUInt32(); ValueTotal = br.ReadUInt32();
      Generation = br.ReadUInt32(); Revision = br.ReadUInt32(); MaxOffset = br.ReadInt64(); Capacity = br.ReadUInt32(); Total = br.ReadUInt32();
      MinIndex = br.ReadInt32(); MaxIndex = br.ReadInt32(); Mode = br.ReadInt16(); Timestamp = br.ReadInt64(); MaxRows = br.ReadInt32(); BatchSize = br.ReadUInt32();
      Precision = br.ReadByte(); Scale = br.ReadByte();
      Version.read(br);
      Offsets = ReadArray(br, br.ReadUInt32);
      Sizes = ReadArray(br, br.ReadUInt32);
      Positions = ReadArray(br, br.ReadUInt64);
      if (br.ReadBoolean()) {
        Table = new DataTable();
        Table.ReadXmlSchema(new StringReader(br.ReadString()));
        BindColumns(template);
        CurrentRow = Table.NewRow();
      }
    }
  }
}
