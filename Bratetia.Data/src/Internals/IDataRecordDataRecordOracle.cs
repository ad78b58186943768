/*
 * Wraps a record or reader from the inner provider and exposes a wider record. Base columns are
 * mapped to inner ordinals through GetBase, and pseudocolumns from extraColumns are appended after
 * them. The typed getters go through GetValue, which turns the ordinal into a name and hands it to
 * the name indexer. There, hidden columns throw, spatial columns may be copied, the layer's
 * geometry field comes from XTable and pseudocolumns from getPseudocolumn. SpatialDataReader adds
 * the cursor, clearing the row cache before each Read and rewriting the schema table to match this
 * column layout.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Bratetia.Spatial;
using Bratetia.Geometry;
using Oracle.DataAccess.Client;

namespace Internals {
  partial class SpatialRecord : IDataRecord {
    protected IDataRecord innerRecord;
    protected SpatialIndexInfo layerDefinition;
    private Func<XPoint, int, int> calculaBarrioDeXPoint = null;


    /// <summary>
    /// Pseudocolumns appended after the base fields; the ordinal of extraColumns[n] is
    /// nCountBaseFields() + n.
    /// </summary>
    protected List<ColumnInfo> extraColumns;
    protected List<string> spatialColumnNames;
    /// <summary>
    /// Upper-case names of inner columns hidden from this record; the name indexer throws for them
    /// and GetSchemaTable drops their rows.
    /// </summary>
    protected Dictionary<string, int> columnOrdinals;
        private Index m_Index;
        private int m_nLayer;
        private bool m_bForceCopy;
        private object m_dsSerialised;
        private XBox m_Box;
        public SpatialRecord( IDataRecord baseData, SpatialIndexInfo layerDefinition, int nLayer, Func<XPoint, int, int> fcalculaBarrioDeXPoint, Index ivIndex, bool forceCopy = false ) {
            m_Index = ivIndex;
            m_nLayer = nLayer;
            this.layerDefinition = layerDefinition;
      this.innerRecord = baseData;
      this.calculaBarrioDeXPoint = fcalculaBarrioDeXPoint;
      this.m_bForceCopy = forceCopy;
      LoadPseudoColumns();
    }

    public int FieldCount {
      get { return nCountBaseFields() + extraColumns.Count; }
    }

    public bool GetBoolean( int i ) {
      return Convert.ToBoolean( GetValue( i ) );
    }

    public byte GetByte( int i ) {
      return Convert.ToByte( GetValue( i ) );
    }

    public long GetBytes( int i, long fieldOffset, byte[] buffer, int bufferoffset, int length ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetBytes( GetBase( i ), fieldOffset, buffer, bufferoffset, length );
      }
      int iRelative = i - nCountBaseFields();
      // A pseudocolumn read this way must hold a byte array.
      byte[] bytes = ( byte[] ) getPseudocolumn( extraColumns[ iRelative ].Name );
      if( buffer == null ) {
        return bytes.Length;
      }
      // Example: a 10-byte pseudocolumn read at offset 4 with length 8 copies min(8, 10 - 4) = 6
      // bytes and returns 6. A null buffer returns the full length, so callers can size their
      // buffer first.
      length = Math.Min( length, bytes.Length - ( int ) fieldOffset );
      Buffer.BlockCopy( bytes, ( int ) fieldOffset, buffer, bufferoffset, length );
      return length;
    }

    public char GetChar( int i ) {
      return Convert.ToChar( GetValue( i ) );
    }

    public long GetChars( int i, long fieldoffset, char[] buffer, int bufferoffset, int length ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetChars( GetBase( i ), fieldoffset, buffer, bufferoffset, length );
      }

      int iRelative = i - nCountBaseFields();
      // A pseudocolumn read this way must hold a char array; the copy is clamped the same way as
      // in GetBytes.
      char[] resArray = ( char[] ) getPseudocolumn( extraColumns[ iRelative ].Name );
      if( buffer == null ) {
        return resArray.Length;
      }
      length = Math.Min( length, resArray.Length - ( int ) fieldoffset );
      Array.Copy( resArray, ( int ) fieldoffset, buffer, bufferoffset, length );
      return length;
    }

    public IDataReader GetData( int i ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetData( GetBase( i ) );
      }
      // Pseudocolumns cannot be opened as nested readers.
      throw new NotSupportedException();
    }

    public string GetDataTypeName( int i ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetDataTypeName( GetBase( i ) );
      }

      int iRel = i - nCountBaseFields();
      return extraColumns[ iRel ].Type;
    }

    public DateTime GetDateTime( int i ) {
      return Convert.ToDateTime( GetValue( i ) );
    }

    public decimal GetDecimal( int i ) {
      return Convert.ToDecimal( GetValue( i ) );
    }

    public double GetDouble( int i ) {
      return Convert.ToDouble( GetValue( i ) );
    }

    public Type GetFieldType( int i ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetFieldType( GetBase( i ) ); ;
      }

      int iRel = i - nCountBaseFields();
      // The pseudocolumn's Type string must be a name that Type.GetType can resolve, or null comes
      // back; GetDataTypeName returns the same string unchanged.
      return Type.GetType( extraColumns[ iRel ].Type );
    }

    public float GetFloat( int i ) {
      return Convert.ToSingle( GetValue( i ) );
    }

    public Guid GetGuid( int i ) {
      return ( Guid ) GetValue( i );
    }

    public Int16 GetInt16( int i ) {
      return Convert.ToInt16( GetValue( i ) );
    }

    public Int32 GetInt32( int i ) {
      return Convert.ToInt32( GetValue( i ) );
    }

    public Int64 GetInt64( int i ) {
      return Convert.ToInt64( GetValue( i ) );
    }

    public string GetName( int i ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.GetName( GetBase( i ) );
      }
      int iRel = i - nCountBaseFields();
      return extraColumns[ iRel ].Name;
    }

    /// <summary>
    /// Pseudocolumns are searched first, ignoring case, so one that shares a name with an inner
    /// column shadows it. Otherwise the inner ordinal is looked up and this record's ordinals are
    /// walked until GetBase maps one onto it: if the inner column sits at 5 and GetBase(2) == 5,
    /// the result is 2.
    /// </summary>
    public int GetOrdinal( string name ) {
      int exists = -1;
      int iCount = 0;
      foreach( ColumnInfo c in extraColumns ) {
        if( c.Name.Equals( name, StringComparison.InvariantCultureIgnoreCase ) ) {
          exists = iCount;
          break;
        }
        iCount++;
      }
      if( exists > -1 ) {
        return nCountBaseFields() + iCount;
      }
      int iInner = innerRecord.GetOrdinal( name );
      for( int k = 0; ; k++ ) {
        if( GetBase( k ) == iInner )
          return k;
      }
    }

    public string GetString( int i ) {
      // This is a plain cast, not a conversion, so a non-string value or DBNull throws here.
      return (string)GetValue( i );
    }

    public object GetValue( int i ) {
      // Lookup goes by name, not ordinal, so every typed getter passes through the indexer's
      // rules.
      string sName = GetName( i );
      return this[ sName ];
    }

    public int GetValues( object[] values ) {
      // values must hold at least FieldCount entries.
      for( int launch = 0; launch < FieldCount; launch++ ) {
        values[ launch ] = GetValue( launch );
      }
      return values.Length;
    }

    public bool IsDBNull( int i ) {
      if( i < nCountBaseFields() ) {
        return innerRecord.IsDBNull( GetBase( i ) ); ;
      }

      int iRel = i - nCountBaseFields();
      // A pseudocolumn's null flag comes from its column definition, not from its computed value.
      return extraColumns[ iRel ].IsDbNull;
    }

    public object this[ string name ] {
      // The checks run in this order: hidden columns throw first; with forceCopy, spatial columns
      // are copied through getValCopy; the layer's geometry field is built by XTable; then
      // pseudocolumns are read; only then is the inner record read by name.
      get {
        if( columnOrdinals.ContainsKey( name.ToUpper() ) ) {
          throw new Exception( string.Format( "El atributo '{0}' no está siendo calculado y es sólo informativo en la capa '{1}'", name, layerDefinition.Name ) );
        }

        if ( m_bForceCopy ) {
          if( spatialColumnNames.Contains( name, StringComparer.InvariantCultureIgnoreCase ) ) {
                        return getValCopy( name );
          }
        }
        if( layerDefinition != null ) {
          if( layerDefinition.GeoField.Equals( name, StringComparison.InvariantCultureIgnoreCase ) ) {
            return XTable();
          }
        }

        if (extraColumns.Where( p => p.Name.Equals( name, StringComparison.InvariantCultureIgnoreCase ) ).Count()>0) {
                    return getPseudocolumn( name );
        }
        return innerRecord[ name ];
      }
    }

    public object this[ int i ] {
      get {
        string sName = GetName( i );
        return this[ sName ];
      }
    }
  }

  class SpatialDataReader : SpatialRecord, IDataReader {
    protected IDataReader innerReader;
    public SpatialDataReader( IDataReader baseData, SpatialIndexInfo layerDefinition, int nLayer, Func<XPoint, int, int> fcalculaBarrioDeXPoint, Index ivIndex, bool forceCopy = false ) : base( baseData, layerDefinition, nLayer, fcalculaBarrioDeXPoint, ivIndex, forceCopy ) {
      innerReader = baseData;
    }

    public virtual void Close() {
      innerReader.Close();
    }

    public virtual int Depth {
      get { return innerReader.Depth; }
    }

    /// <summary>
    /// Example: inner columns A, B and C with B hidden. A keeps ordinal 0, B is counted and later
    /// removed, and C becomes 2 - 1 = 1. Pseudocolumns are then appended with ordinals that
    /// continue from the remaining row count.
    /// </summary>
    public virtual DataTable GetSchemaTable() {
      DataTable dtSchema = innerReader.GetSchemaTable();
      List<DataRow> arDrs = new List<DataRow>();
      int iCount = 0;
      foreach( DataRow drBase in dtSchema.Rows ) {
        if( columnOrdinals.Keys.Contains( drBase[ "ColumnName" ].ToString().ToUpper() ) ) {
          arDrs.Add( drBase );
          iCount++;
        }
        drBase[ "ColumnOrdinal" ] = Convert.ToInt32( drBase[ "ColumnOrdinal" ] ) - iCount;
      }
      foreach( DataRow dr in arDrs ) {
        dtSchema.Rows.Remove( dr );
      }
      iCount = dtSchema.Rows.Count;
      foreach( ColumnInfo c in extraColumns ) {
        // The positional values must follow the column order of the inner provider's schema table.
        DataRow newDr = dtSchema.Rows.Add( c.Name, iCount, null, null, null, false, false, null, null, c.Name, null, layerDefinition.Name, Type.GetType( c.Type ), c.IsDbNull, 11, false, false, false, false, false, false, false, null, null, c.Type, "m2PCL" );
        iCount++;
      }
      return dtSchema;
    }

    public virtual bool IsClosed {
      get { return innerReader.IsClosed; }
    }

    public virtual bool NextResult() {
      return innerReader.NextResult();
    }

    public virtual bool Read() {
      // The row cache is cleared before the inner cursor moves on.
      ClearRowCache();
      return innerReader.Read();
    }



    public virtual int RecordsAffected {
      get { return innerReader.RecordsAffected; }
    }

    public virtual void Dispose() {
      innerReader.Dispose();
    }
  }
}
