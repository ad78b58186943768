using System;
using System.Collections.Generic;
using System.Data;
using Bratetia.Geometry;
using Bratetia.Geometry.Transformations;

namespace Internals {
  /// <summary>
  /// The columns a spatial record computes from the SpatiaLite geometry of each row, as the
  /// SpatiaLite server fills them when it loads data: the geometry moved to the SRID of the
  /// application and packed, its spatial index code, its box and perimeter, and the coordinates
  /// of a point.
  /// </summary>
  partial class SpatialRecord {
    private static readonly string[] pseudoNames = { "DNZCODE", Bratetia.Data.Constants.CD_COORD_X, Bratetia.Data.Constants.CD_COORD_Y, "DNXMIN", "DNXMAX", "DNYMIN", "DNYMAX", "DNPERIMETRO" };
    private object rowGeometry;

    private void LoadPseudoColumns() {
      extraColumns = new List<ColumnInfo>();
      spatialColumnNames = new List<string>();
      columnOrdinals = new Dictionary<string, int>();
      if( layerDefinition == null )
        return;
      spatialColumnNames.Add( layerDefinition.GeoField );
      foreach( string name in pseudoNames ) {
        if( HasInnerColumn( name ) )
          continue;
        extraColumns.Add( new ColumnInfo( name, name == "DNZCODE" || name == "DNPERIMETRO" ? "System.Double" : "System.Int32", true ) );
      }
    }

    private bool HasInnerColumn( string name ) {
      for( int i = 0; i < innerRecord.FieldCount; i++ )
        if( innerRecord.GetName( i ).Equals( name, StringComparison.InvariantCultureIgnoreCase ) )
          return true;
      return false;
    }

    private int nCountBaseFields() {
      return innerRecord.FieldCount - columnOrdinals.Count;
    }

    /// <summary>The ordinal in the inner record of the i-th column shown, past the columns left out.</summary>
    private int GetBase( int i ) {
      int inner = 0;
      for( int shown = -1; ; inner++ ) {
        if( !columnOrdinals.ContainsKey( innerRecord.GetName( inner ).ToUpper() ) )
          shown++;
        if( shown == i )
          return inner;
      }
    }

    protected void ClearRowCache() {
      rowGeometry = null;
    }

    /// <summary>The geometry of the row, in the SRID of the application: XPoint, GLine or GArea; null when the row has none.</summary>
    private object RowGeometry() {
      if( rowGeometry != null )
        return rowGeometry;
      byte[] blob = innerRecord[ layerDefinition.GeoField ] as byte[];
      if( blob == null || blob.Length < 43 )
        return null;
      int classType = blob[ 1 ] == 1 ? BitConverter.ToInt32( blob, 39 ) : ( blob[ 39 ] << 24 | blob[ 40 ] << 16 | blob[ 41 ] << 8 | blob[ 42 ] );
      // 1 point, 2 line, 3 polygon; 4 to 6 their multi forms; thousands mark Z, M and compression.
      int kind = classType % 1000;
      switch( kind > 3 ? kind - 3 : kind ) {
        case 1: {
            XPoint point = PolyBoolOp.SpatialLiteToXPoint( blob, false );
            rowGeometry = Transformations.ChangeSRID( point, m_nLayer, calculaBarrioDeXPoint( point, m_nLayer ) );
            break;
          }
        case 2: {
            GLine line = PolyBoolOp.SpatialLiteToGLine( blob, false );
            rowGeometry = Transformations.ChangeSRID( line, m_nLayer, calculaBarrioDeXPoint( line.Box.P1, m_nLayer ) );
            break;
          }
        default: {
            GArea area = PolyBoolOp.SpatialLiteToGArea( blob, false );
            rowGeometry = Transformations.ChangeSRID( area, m_nLayer, calculaBarrioDeXPoint( area.Box.P1, m_nLayer ) );
            break;
          }
      }
      return rowGeometry;
    }

    /// <summary>The geometry packed as the data tables keep it; a point keeps its SpatiaLite form.</summary>
    private object XTable() {
      object geometry = RowGeometry();
      if( geometry is GLine )
        return ( (GLine) geometry ).Pack();
      if( geometry is GArea )
        return ( (GArea) geometry ).Pack();
      return innerRecord[ layerDefinition.GeoField ];
    }

    private object getValCopy( string name ) {
      byte[] value = innerRecord[ name ] as byte[];
      return value == null ? innerRecord[ name ] : value.Clone();
    }

    private object getPseudocolumn( string name ) {
      object geometry = RowGeometry();
      if( geometry == null )
        return DBNull.Value;
      XPoint point = geometry as XPoint;
      XBox box = point != null ? point.Box : geometry is GLine ? ( (GLine) geometry ).Box : ( (GArea) geometry ).Box;
      switch( name.ToUpper() ) {
        case "DNZCODE":
          return m_Index.ZCode( box );
        case "DNXMIN":
          return Convert.ToInt32( box.X1 );
        case "DNXMAX":
          return Convert.ToInt32( box.X2 );
        case "DNYMIN":
          return Convert.ToInt32( box.Y1 );
        case "DNYMAX":
          return Convert.ToInt32( box.Y2 );
        case "DNPERIMETRO":
          return point != null ? 0.0 : geometry is GLine ? ( (GLine) geometry ).Perimeter : ( (GArea) geometry ).Perimeter;
      }
      if( point == null )
        return DBNull.Value;
      return Convert.ToInt32( name.Equals( Bratetia.Data.Constants.CD_COORD_X, StringComparison.InvariantCultureIgnoreCase ) ? point.X : point.Y );
    }
  }
}
