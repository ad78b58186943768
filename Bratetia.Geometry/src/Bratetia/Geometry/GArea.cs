using System;
using System.Data;
using System.Collections;
using System.Globalization;
using System.IO;
using Bratetia.CoordinateSystem;
using Bratetia.Geometry.Transformations;
using System.Text;

namespace Bratetia.Geometry
{
	/// <summary>
	/// GArea is a data structure and basic manipulation methods created in order to store area features in a database.
	/// </summary>
	/// <remarks>
	/// An GArea is composed by a set of GRing that defines a area, the first ring is the exterior boundary of the area,
	/// and the following rings are the inner boundaries. 
	/// </remarks>
	public class GArea : GRingCollection, IGeometry, IIndexable, IComparable<GArea>
	{
		private long oid;
		private long pk;
		private DataRow row;
		private long lyrId;
		private object tag;

		/// <summary>
		/// GArea constructor
		/// </summary>
		public GArea() : base()
		{
		}

		/// <summary>
		/// GArea constructor
		/// </summary>
		/// <param name="rings">An array of GRing</param>
		/// <remarks>Notice that a valid area should define a container external ring in the first position of the
		/// array.
		/// </remarks>
		public GArea( GRing[] rings ) : base( rings )
		{
		}

		/// <summary>
		/// GArea constructor
		/// </summary>
		/// <param name="gArea">An GArea object to clone</param>
		public GArea( GArea gArea ) : base( (GRingCollection) gArea ) { }

		/// <summary>
		/// GArea constructor
		/// </summary>
		/// <param name="b">An XBox</param>
		/// <remarks>
		/// An XBox can be easily converted to an GRing. The new GRing is appended as a unique item
		///	in the GArea collection.
		/// </remarks>
		public GArea( XBox b )
		{
			XPoint[] points = new XPoint[] { b.P1, b.PB, b.P2, b.PA, b.P1 };
			int x = Add( new GRing( points ) );
		}

		/// <summary>
		/// GArea constructor
		/// </summary>
		/// <param name="r">An GRing</param>
		/// <remarks>
		/// The GRing is used as the container external ring of the new GArea.
		/// </remarks>
		public GArea( GRing r ) : this( new GRing[] { r } )
		{
		}

		/// <summary>
		/// GArea constructor
		/// </summary>
		/// <param name="l">An GLine</param>
		/// <remarks>Changes an GLine into a GArea, using the new GRing as a new ring of the GArea.
		/// </remarks>
		public GArea( GLine l ) : this( new GRing( l ) )
		{
		}

		/// <summary>
		/// Gets or sets the row unique identifier of the GArea GIS Layer
		/// </summary>
		public long LyrId
		{
			get
			{
				return lyrId;
			}
			set
			{
				lyrId = value;
			}
		}

		/// <summary>
		/// Gets or sets the row unique identifier of the GArea
		/// </summary>
		public long Oid
		{
			get
			{
				return oid;
			}
			set
			{
				oid = value;

				if( Row != null )
				{
					// The Oid is only written into an empty row column, so a value already stored
					// is never overwritten.
					if( Row[ElementRepository.ROW_COLUMN_NAME_TYPE] == DBNull.Value )
						Row[ElementRepository.ROW_COLUMN_NAME_TYPE] = oid;
				}
			}
		}

		/// <summary>
		/// Gets or sets the row primary key of the GArea
		/// </summary>
		public long PK
		{
			get
			{
				return pk;
			}
			set
			{
				pk = value;

				if( Row != null )
				{
					// The link column is rewritten only when it is empty or differs from the new
					// key, to avoid writing when nothing changed.
					if( Row[ElementRepository.ROW_COLUMN_NAME_LINKED_FK] == DBNull.Value ||
						Convert.ToInt64( Row[ElementRepository.ROW_COLUMN_NAME_LINKED_FK] ) != PK )
						Row[ElementRepository.ROW_COLUMN_NAME_LINKED_FK] = pk;
				}
			}
		}

		/// <summary>
		/// Gets or sets the Row associated with this GArea.
		/// </summary>
		[WriteObject( false )]
		public DataRow Row
		{
			get
			{
				return row;
			}
			set
			{
				row = value;
			}
		}

		/// <summary>
		/// Gets a value indicating the type of this GIS feature
		/// </summary>
		public GType Type
		{
			get
			{
				return GType.AREA;
			}
		}

		/// <summary>
		/// Returns a XBox that surrounds the GArea's coordinates and data.
		/// </summary>
		public XBox Box
		{
			get
			{
				// An empty area reports a box of all zeros. Otherwise the box comes only from the
				// outer ring.
				if( Count == 0 )
					return new XBox( 0, 0, 0, 0 );
				else
					return new XBox( (XPoint[]) ( this[0] ) );
			}
		}

		/// <summary>
		/// Returns the lower X value of this GArea
		/// </summary>
		public double X1
		{
			get
			{
				return Box.X1;
			}
			set
			{
				// The box is rebuilt on every read, so these setters change a copy and never move
				// the area.
				Box.X1 = value;
			}
		}

		/// <summary>
		/// Returns the higher X value of this GArea
		/// </summary>
		public double X2
		{
			get
			{
				return Box.X2;
			}
			set
			{
				Box.X2 = value;
			}
		}

		/// <summary>
		/// Returns the lower Y value of this GArea
		/// </summary>
		public double Y1
		{
			get
			{
				return Box.Y1;
			}
			set
			{
				Box.Y1 = value;
			}
		}

		/// <summary>
		/// Returns the higher Y value of this GArea
		/// </summary>
		public double Y2
		{
			get
			{
				return Box.Y2;
			}
			set
			{
				Box.Y2 = value;
			}
		}

		/// <summary>
		/// Gets or sets the object associated with an GArea
		/// </summary>
		/// <remarks>
		/// This object is managed manually by the client code
		/// </remarks>
		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>
		/// This method throws a new ApplicationException if this area is INVALID
		/// </summary>
		/// <remarks>
		/// A Valid GIS feature should:
		///		1) it must have more than 0 rings
		///		2) every ring must have at least 4 points
		///		3) the surface must not be negative
		///		4) the first ring must contain all the others
		/// </remarks>
		public void AssertValid()
		{
			AssertValid( null );
		}

		/// <summary>
		/// This method throws a new ApplicationException if this area is INVALID
		/// </summary>
		/// <param name="xb">The XBox that contains the valid box of the object. Items are ignored out of this box</param>
		public void AssertValid( XBox xb )
		{
			if( Count == 0 )
				throw new ApplicationException( "GArea contiene 0 elementos" );

			foreach( GRing g in this )
				if( g.Count < 4 )
					throw new ApplicationException( "Un GRing tiene menos de 4 puntos" );

			// A negative signed surface of the whole area is read as the outer ring being
			// traversed in the wrong direction.
			if( SurfaceGeometryNoUtmTransform < 0 )
				throw new ApplicationException( "Dirección incorrecta de lectura de la línea de borde externo; Revise este polígono" );

			foreach( GRing g in this )
				g.AssertValid( xb );

			// Each inner ring is wrapped as its own area and subtracted from the outer ring. Any
			// piece left over means a hole pokes outside the outer boundary.
			GAreaCollection gac = new GAreaCollection();
			for( int i = 1; i < Count; i++ )
				gac.Add( new GArea( this[i] ) );

			if( gac.Count > 0 )
			{
				GAreaCollection diff = PolyBoolOp.Difference( gac, new GArea( this[0] ) );

				if( diff.Count > 0 )
					throw new ApplicationException( "El borde externo del GRing no contiene a los bordes interiores" );
			}
		}

		/// <summary>
		/// Compares this GArea with another one.
		/// </summary>
		/// <param name="pIn">The GArea to compare with this.
		/// </param>
		/// <remarks>
		/// Two GArea are equal if they have the same coordinates and are ordered of 
		/// the same way (the first with the first and so on).
		/// </remarks>
		/// <returns>True when the features are the same. False otherwise.
		/// </returns>
		public bool Equals( IGeometry pIn )
		{
			if( pIn.Type != GType.AREA )
				return false;

			GArea pArea = (GArea) pIn;

			if( Count != pArea.Count )
				return false;

			for( int i = 0; i < pArea.Count; i++ )
				if( !pArea[i].Equals( this[i] ) )
					return false;

			return true;
		}

		public bool Equals( IGeometry pIn, double tolerance, ToleranceUnits toleranceUnits )
		{
			if( pIn.Type != GType.AREA )
				return false;

			// Under GEODESIC the tolerance is applied directly in the stored coordinates. Any
			// other unit projects both areas to UTM first.
			if( toleranceUnits == ToleranceUnits.GEODESIC )
			{
				GArea target = (GArea) pIn;

				if( Count != target.Count )
					return false;

				// The band test runs in both directions because a one-sided test only proves that
				// the rings of one area lie near the boundary of the other. Both directions must
				// pass before the areas count as equal within the tolerance.
				if( IsWithinBoundaryBand( target, this, tolerance ) )
					return IsWithinBoundaryBand( this, target, tolerance );
				else
					return false;
			}
			else//UTM-MTS
			{
				if( Count != ( (GArea) pIn ).Count )
					return false;
				else
				{
					// Both areas are projected into the single UTM zone picked from this area's
					// box, so the tolerance is applied in projected units. If each area used its
					// own zone, its coordinates would not be comparable.
					UtmProjector up = UtmProjector.GetInstance();
					short h = up.GetUtmZone( Box );
					GArea target = up.GeoToUtm( (GArea) pIn, h );
					GArea this2 = up.GeoToUtm( this, h );
					if( IsWithinBoundaryBand( target, this2, tolerance ) )
						return IsWithinBoundaryBand( this2, target, tolerance );
					else
						return false;
				}
			}
		}

		/// <summary>
		/// Compares this GArea with another one.
		/// </summary>
		/// <param name="pIn">The GArea to compare with this.
		/// </param>
		/// <remarks>
		/// Two GArea are "almost" equal if they have the same number of rings and their
		/// points are placed in a distance below the tolerance value.
		/// </remarks>
		/// <returns>True when the features are equal (or almost equal)
		/// </returns>
		/// <param name="tolerance">The allowed distance</param>
		[ Obsolete( "Use en su lugar Equals, indicando las unidades de comparación" ) ]
		public bool Equals( IGeometry pIn, double tolerance )
		{
			if( pIn.Type != GType.AREA )
				return false;

			GArea target = (GArea) pIn;

			if( Count != target.Count )
				return false;

			if( IsWithinBoundaryBand( target, this, tolerance ) )
				return IsWithinBoundaryBand( this, target, tolerance );
			else
				return false;
		}

		[ Obsolete( "Use en su lugar Equals, indicando las unidades de comparación" ) ]
		public bool EqualsUtm( IGeometry pIn, double tolerance )
		{
			if( pIn.Type != GType.AREA )
				return false;
			else
			{
				if( Count != ( (GArea) pIn ).Count )
					return false;
				else
				{
					UtmProjector up = UtmProjector.GetInstance();
					short h = up.GetUtmZone( Box );
					GArea target = up.GeoToUtm( (GArea) pIn, h );
					GArea this2 = up.GeoToUtm( this, h );
					return IsWithinBoundaryBand( target, this2, tolerance ) && IsWithinBoundaryBand( this2, target, tolerance );
				}
			}
		}

		/// <summary>
		/// Compares this GArea with another one.
		/// </summary>
		/// <param name="gArea">The GArea to compare with this.
		/// </param>
		/// <remarks>
		/// Two GArea are "light equal" if they have the same bounding box, the same gravity center
		/// and as the same area and perimeter. 
		/// <para>It could be a erroneous answer if you modify the area without changes the bounding
		/// box and its centroid</para>
		/// </remarks>
		/// <returns>True when the features are (light) equal
		/// </returns>
		public bool EqualsLight( GArea gArea )
		{
			XBox box = gArea.Box;
			XBox boxTrg = this.Box;

			GravityCenterData gcd = gArea.GravityCenterData;
			GravityCenterData gcdTrg = this.GravityCenterData;
			XPoint gp = gcd.GravityCenterPoint;
			XPoint gpTrg = gcdTrg.GravityCenterPoint;

			double area = gcd.Surface;
			double areaTrg = gcdTrg.Surface;

			if( area == areaTrg &&
				gArea.Perimeter == this.Perimeter &&
				box.Equals( boxTrg ) &&
				gp.Equals( gpTrg ) )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// <para>Compares this GArea with another one.</para>
		/// </summary>
		/// <param name="gArea">The GArea to compare with this.</param>
		/// <param name="toleranceSurface">Tolerance for surface</param>
		/// <param name="toleranceDistance">Tolerance for distances</param>
		/// <param name="tolerancePerimeter">Tolerance for perimeter</param>
		/// <returns>
		/// <para>True when the features are "light equal"</para>
		/// </returns>
		/// <remarks>
		/// <para>Two GArea are "light equal" if the distance from their bounding
		/// boxes corners and the gravity center are below the given tolerance
		/// distance, the surfaces difference is below the toleranceSurface and
		/// the perimeters difference is below tolerancePerimeter.</para>
		/// </remarks>
		public bool EqualsLight( GArea gArea, double toleranceSurface, double toleranceDistance, double tolerancePerimeter )
		{
			XBox box = gArea.Box;
			XBox boxTrg = this.Box;

			GravityCenterData gcd = gArea.GravityCenterData;
			GravityCenterData gcdTrg = this.GravityCenterData;
			XPoint gp = gcd.GravityCenterPoint;
			XPoint gpTrg = gcdTrg.GravityCenterPoint;

			double area = gcd.Surface;
			double areaTrg = gcdTrg.Surface;

			GSegment sLowXLowY = new GSegment( box.P1, boxTrg.P1 ), sHighXHighY = new GSegment( box.P2, boxTrg.P2 ), sCentroid = new GSegment( gp, gpTrg );

			if( Math.Abs( area - areaTrg ) <= toleranceSurface &&
				Math.Abs( gArea.Perimeter - this.Perimeter ) <= tolerancePerimeter &&
				Math.Abs( sLowXLowY.Length() ) <= toleranceDistance &&
				Math.Abs( sHighXHighY.Length() ) <= toleranceDistance &&
				Math.Abs( sCentroid.Length() ) <= toleranceDistance )
				return true;

			return false;
		}

		/// <summary>
		/// True if every ring of b lies inside the band of width d around the boundary of a
		/// </summary>
		private static bool IsWithinBoundaryBand( GArea a, GArea b, double d )
		{
			//Generate a boundary for a
			GAreaCollection inner = PolyBoolOp.Buffer( a, d, false );
			GAreaCollection outer = PolyBoolOp.Buffer( a, d * -1, false );

			GAreaCollection macla = PolyBoolOp.Difference( inner, outer, false );

			foreach( GLine gl in b )
			{
				//Seek for an intersect with the ga boundary
				GArea ga = null;

				// Each ring of b is matched to the single band piece that holds its first point.
				// Every later point must fall in that same piece.
				foreach( GArea gaMacla in macla )
					if( gaMacla.Contains( gl[0] ) )
					{
						ga = gaMacla;
						break;
					}

				if( ga == null )//The GLine could not be intersected
					return false;

				// The last point is skipped because the loop stops at Count - 1; on a closed ring
				// that point repeats the first, which was already tested.
				for( int i = 1; i < gl.Count - 1; i++ )
					if( !ga.Contains( gl[i] ) )
						return false;
			}

			return true;
		}

		/// <summary>
		/// This method ensures STORAGE PRECISION
		/// </summary>
		/// <remarks>
		/// Every ring is rounded. Inner rings with less than 6 points and a SurfaceGeometryNoUtmTransform
		/// between 0 and 20 square measures are removed.
		/// </remarks>
		public void RoundInternal()
		{
			// The loop runs backwards so that RemoveAt does not shift the rings still to be
			// visited. The outer ring at index 0 is always kept.
			for( int i = Count - 1; i >= 0; i-- )
			{
				this[i].RoundInternal();

				// Only inner rings are dropped, and only when they have fewer than 6 points and a
				// non-negative surface under 20. A ring whose surface is negative is kept whatever
				// its size.
				if( i > 0 )
					if( this[i].Count < 6 )
						if( this[i].SurfaceGeometryNoUtmTransform >= 0 )
							if( this[i].SurfaceGeometryNoUtmTransform < 20 )
								RemoveAt( i );
			}
		}

		/// <summary>
		/// <para>Obsolete.</para>
		/// <para>This method ensure coherence between memory values and values stored in database</para>
		/// </summary>
		[ Obsolete( "Este método está obsoleto. Debería llamar a RoundInternal, que tiene en cuenta la precision de almacenamiento" ) ]
		public void Round()
		{
			RoundInternal();
		}

		public byte[] Pack()
		{
			MemoryStream mem = new MemoryStream();
			BinaryWriter bw = new BinaryWriter( mem );

			// The header is the storage precision, or -1 when compression is off, followed by the
			// geometry type and then the rings. UnPack reads back the same fields in the same
			// order.
			if( GLine.Compress )
				bw.Write( Utils.EncodeInt( (int) ( Params.GeometryStoragePrecision ) ) );
			else
				bw.Write( Utils.EncodeInt( -1 ) );

			bw.Write( Utils.EncodeInt( (int) ( this.Type ) ) );
			this.Pack( bw );
			// The stream is closed before ToArray is called; MemoryStream.ToArray still returns
			// the data after Close.
			bw.Close();
			mem.Close();

			return mem.ToArray();
		}

		public byte[] InternalPack( int inputSRID, int outputSRID )
		{
			if( inputSRID == outputSRID )
			{
				return Pack();
			}
			else
			{
				GArea transformed = Transformations.Transformations.ChangeSRID( this, inputSRID, outputSRID );
				return transformed.Pack();
			}
		}

		/// <summary>
		/// Calculates if a GIS feature overlaps this.
		/// </summary>
		/// <param name="ig">
		/// The query GIS feature.
		/// </param>
		/// <returns>True if overlap.</returns>
		public bool Overlaps( IGeometry ig )
		{
			if( ig is GArea )
				return Overlaps( (GArea) ig );
			else if( ig is GLine )
				return Overlaps( (GLine) ig );
			else
				return Overlaps( (XPoint) ig );
		}

		/// <summary>
		/// Calculates if a XBox overlaps this.
		/// </summary>
		/// <param name="gb">
		/// The query box.
		/// </param>
		/// <returns>True if overlap.</returns>
		public bool Overlaps( XBox gb )
		{
			XBox b = Box;
			if( gb.Contains( b ) )
				return true;

			if( !b.Overlaps( gb ) )
				return false;

			if( Contains( gb.Center ) )
				return true;
			if( Contains( gb.P1 ) )
				return true;
			if( Contains( gb.P2 ) )
				return true;
			if( Contains( gb.PA ) )
				return true;
			if( Contains( gb.PB ) )
				return true;

			return BorderOverlaps( gb );
		}

		/// <summary>
		/// Calculates if a XBox overlaps this GArea border.
		/// </summary>
		/// <param name="gb">The box to compare with this border GArea.</param>
		/// <returns></returns>
		public bool BorderOverlaps( XBox gb )
		{
			foreach( GLine l in this )
				if( l.Overlaps( gb ) )
					return true;

			return false;
		}

		//Lógica de GIS Entity

		/// <summary>
		/// Gets a copy of this area;
		/// </summary>
		/// <returns>An GArea item</returns>
		/// <remarks>
		/// <para>Notice that this method makes a deep clone, no shared references exist</para>
		/// </remarks>
		public IGeometry Clone()
		{
			GArea ga = new GArea();

			for( int i = 0; i < Count; i++ )
				ga.Add( this[i].Clone() );

			return ga;
		}

		/// <summary>
		/// Forces a duplicate of the shape of an item
		/// </summary>
		/// <param name="ig"></param>
		/// <remarks>
		/// <para>This method is intended to set a new object without creating references</para>
		/// </remarks>
		public void SetShape( IGeometry ig )
		{
			// A shape that is not a GArea turns into null, and reading its Count throws after this
			// area has already been cleared.
			GArea ga = ig as GArea;

			this.Clear();
			for( int i = 0; i < ga.Count; i++ )
				this.Add( ga[i].Clone() );
		}

		/// <summary>
		/// This method calculates the distance from a point to this area. If the point is inside the area, the method return 0.
		/// </summary>
		/// <param name="gp">Point to check distance</param>
		/// <returns>Distance of point</returns>
		public double Distance( XPoint gp )
		{
			double d = Distance2( gp );

			return Math.Sqrt( d );
		}

		/// <summary>
		/// This method calculates the SQUARED distance from a point to this area. If the point is inside the area, the method return 0.
		/// </summary>
		/// <param name="gp">Point to check squared distance</param>
		/// <returns>Squared distance of point</returns>
		public double Distance2( XPoint gp )
		{
			// A point inside the area has distance 0. Otherwise the nearest ring decides the
			// distance.
			if( Contains( gp ) )
				return 0;

			double min = double.MaxValue;
			foreach( IGeometry item in this )
			{
				double d = item.Distance2( gp );

				if( d < min )
					min = d;
			}

			return min;
		}

		public static implicit operator GRing[]( GArea a )
		{
			GRing[] gr = new GRing[a.List.Count];
			a.InnerList.CopyTo( gr );
			return gr;
		}

		/// <summary>
		/// The simplified centroid is the center of the bigger empty segment of the area, at the very center point of the bounding box
		/// on the Y coordinate. If the conditions are not met (no empty segment or the segment is outside the area), the first edge coordinate is
		/// returned as a centroid value
		/// </summary>
		/// <returns>A simplified representation of the centroid</returns>
		public XPoint Centroid
		{
			get
			{
				if( Count == 0 )
					throw new Exception( string.Format( "GArea transformando en Centroid no puede obtener punto centroide de overlay vacio con gi:{0} y gm:{1}", oid.ToString(), lyrId.ToString() ) );

				XBox box = this.Box;

				// The cutter is a horizontal line through the middle of the box in Y. Its
				// crossings with the ring edges are sorted by X, and each gap between neighbours
				// whose midpoint lies inside is a candidate. The widest such gap wins. For
				// example, crossings at X = 0, 4, 6 and 10 give gaps 0–4 and 6–10; if both
				// midpoints (2 and 8) are inside, the first one found is kept because the test is
				// strict.
				double y = ( box.Y1 + box.Y2 ) / 2;
				XPoint p1 = new XPoint( box.X1, y );
				XPoint p2 = new XPoint( box.X2, y );
				GSegment cutter = new GSegment( p1, p2 );

				//Points where the cutter intersects this area
				//The key for this sorted list is the X coordinate of the intersect point
				//The value is an XPoint
				SortedList distConocidas = new SortedList();

				//Iterate over this area's rings
				GRing ring;
				for( int i = 0; i < Count; i++ )
				{
					ring = this[i];
					for( int j = 1; j < ring.Count; j++ )
					{
						GSegment flecha = new GSegment( ring[j - 1], ring[j] );

						GSegment gs = cutter.Intersect( flecha );
						// Only crossings at a single point are kept, since a null P1 means the
						// result is not an overlapping segment. A crossing that lands on a
						// repeated X is added once, because the list is keyed by X.
						if( gs != null && gs.P1 == null )
						{
							//The segment must be intersected at one point
							if( distConocidas[gs.P0.X] == null )
								distConocidas.Add( gs.P0.X, gs.P0 );
						}
					}
				}

				//Get the biggest segment inside the area
				double dist = 0;
				XPoint c = null;
				IList xps = distConocidas.GetValueList();

				for( int i = 1; i < xps.Count; i++ )
				{
					//Test center for one segment
					XPoint px = (XPoint) xps[i - 1], py = (XPoint) xps[i];

					double x = ( px.X + py.X ) / 2;
					XPoint t = new XPoint( x, y );

					//Test a segment
					if( Contains( t ) )
					{
						//Get the distance
						double d = py.X - px.X;

						if( d > dist )
						{
							dist = d;
							c = t;
						}
					}
				}

				// When no gap midpoint lies inside the area, the first vertex of the outer ring is
				// returned and the case is logged.
				if( c == null )
				{
					c = this[0][0];
					string str = "GArea simplified centroid returns a bad candidate point. Is topologically Valid?: gi" + Oid + " gm" + LyrId;
					AppInfo.Log( str );
				}

				return c;
			}
		}

		/// <summary>
		/// Returns the superficial area occupied by the current GIS entity
		/// </summary>
		public double Surface
		{
			get
			{
				double surf = 0;

				foreach( GRing g in this )
					surf += g.Surface;

				return surf;
			}
		}

		/// <summary>
		/// Returns the surface area of the current area.
		/// </summary>
		/// <remarks>
		/// For a topologically correct area, this value must have always the same sign.
		/// </remarks>
		public double SurfaceGeometryNoUtmTransform
		{
			get
			{
				double surf = 0;

				foreach( GRing r in this )
					surf += r.SurfaceGeometryNoUtmTransform;

				return surf;
			}
		}

		public double SurfaceZonePredefined( short huso )
		{
			double surf = 0;

			foreach( GRing g in this )
				surf += g.SurfaceZonePredefined( huso );

			return surf;
		}

		/// <summary>
		/// This methods returns the calculated gravity center of the GArea. It takes
		/// into account the surface weight.
		/// </summary>
		public GravityCenterData GravityCenterData
		{
			get
			{
				double weightedSurface = 0, x = 0, y = 0;

				foreach( GRing g in this )
				{
					// Rings with 3 points or fewer are skipped. If nothing is summed, the division
					// below is 0/0 and both coordinates become NaN.
					if( g.Count > 3 )
					{
						GravityCenterData gcd = g.GravityCenterData;

						weightedSurface += gcd.Surface;
						x += gcd.GravityCenterPoint.X * gcd.Surface;
						y += gcd.GravityCenterPoint.Y * gcd.Surface;
					}
				}

				GravityCenterData s;
				s.Surface = weightedSurface;
				// Each ring's centroid is weighted by its own surface. For example, a ring of
				// surface 4 centred at (1,1) and one of surface -1 centred at (1,2) give a weight
				// of 3 and a Y of (4 - 2) / 3, about 0.67.
				s.GravityCenterPoint = new XPoint( x / weightedSurface, y / weightedSurface );

				return s;
			}
		}

		/// <summary>
		/// Returns the gravity center data of the outer polygonal chain
		/// </summary>
		public GravityCenterData GravityCenterExternalRing
		{
			get
			{
				return this[0].GravityCenterData;
			}
		}

		/// <summary>
		/// Returns the perimeter of the current GIS feature in GIS units
		/// </summary>
		public double Perimeter
		{
			get
			{
				double perim = 0;

				foreach( GRing g in this )
					perim += g.Perimeter;

				return perim;
			}
		}

		/// <summary>
		/// Returns the perimeter of the current GIS feature in GIS units. This value is calculated without
		/// any coordinate transformation.
		/// </summary>
		public double PerimeterNoUtmTransform
		{
			get
			{
				double perim = 0;

				foreach( GRing g in this )
					perim += g.PerimeterNoUtmTransfrom;

				return perim;
			}
		}

		public bool HasLoops()
		{
			foreach( GRing g in this )
				if( g.HasLoops() )
					return true;

			return false;
		}

		/// <summary>
		/// Serialize a GIS feature from binary data.
		/// </summary>
		/// <param name="buf">The byte array that represents the compressed data object.</param>
		/// <returns>The area reconstructed</returns>
		public static GArea UnPack( byte[] buf )
		{
			GArea ret = new GArea();

			int p = 0;
			int cp = 0;
			GeometryStoragePrecision cm;

			try
			{
				// The first field is the precision code, and the second (the type) is read but not
				// checked. The count that follows sets how many rings are read.
				cp = Utils.DecodeInt( buf, ref p );
				cm = (GeometryStoragePrecision) cp;
			}
			catch
			{
				throw new Exception( string.Format( "GArea - Unpack -  Codificación incorrecta de Precisión:{0}", cp ) );
			}
			int gt = Utils.DecodeInt( buf, ref p );
			int count = Utils.DecodeInt( buf, ref p );

			for( int i = 0; i < count; i++ )
			{
				GRing g = new GRing();
				g.ReadPacked( buf, ref p, cm );
				ret.Add( g );
			}

			return ret;
		}

		/// <summary>
		/// Serialize a GIS feature from binary data.
		/// </summary>
		/// <param name="buf">The byte array that represents the compressed data object.</param>
		/// <param name="inputSRID">The coordinate system projection code of the byte[] data.</param>
		/// <param name="outputSRID">The new coordinate system projection code of the byte[] data.</param>
		/// <returns>The area reconstructed</returns>
		public static GArea InternalUnPack( byte[] buf, int inputSRID, int outputSRID )
		{
			GArea ret = UnPack( buf );

			if( inputSRID != outputSRID )
			{
				ret = Transformations.Transformations.ChangeSRID( ret, inputSRID, outputSRID );
			}

			return ret;
		}

		/// <summary>
		/// Determines if a point is one of the vertex (also called points) of this area
		/// </summary>
		/// <param name="p">An XPoint</param>
		/// <returns></returns>
		public bool IsThisPointAVertex( XPoint p )
		{
			for( int i = 0; i < this.Count; i++ )
			{
				GRing g = this[i];
				for( int j = 0; j < g.Count; j++ )
					if( g[j].Equals( p ) )
						return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if an area has the segment passsed as argument
		/// </summary>
		/// <param name="seg">An GSegment</param>
		/// <returns>True/False</returns>
		public bool HasThisSegment( GSegment seg )
		{
			for( int i = 0; i < this.Count; i++ )
			{
				GRing g = this[i];
				// The loop stops at Count - 1, so the edge from the second-to-last point to the
				// closing point is compared as well.
				for( int j = 0; j < g.Count - 1; j++ )
				{
					GSegment mySeg = new GSegment( g[j], g[j + 1] );
					if( seg.Equals( mySeg ) )
						return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Method that removes duplicated points from each ring
		/// </summary>
		/// <returns></returns>
		public GAreaCollection Limpiar()
		{
			GArea loop = new GArea();
			
			for( int i = 0; i < this.Count; i++ )
			{
				// Points closer than 0.005 are merged. If the outer ring ends up with 3 points or
				// fewer, parsing stops and the result is empty. A hole that degenerates is just
				// left out.
				GRing r = new GRing( this[i].DropDuplicatePoints( 0.005 ) );
				r.DropDuplicateSegment( r );
				if( r.Count > 3 )
					loop.Add( r );
				else if( i == 0 ) // El primero determina la existencia o no de un loop
					break;
			}

			return new GAreaCollection( loop );
		}//Limpiar

		/// <summary>
		/// Method that converts all rings in the area into "standard geo" type
		/// </summary>
		/// <returns></returns>
		public IGeometry AsStandardGeo()
		{
			GArea loop = new GArea();

			for( int i = 0; i < this.Count; i++ )
				loop.Add( this[i].AsStandardGeo() );

			return loop;
		}

		/// <summary>
		/// Method that converts all area rings into "Dinanet geo" type
		/// </summary>
		/// <returns></returns>
		public IGeometry AsDinanetGeo()
		{
			GArea area = new GArea();

			for( int i = 0; i < this.Count; i++ )
				area.Add( this[i].AsDinanetGeo() );

			return area;
		}

		/// <summary>
		/// Returns a geo text representation of the current area
		/// </summary>
		/// <returns></returns>
		public string AsWkt()
		{
			// A fixed "." decimal separator keeps the text independent of the current culture.
			NumberFormatInfo ncGeodesic = new NumberFormatInfo();
			ncGeodesic.NumberDecimalSeparator = ".";

			//Precalculate capacity based on heuristic values
			int capacity = 40;
			// The capacity guess allows about 15 characters per outer-ring point, capped at 50000;
			// small rings start at 40. This only sizes the buffer, so the text produced is the
			// same either way.
			if( Count > 0 )
				if( this[0].Count > 30 )
				{
					capacity = this[0].Count * 15;
					if( capacity > 50000 )
						capacity = 50000;
				}

			//Format
			StringBuilder sb = new StringBuilder( capacity );
			sb.Append( "POLYGON(" );
			for( int i = 0; i < this.Count; i++ )
			{
				if( i > 0 )
					sb.Append( "," );
				sb.Append( "(" );

				for( int j = 0; j < this[i].Count; j++ )
				{
					if( j > 0 )
						sb.Append( "," );

					sb.Append( this[i][j].X.ToString( ncGeodesic ) );
					sb.Append( " " );
					sb.Append( this[i][j].Y.ToString( ncGeodesic ) );
				}

				sb.Append( ")" );
			}
			sb.Append( ")" );

			return sb.ToString();
		}

		/// <summary>
		/// Checks if a geometry is wider than a value expressed in meters
		/// </summary>
		/// <param name="anchoMetros">The reference distance</param>
		/// <returns>Checks if a geometry is wider than the argument in meters.</returns>
		public bool IsWiderThan( double anchoMetros )
		{
			short huso = UtmProjector.GetInstance().GetUtmZone( Box );
			GArea utmArea = ToUtm( this, huso );

			// The area is shrunk inward by half the width. If anything survives, some part of it
			// is wider than anchoMetros. For example, with a width of 10 m the buffer moves each
			// side in by 5 m.
			double desp = anchoMetros * -0.5;
			GAreaCollection buffered = PolyBoolOp.Buffer( utmArea, desp, false );

			if( buffered.Count > 0 )
				return true;
			else
				return false;
		}

		/// <summary>
		/// Geo to UTM
		/// </summary>
		private static GArea ToUtm( GArea ar, short huso )
		{
			GArea utmArea = new GArea();
			UtmProjector up = UtmProjector.GetInstance();

			foreach( GRing g in ar )
			{
				XPoint[] utmPoints = up.GeoToUtm( (GLine) g, huso );
				GRing utmRing = new GRing( utmPoints );

				utmArea.Add( utmRing );
			}

			return utmArea;
		}

		/// <summary>
		/// Returns the wellknown text representation in ED50
		/// </summary>
		/// <param name="huso">The UTM zone related with the coordinate system used</param>
		/// <returns>The area in well known text representation</returns>
		public string AsTextED50FromDatabaseSRID( short huso )
		{
			StringBuilder str = new StringBuilder();

			AppendTextED50( str, huso );//AREA

			return str.ToString();
		}

		/// <summary>
		/// Returns the wellknown text representation in ED50
		/// </summary>
		/// <returns>The area in well known text representation</returns>
		public string AsTextDoublePrecisionED50FromDatabaseSRID()
		{
			StringBuilder str = new StringBuilder();

			AppendTextDoublePrecision( str );//AREA

			return str.ToString();
		}

		/// <summary>
		/// Reads the feature from its ED50 text representation
		/// </summary>
		/// <param name="str">The string representation of the feature</param>
		/// <param name="huso">The UTM zone related with the coordinate system used</param>
		public void FromTextED50ToDatabaseSRID( string str, short huso )
		{
			string[] sa = str.Split( ';' );
			int p = 0;

			ParseEd50Rings( ref p, sa, huso );//AREA
		}

		/// <summary>
		/// Reads the feature from its double precision text representation
		/// </summary>
		/// <param name="str">The string representation of the feature</param>
		public void FromTextDoublePrecision( string str )
		{
			string[] sa = str.Split( ';' );
			int p = 0;

			ParseDoublePrecisionRings( ref p, sa );//AREA
		}

		/// <summary>
		/// This method returns true if the geometry contains the point that is passed as reference
		/// </summary>
		/// <param name="gp">The XPoint reference point</param>
		public bool Contains( XPoint gp )
		{
			// this[0] is read with no check on Count, so calling this on an area with no rings
			// fails instead of returning false.
			int n = Count;
			GRing g = this[0];

			if( !g.Contains( gp ) )
				return false;

			// A point that lies inside any hole is outside the area, even though it is inside the
			// outer ring.
			for( int i = 1; i < n; i++ )
				if( this[i].Contains( gp ) )
					return false;

			return true;
		}

		/// <summary>
		/// Determines if a GArea is contained inside the current area. This method could give ambiguous results for disjoint areas
		/// </summary>
		/// <param name="ga">The GArea that could be inside this.</param>
		/// <returns>True when contains</returns>
		public bool Contains( GArea ga )
		{
			// The containment test holds when subtracting this area from ga leaves nothing.
			return PolyBoolOp.Difference( ga, this ).Count == 0;
		}

		/// <summary>
		/// This method checks intersection with a GArea object
		/// </summary>
		/// <param name="ga">GArea to check</param>
		/// <returns>True when intersects</returns>
		public bool Overlaps( GArea ga )
		{
			return !PolyBoolOp.Disjoint( this, ga );
		}

		/// <summary>
		/// This method checks intersection with a GLine object
		/// </summary>
		/// <param name="gl">GLine to check</param>
		/// <returns>True when intersects</returns>
		public bool Overlaps( GLine gl )
		{
			GArea ga = gl.ToGArea();
			return Overlaps( ga );
		}

		/// <summary>
		/// This method checks containance with a XPoint object
		/// </summary>
		/// <param name="gp">XPoint to check</param>
		/// <returns>True when contains</returns>
		public bool Overlaps( XPoint gp )
		{
			return Contains( gp );
		}

		public void Pack( BinaryWriter bw )
		{
			bw.Write( Utils.EncodeInt( this.Count ) );

			foreach( GRing g in this )
				g.Pack( bw );
		}

		/// <summary>
		/// Static constructor that creates an area based on a regular circumference
		/// </summary>
		/// <param name="trf">The UTMBox can be access to the zone used to calculate distance and direction from center</param>
		/// <param name="center">Center of the circumference</param>
		/// <param name="radius">Radious of the circumference (meters)</param>
		/// <param name="points">Number of points for the outer ring (the area will be polygonal)</param>
		/// <returns></returns>
		public static GArea CreateCircumference( Transformation trf, XPoint center, double radius, int points )
		{
			GRing cf = new GRing();

			// Dividing by points fails when points is 0: the angle becomes infinite and every
			// coordinate becomes NaN.
			double ang = ( Math.PI * 2 ) / points;
			short hu = trf.UtmBox.Zone;

			// Points run from i = points down to 0, which closes the ring because angle 0 and
			// angle 2π meet at the same place. Going down also makes the ring clockwise in the UTM
			// plane before it is converted to geographic coordinates.
			for( int i = points; i >= 0; i-- )
			{
				//Por trigonometría elemental
				double x = center.X + ( radius * Math.Cos( i * ang ) );
				double y = center.Y + ( radius * Math.Sin( i * ang ) );
				int idx = cf.Add( trf.UtmToGeo( new XPoint( x, y ), hu ) );
			}

			GArea ga = new GArea();
			int j = ga.Add( cf );
			return ga;
		}

		public override string ToString()
		{
			System.Text.StringBuilder z = new System.Text.StringBuilder();

			z.AppendFormat( "AREA" );

			for( int i = 0; i < this.Count; i++ )
			{
				z.AppendFormat( "  {0}:", i );
				z.Append( this[i].ToString() );

				//No problem for huge features
				if( z.ToString().Length > 1024 )
				{
					z.Append( "[[SHORTED]]" );
					break;
				}

				z.Append( "\n" );
			}

			return z.ToString();
		}

		private void AppendTextED50( StringBuilder z, short huso )
		{
			z.Append( this.Count.ToString() + ";" );

			foreach( GRing g in this )
				g.AppendTextED50( z, huso );
		}

		//Methods that are part of model

		/// <summary>
		/// Subtrae elementos de una cadena que representan el área
		/// </summary>
		/// <param name="baseIndex">Indicador de posición dentro de items</param>
		/// <param name="items">Elementos que representan el área</param>
		/// <param name="huso">Zona UTM a la que están definidas las coordenadas del polígono</param>
		/// <remarks>Forma parte del modelo (para uso de desarrollador)</remarks>
		internal void ParseEd50Rings( ref int baseIndex, string[] items, short huso )
		{
			// The first item is the ring count. baseIndex is passed by reference, so each ring
			// parser moves past the items it consumes.
			int nRings = int.Parse( items[baseIndex++] );
			for( int i = 0; i < nRings; i++ )
			{
				GRing r = new GRing();
				r.FromTextED50ToDatabaseSRID( ref baseIndex, items, huso );
				// Each parsed ring is closed, so the text form does not have to repeat the first
				// point at the end.
				r.CloseRing();
				int j = this.Add( r );
			}
		}

		/// <summary>
		/// Subtrae elementos de una cadena que representan el área
		/// </summary>
		/// <param name="baseIndex">Indicador de posición dentro de items</param>
		/// <param name="items">Elementos que representan el área</param>
		/// <remarks>Forma parte del modelo (para uso de desarrollador)</remarks>
		internal void ParseDoublePrecisionRings( ref int baseIndex, string[] items )
		{
			int nRings = int.Parse( items[baseIndex++] );
			for( int i = 0; i < nRings; i++ )
			{
				GRing r = new GRing();
				r.FromTextDoublePrecisionED50ToDatabaseSRID( ref baseIndex, items );
				r.CloseRing();
				int j = this.Add( r );
			}
		}

		private void AppendTextDoublePrecision( StringBuilder z )
		{
			z.Append( this.Count.ToString() + ";" );

			foreach( GRing g in this )
				g.AppendTextDoublePrecision( z );
		}

		/// <summary>
		/// Orders by descending SurfaceGeometryNoUtmTransform: the other area's surface is compared
		/// against this one, so larger areas sort first.
		/// </summary>
		int IComparable<GArea>.CompareTo( GArea other )
		{
			double val = other.SurfaceGeometryNoUtmTransform;
			return val.CompareTo( this.SurfaceGeometryNoUtmTransform );
		}
	}
}
