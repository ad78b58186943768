using System;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.SqlServer.Types;
using System.Collections.Generic;

namespace Bratetia.Geometry
{

	/// <summary>
	/// Lista de XPoint
	/// </summary>
	/// 
	[Serializable]
	public class XPointCollection : System.Collections.CollectionBase
	{
		public XPointCollection()
		{
		}
	
		public XPointCollection(XPointCollection value)
		{
			this.AddRange(value);
		}		
		public XPointCollection(XPoint[] value)
		{
			this.AddRange(value);
		}		

		public XPoint this[int index] 
		{
			get { return (XPoint) this.List[index]; }
			set { this.List[index] = value;}
		}

		/// <summary>
		/// XBox en el interior del cual están todos los puntos
		/// </summary>
		public XBox Box 
		{
			get 
			{
				// An empty collection gives a zero box at the origin, not an empty box, so it can
				// be mixed up with real data at 0,0.
				if (this.Count==0) return new XBox(0, 0, 0, 0);
				XBox box = new XBox(this[0]);
				for (int i = 1; i < this.Count; i++) box.ExtendToPoint(this[i]);
				return box;
			}
		}

		public int Add(XPoint value)
		{
			return this.List.Add(value);
		}

		public void AddRange(XPoint[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
			  this.Add(value[i]);
			}
		}

		public void AddRange(XPointCollection value)
		{            
		    for (int i = 0; i < value.Count; i++)
				{
					this.Add(value[i]);
				}
		}

		public bool Contains(XPoint value)
		{
			return this.List.Contains(value);
		}

		public void CopyTo(XPoint[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(XPoint value)
		{
			return this.List.IndexOf(value);
		}

		public void Insert(int index, XPoint value)
		{
			this.List.Insert(index, value);
		}

		public void Remove(XPoint value)
		{
			this.List.Remove(value);
		}

		public override bool Equals(object obj)
		{
			XPointCollection xpc = obj as XPointCollection;
			if (xpc == null) return false;
			if (xpc.Count != this.Count) return false;
			for (int i = 0; i < this.Count; i++) if (!this[i].Equals(xpc[i])) return false;
			return true;
		}
	}

	/// <summary>
	/// Representa la geometría de una línea.
	/// </summary>
	/// 
	public class GLine : XPointCollection, IGeometry, IIndexable
	{
		#region Campos
        
			public GType Type { get { return GType.Liner; } }
			private DataRow row;
			private long oid;
			private long pk;
			private long lyrid;

		#endregion
		#region Constructores
			/// <summary>
			/// Inicia un nuevo objeto GLine
			/// </summary>
			public GLine():base()
			{
			}
		
			public GLine(XPoint[] pts):base(pts)
			{
			}

			/// <summary>
				/// Inicia un nuevo objeto GLine
				/// </summary>
				public GLine(GLine l):base((XPointCollection)l)
				{
				}
			
			public GLine(XPointCollection  l):base(l)
			{
			}
		#endregion
		#region Propiedades
			
			private static bool comprimirSiempre = true;
			/// <summary>
			/// Indica si se debe guardar comprimida la geometría.
			/// De manera predeterminada es verdadero.
			/// </summary>
			public static bool Compress { get { return comprimirSiempre; } set { comprimirSiempre = value; } }
						
			public long LyrId
			{
				get
				{
					return lyrid;
				}
				set
				{
					lyrid = value;
				}
			}
			/// <summary>
			/// Identificador del objeto
			/// </summary>
			public long Oid
			{
				get
				{
					return oid;
				}
				set
				{
					oid=value;
					if (Row!=null)
					{
						// The row is written only when the value changed, so setting the same id
						// does not mark the row as modified.
						if (Row["OID"]==System.DBNull.Value || System.Convert.ToInt64(Row["OID"])!=oid)
								Row["OID"]=oid;
					}
				}
			}
			/// <summary>
			/// Clave primaria del objeto
			/// </summary>
			public long PK
			{
				get
				{
					return pk;
				}
				set
				{
					pk=value;
					if (Row!=null)
					{
						if (Row["PK"]==System.DBNull.Value || System.Convert.ToInt64(Row["PK"])!=PK)
							Row["PK"]=pk;
					}

				}
			}

			/// <summary>
			/// Registro que originó el objeto
			/// </summary>
			[WriteObject(false)]
			public DataRow Row
			{
				get
				{
					return row;
				}
				set
				{
					row=value;
				}
			}

			/// <summary>
			/// Coordenada x del origen
			/// </summary>
			public double X1
			{
				get
				{
					return Box.X1;
				}
			}

			/// <summary>
			/// Coordenada x del fin
			/// </summary>
			public double X2
			{
				get
				{
					return Box.X2;
				}
			}

			/// <summary>
			/// Coordenada y del origen
			/// </summary>
			public double Y1
			{
				get
				{
					return Box.Y1;
				}
			}

			/// <summary>
			/// Coordenada y del fin
			/// </summary>
			public double Y2
			{
				get
				{
					return Box.Y2;
				}
			}

			
			/// <summary>
			/// Devuelve el punto intermedio de la linea
			/// </summary>
			public XPoint Centroid 
			{
				get
				{
					// Returns the middle point by index, not by length; for 4 points that is index
					// 2. An empty line gives null.
					if (this.Count>0)
						return this[this.Count/2];

					return null;
				}
			}

		#endregion 
		#region Métodos 
			/// <summary>
			/// Devuelve true si la línea y la indicada son iguales, False en caso contrario.
			/// </summary>
			public bool Equals(IGeometry pIn)
			{
				// Only the type is checked before the cast, so another Liner type that is not a
				// GLine throws here.
				if (pIn.Type!= GType.Liner) return false;

				GLine gl = (GLine) pIn;
				if (this.Count!=gl.Count) return false;
				for (int i=0;i<gl.Count;i++)
					if (!gl[i].Equals(this[i]))
						return false;

				return true;
			}

			/// <summary>
			/// Devuelve true si la línea y la indicada son iguales,
			/// teniendo en cuenta una tolerancia
			/// </summary>
			public bool Equals(IGeometry pIn,  double tolerance, ToleranceUnits toleranceUnits)
			{
				if (pIn.Type!= GType.Liner) return false;			

				// Containment is tested both ways, because g2 can lie inside g1's buffer while g1
				// runs much further than g2.
				if(toleranceUnits == ToleranceUnits.OriginalUnits)
				{
					bool bContenida1 = EqualsOrigUnits( (GLine)pIn, this, tolerance);
					if(!bContenida1)
						return bContenida1;
					else
					{
						return EqualsOrigUnits( this, (GLine)pIn, tolerance);
					}
				}
				else
				{
					// The UTM zone comes from this line's box and both lines are projected into
					// it, so the tolerance is measured in meters in the same zone.
					UtmProjector proj = UtmProjector.GetInstance();
					short zona = proj.GetUtmZone(this.Box);
					
					//convertir en utm 
					GLine gltemp = new GLine(proj.GeoToUtm( (GLine)pIn, zona));			
					GLine gltemp1 = new GLine(proj.GeoToUtm(this, zona));
		
					return (EqualsOrigUnits( gltemp, gltemp1, tolerance) && EqualsOrigUnits( gltemp1, gltemp, tolerance) );
				}
			}

			/// <summary>
			/// Devuelve true si la línea y la indicada son iguales,
			/// teniendo en cuenta una tolerancia
			/// </summary>
			[Obsolete("Este método está obsoleto, use en su lugar la sobrecarga con toleranceUnits")]
			public bool Equals(IGeometry pIn, double tolerance)
			{
				return Equals(pIn, tolerance, ToleranceUnits.UtmMeters);
			}

			/// <summary>
			/// Devuelve true si la línea y la indicada son iguales,
			/// teniendo en cuenta una tolerancia
			/// </summary>
			[Obsolete("Este método está obsoleto, use en su lugar el método Equals con toleranceUnits")]
			public bool EqualsUtm(IGeometry pIn, double tolerance)
			{
				return Equals(pIn, tolerance, ToleranceUnits.UtmMeters);
			}

			/// <summary>
			/// Checks that every point of g2 lies in the one buffer piece around g1 that holds g2's
			/// first point; the loop then tests every remaining point, the last one included.
			/// </summary>
			private static bool EqualsOrigUnits(GLine g1, GLine g2, double d)
			{
                GAreaCollection gAC = PolyBoolOp.Buffer(g1, d, false);
				GArea gact = null;

				foreach(GArea g in gAC)
				{
					if(g.Contains(g2[0]))
					{
						gact = g;
						break;
					}
				}

				if(gact == null)
					return false;
				else
				{
					//ahora coprobamos que está dentro los demás puntos
					for(int i = 1; i < g2.Count; i++)
					{
						if(!gact.Contains(g2[i]))
							return false;
					}

					return true;
				}
			}
		#endregion 
			#region Métodos específicos
            #region Pack
			/// <summary>
			/// Este método empaqueta el objeto en su representación interna. 
			/// </summary>
			/// <returns></returns>
			public byte[] Pack()
			{
				/* Formato
				 *   4 bytes   Es una marca que nos indica si está comprimida y su precisión. Cuando se guarda sin comprimir vale -1
				 *   4 bytes   Es una marca para poder diferenciar entre Liner(2), Polygon(3) o punto(1)
				 *   
				 *   ... Esta parte sigue el formato del método Pack(BinaryWriter)
				 *   4 bytes   Número de puntos n
				 *   CoordenadasX CoordenadasY para cada uno de los puntos
				*/
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				// The first mark tells UnPack how to read the points: the storage precision when
				// compressed, or -1 when raw doubles follow.
				if (Compress)
					bw.Write(Utils.EncodeInt((int)Params.GeometryStoragePrecision));
				else
					bw.Write(Utils.EncodeInt(-1));
				// The type mark is written for the reader but UnPack skips it, so a GLine blob is
				// not checked against its type.
				bw.Write(Utils.EncodeInt((int)this.Type));
				this.Pack(bw);
				bw.Close();
				ms.Close();
				return ms.ToArray();
			}

			/// <summary>
			/// Utilizado exclusivamente por la librería. Empaqueta en una columna, teniendo en cuenta
			/// los SRID. Debería haber entrado a través del sobrecargado del operador de cast
			/// </summary>
			public byte[] InternalPack(int inputSRID, int outputSRID)
			{
				if (inputSRID == outputSRID)
					return this.Pack();
				GLine g = Transformations.Transformations.ChangeSRID(this, inputSRID, outputSRID);
				return g.Pack();
			}
			#endregion
	
			/// <summary>
			/// Comprueba si esta geometria y la que se le pasa como argumento se intersectan.
			/// </summary>
			/// <param name="ig">La geometria</param>
			/// <returns></returns>
			public bool Overlaps(IGeometry ig)
			{
				if (ig is GArea) return Overlaps((GArea) ig);
					else if (ig is GLine) return Overlaps((GLine) ig);
						else return Overlaps((XPoint) ig);
			}


			// Compruebo si la Polilinea se intersecta con la XBox
			/// <summary>
			/// Comprueba si esta geometria se intersecta con el rectángulo que se le pasa
			/// como argumento.
			/// </summary>
			/// <param name="gb">El rectángulo</param>
			/// <returns></returns>
			public bool Overlaps(XBox gb)
			{
			    XPoint P1, P2;
    
				// Each segment is first tested against the box cheaply, and only then against the
				// four box edges; a segment lying fully inside the box meets no edge, so its ends
				// are tested against the box first.
				for (int i=1;i<this.Count;i++)
				{
					P1 = this[i-1];
					P2 = this[i];
					GSegment glin = new GSegment(P2, P1);
					if (glin.Overlaps(gb))
					{
						if (gb.Contains(P1) || gb.Contains(P2)) return true;
						GSegment[] lineas = new GSegment[4];
						lineas[0] = new GSegment(gb.P1, gb.PA);
						lineas[1] = new GSegment(gb.PA, gb.P2);
						lineas[2] = new GSegment(gb.P2, gb.PB);
						lineas[3] = new GSegment(gb.PB, gb.P1);

						for (int j=0;j<lineas.Length;j++)
						{
							GSegment seg = lineas[j];
							if (seg.Intersect(glin) != null) return true;
						}
					}
				}
				return false;
			}
    
			/// <summary>
			/// Duplica este objeto
			/// </summary>
			public IGeometry Clone()
			{
				GLine g = new GLine();
				for (int i=0;i<this.Count;i++)
				{
					g.Add(this[i].Clone());
				}
				return g;
			}

			/// <summary>
			/// Establece las entidades que componen la geometria a partir de otra geometria.
			/// </summary>
			/// <param name="ig"></param>

			public void SetShape(IGeometry ig)
			{
				// A non-GLine argument gives null and throws after the points have already been
				// cleared.
				GLine gl = ig as GLine;
				this.Clear();
				for (int i=0;i<gl.Count;i++)
					this.Add(gl[i].Clone());
			}
			#endregion
		#region Distancias
			/// <summary>
			/// Calcula la distancia entre este objeto y el punto indicado
			/// </summary>
			public double Distance(XPoint gp)
			{
				double d = Distance2(gp);
				return System.Math.Sqrt(d);
			}
		
			/// <summary>
			/// Calcula la distancia al cuadrado entre este objeto y el punto indicado
			/// </summary>
			public double Distance2(XPoint gp)
			{
				double d;
				double dmin=double.MaxValue;
				// An empty line returns double.MaxValue, and Distance then returns its square
				// root.
				foreach(XPoint pn in this)
				{
					d =  pn.Distance2(gp);
					if (d<dmin) dmin=d;
				}
				return dmin;
			}
		#endregion
		#region Cosas relacionadas con ogc

			public string AsWkt()
			{
				// The decimal separator is fixed to a dot so the WKT is the same whatever the
				// current culture.
				System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
				nfi.NumberDecimalSeparator = ".";
				String apertura = "LINESTRING(";
				String cierre = ")";
				for (int i=0;i<this.Count;i++)	
					if (i==this.Count-1)
						apertura += this[i].X.ToString(nfi) + " " +  this[i].Y.ToString(nfi);
					else
						apertura += this[i].X.ToString(nfi) + " " +  this[i].Y.ToString(nfi) + ",";
					
				return apertura + cierre;
			}
		#endregion
		#region operaciones con líneas
	
			/// <summary>
			/// Calcula la longitud de este objeto
			/// </summary>
			public double Perimeter
			{
				get
				{
					UtmProjector proj = UtmProjector.GetInstance();
					short zone = proj.GetUtmZone(this.Box);
					// Length is measured after projecting to UTM, so geographic points give
					// meters; PerimeterNoUtmTransfrom sums in the stored units.
					XPoint[] xp_temp = proj.GeoToUtm(this, zone); 
	

					double d=0;
					for (int i=1;i<xp_temp.Length;i++)
						d += System.Math.Sqrt(System.Math.Pow(xp_temp[i].X-xp_temp[i-1].X,2) + System.Math.Pow(xp_temp[i].Y-xp_temp[i-1].Y,2) );
                    
					return d;
				}
			}

			public double PerimeterNoUtmTransfrom
			{
				get
				{

					double d=0;
					for (int i=1;i<Count;i++)
            
						d += System.Math.Sqrt(System.Math.Pow(this[i].X-this[i-1].X,2) + System.Math.Pow(this[i].Y-this[i-1].Y,2) );
                    
					return d;
				}
			}
	
			public static implicit operator XPoint[](GLine l)
			{
				// Copies references into a new array; the points themselves are shared with the
				// line.
				XPoint[] pts = new XPoint[l.InnerList.Count];
				l.List.CopyTo(pts, 0);
				return pts;
			}

			/// <summary>
			/// Desplaza g,  pp unidades
			/// </summary>
			public static GLine operator +(GLine g, XPoint pp)
			{
				GLine l = new GLine();
				foreach(XPoint p in g)
				{
					l.Add(new XPoint(p.X+pp.X, p.Y+pp.Y));
				}
				return l;
			}
      
			public static GLine operator -(GLine g, XPoint pp)
			{
				GLine l = new GLine();
				foreach(XPoint p in g)
				{
					l.Add(new XPoint(p.X-pp.X, p.Y-pp.Y));
				}
				return l;
			}

		#endregion
		#region Transformar coordenadas entre dinanet y nuestro sistema transversal/utm
			public IGeometry AsDinanetGeo()
			{
				GLine gl = new GLine();
				for (int i=0;i<this.Count;i++)			
					gl.Add(this[i].AsDinanetGeo());
			
				return gl;
			}
			public IGeometry AsStandardGeo()
			{
				GLine gl = new GLine();
				for (int i=0;i<this.Count;i++)			
					gl.Add(this[i].AsStandardGeo());
			
				return gl;
			}
		#endregion
		#region Operaciones para validar loops
			/// <summary>
			/// Comprueba que la línea es válida. Lanza una excepción en caso contrario
			/// </summary>
			public void AssertValid()
			{
				AssertValid(null);
			}

			/// <summary>
			/// Comprueba que la línea es válida. Lanza una excepción en caso contrario
			/// </summary>
			public void AssertValid(XBox xb)
			{
				// Any line must have two points; only rings are checked for crossing.
				if (Count < 2) 
					throw new ApplicationException("La línea no contiene los suficientes puntos");
                
				if (this is GRing)
				{					
					if (HasLoops(xb))
						throw new ApplicationException("La línea se cruza a sí misma.");
				}
			}

			/// <summary>
			/// Determina si la línea se cruza a sí misma
			/// </summary>
			public bool HasLoops()
			{
				return HasLoops(null);
			}
			/// <summary>
			/// Determina si la línea se cruza a sí misma
			/// </summary>
			public bool HasLoops(XBox xb)
			{
				// Fewer than four points cannot make a closed shape that crosses itself, so the
				// SQL conversion is skipped.
				if (Count < 4)
					return false;

				// Convertimos la geometria en sqlGeometry
				GArea ga = new GArea(this);
				SqlGeometry sqlGeometry = PolyBoolOp.GAreaToSqlGeometry(ga);

				// Comprobamos si es nula
				if (sqlGeometry.STIsEmpty())
					return false;

				// Comprobamos si tiene mas de un geometria en su interior
				return (int)sqlGeometry.STNumGeometries() > 1;
			}

			public XPointCollection LoopPoints()
			{
				return LoopPoints(null);
			}
			public XPointCollection LoopPoints(XBox xb)
			{
				GRing gr = new GRing(this);
				int count = gr.Count;
				// The ring is closed by adding a copy of the first point when the ends differ,
				// since the area conversion needs a closed ring.
				if (!gr[0].Equals(gr[count-1]))
				{
					gr.Add(new XPoint(gr[0]));
					count++;
				}
				GRing[] grc = {gr}; 
				GArea ga = new GArea(grc);
				SqlGeometry sqlGeometry = PolyBoolOp.GAreaToSqlGeometry(ga);
				if (sqlGeometry.STIsEmpty() || sqlGeometry.STNumGeometries() <= 1)
					return new XPointCollection();
				XPoint[] xp = getLoopPoints_internal(xb, sqlGeometry);
				if (xp == null)
					return new XPointCollection();
				return new XPointCollection(xp);
			}

			private static XPoint[] getLoopPoints_internal(XBox registrationBox, SqlGeometry sqlGeometry)
			{
				// Comprueba que hay al menos dos geometrias
				GAreaCollection gAC = PolyBoolOp.SqlGeometryToGAreaCollection("", sqlGeometry, false);
				if (gAC.Count < 2)
					return null;

				List<HashSet<XPoint>> xPointList = new List<HashSet<XPoint>>();
				foreach (GArea ga in gAC)
				{
					HashSet<XPoint> a = getLoopPoints_ga(ga);
					xPointList.Add(a);
				}

				// Busca los puntos comunes entre cada par de geometrias
				HashSet<XPoint> points = new HashSet<XPoint>();
				// A point shared by two of the parts is where the line crosses itself; each pair
				// is tested once, so n parts give n(n-1)/2 checks.
				for (int i = 0; i < xPointList.Count; i++)
				{
					for (int j = i + 1; j < xPointList.Count; j++)
					{
						checkLoopsForGeoEntities(xPointList[i], xPointList[j], registrationBox, points);
					}
				}

				XPoint[] xp = new XPoint[points.Count];
				points.CopyTo(xp);
				return xp;
			}

			private static void checkLoopsForGeoEntities(HashSet<XPoint> points1, HashSet<XPoint> points2, XBox registrationBox, HashSet<XPoint> loopPoints)
			{
				// HashSet.Overlaps is a quick test for any shared point before looking at each
				// one.
				if(!points1.Overlaps(points2))
					return;

				foreach (XPoint xp1 in points1)
				{
					if (points2.Contains(xp1))
						if(registrationBox == null || registrationBox.Contains(xp1))
							loopPoints.Add(xp1);
				}
			}

			private static HashSet<XPoint> getLoopPoints_ga(GArea ga)
			{
				HashSet<XPoint> points = new HashSet<XPoint>();
				foreach (GRing gR in ga)
				{
					foreach (XPoint xp in gR)
					{
						points.Add(xp);
					}
				}
				return points;
			}
			private void addPointIfExists(XPointCollection xpc, XPoint xp)
			{
				if(!xpc.Contains(xp))
					xpc.Add(xp);
			}
		#endregion
			#region Métodos para líneas

			/// <summary>
			/// Invierte la línea.
			/// </summary>
			public void Reverse()
			{
				this.InnerList.Reverse();
			}
		
			/// <summary>
			/// Desempaqueta una línea a partir del array de byte guardado en la base de datos
			/// </summary>
			public static GLine UnPack(byte[] buf)
			{
				int i = 0;
				int v = 0;
				GeometryStoragePrecision g;
				try
				{
					// A value that is not a valid GeometryStoragePrecision name does not throw on
					// the cast; the catch only covers DecodeInt failing on a short or bad buffer.
					v = Utils.DecodeInt(buf, ref i);
					g = (GeometryStoragePrecision) v;
				}
				catch
				{
					throw new Exception(string.Format("Había una marca para GeometryStoragePrecision no válida ({0})", v));
				}

				// Ignoramos el GType
				Utils.DecodeInt(buf, ref i);

				GLine g2 = new GLine();
				g2.ReadPacked(buf, ref i, g);
				return g2;
			}

			/// <summary>
			/// Utilizado exclusivamente por la librería. Hace la inversa de InternalPack. 
			/// </summary>
			public static GLine InternalUnPack(byte[] buf, int inputSRID, int outputSRID)
			{
				GLine g = GLine.UnPack(buf);
				if (inputSRID != outputSRID)
					g = Transformations.Transformations.ChangeSRID(g, inputSRID, outputSRID);

				return g;
			} 

		/// <summary>
		/// Devuelve la línea como texto ED50 en el huso indicado: el número de puntos y cada uno de ellos.
		/// </summary>
		/// <param name="huso">Huso de destino</param>
		public string AsTextED50FromDatabaseSRID(short huso)
		{
			StringBuilder sb = new StringBuilder();
			AppendTextED50(sb, huso);
			return sb.ToString();
		}
		/// <summary>
		/// Añade a la línea los puntos leídos de un texto ED50 en el huso indicado:
		/// el número de puntos y cada uno de ellos.
		/// </summary>
		/// <param name="str">Cadena a convertir</param>
		/// <param name="huso">Huso de origen</param>
		public void FromTextED50ToDatabaseSRID(string str, short huso)
		{
			string[] items = str.Split(';');
			int i = 0; // Inicializamos el iterador para los puntos
			FromTextED50ToDatabaseSRID(ref i, items, huso);
		}
		public void FromTextED50ToDatabaseSRID(ref int i, string[] items, short huso)
		{
			// The text is the point count, then each point's fields, all split on ';'; i is shared
			// so several geometries can be read one after another.
			int n = int.Parse(items[i++]); // Numero de puntos
			for (int j = 0; j < n; j++)
			{
				XPoint p = XPoint.FromTextED50ToDatabaseSRID(ref i, items, huso);
				this.Add(p);
			}
		}

		public void FromTextDoublePrecisionED50ToDatabaseSRID(string str)
		{
			string[] items = str.Split(';');
			int i = 0; // Inicializamos el iterador para los puntos
			FromTextDoublePrecisionED50ToDatabaseSRID(ref i, items);
		}
	
   
		public void FromTextDoublePrecisionED50ToDatabaseSRID(ref int i, string[] items)
		{
			int n = int.Parse(items[i++]); // Numero de puntos
			for (int j = 0; j < n; j++)
			{
				XPoint p = XPoint.FromTextDoublePrecisionWithoutChangeSRID(ref i, items);
				this.Add(p);
			}
		}
			#endregion
		#region Pack, UnPack
			internal void ReadPacked(byte[] buf, ref int i, GeometryStoragePrecision geometryStoragePrecision)
			{
				// El número de puntos de la geometria
				int numpts = Utils.DecodeInt(buf, ref i);

				// Se crean los puntos
				int n = numpts;
				// Capacity is set up front so a large line does not grow the list repeatedly while
				// points are added one by one.
				this.InnerList.Capacity = n;
			
			

				switch(geometryStoragePrecision)
				{
					// Uncompressed points are read as two doubles each, so the reader is
					// positioned at i and i is moved past the last point afterwards; the caller
					// relies on i pointing just after this geometry.
					case GeometryStoragePrecision.Uncompressed:

						// Leer la geometria sin comprimir
						// 16 bytes por punto.

						MemoryStream ms;
						ms = new MemoryStream(buf);
						BinaryReader br = new BinaryReader(ms);
						br.BaseStream.Position = i;
                        
						for (int m=0;m<n;m++)
						{
							double x = br.ReadDouble();
							double y = br.ReadDouble();
							Add(new XPoint(x,y));
						}
						i = (int) br.BaseStream.Position;
						ms.Close();
						break;
					case GeometryStoragePrecision.Full:    // Se lee la geometria comprimida
					case GeometryStoragePrecision.Simple:
						UnpackBitInternal(buf, ref i, n, geometryStoragePrecision);
						break;
					// An unknown precision mark leaves the line empty and does not advance i past
					// the point data.
					default:
						break;
				}
			}

			/// <summary>
			/// La gemetría se guarda comprimida en X, Y: el primer punto completo y el resto
			/// como diferencias con el punto anterior
			/// </summary>
			/// <param name="a"></param>
			/// <param name="b"></param>
			/// <param name="n"></param>
			/// <param name="geometryStoragePrecision"> </param>
			private void UnpackBitInternal(byte[] a, ref int b, int n, GeometryStoragePrecision geometryStoragePrecision)
			{
				// The first point is stored absolute; every following point is a delta added to
				// the point before it, so one corrupt delta shifts all later points.
				XPoint x = XPoint.ReadPoint(a, ref b, geometryStoragePrecision);
				Add(x);
				for (int i = 1; i < n; i++)
				{
					XPoint x2 = XPoint.ReadPoint(a, ref b, geometryStoragePrecision);
					x = new XPoint(this[i - 1].X + x2.X, this[i - 1].Y + x2.Y);
					// Each rebuilt point is rounded again so summing deltas does not build up
					// floating error, for example 10.00 + 0.01 + 0.01 staying 10.02.
					x.RoundToPrecision(geometryStoragePrecision);
					Add(x);
				}
				// Rings are closed by copying the first point over the last, so any delta error is
				// not left as a gap between the ends.
				if (this is GRing)    // Ultimo punto igual a primero en un GRing
				{
					this[n-1].X = this[0].X;
					this[n-1].Y = this[0].Y;
				}
			}
			#endregion
		#region Operaciones geométricas

			/// <summary>
			/// Elimina los puntos duplicados, la linea en sí queda modificada
			/// </summary>
			/// <param name="tol"></param>
			public void DropOwnDuplicatePoints(double tol)
			{
				GLine line = DropDuplicatePoints(tol);
				// When nothing was dropped the line is left as it is, and no list is rebuilt.
				if(line.Count == Count)
					return;
				Clear();
				AddRange((XPointCollection)line);
			}

			/// <summary>
			/// Elimina los puntos de la línea que tienen distancias inferiores a una tolerancia
			/// Se trata de una operación completa de "simplificación", dejando los puntos que nos interesan.
			/// Creemos que es poco habitual que lo necesitemos en nuestra aplicación, así que se ha optado por desarrollar una función más sencilla,
			/// que da resultados más rápidamente y que se limita a eliminar los puntos muy próximos
			/// </summary>
			/// <param name="tol">La tolerancia en metros.</param>
			public GLine DropDuplicatePoints(double tol)
			{
				// Tolerance is squared once so it can be compared with squared distances without
				// square roots.
				tol = tol * tol;
				GLine ret = new GLine();

				int n = this.Count;
				int curr = 0;

				XPoint lastPoint = null;
					
				if(this.Count > 1)
					lastPoint = this[this.Count -1];

				// Introducimos el primer punto
				ret.Add(this[0]);

				// Añdimos el resto de puntos que nos faltan
				for (int i = 1; i < n; i++)
				{
					// Each point is compared with the last point kept, not with the one just
					// before it, so a slow drift of small steps still leaves a point once it
					// passes the tolerance.
					if (!(this[i].Distance2(this[curr]) < tol))
					{
						ret.Add(this[i]);
						curr = i;
					}
				}

				// Comprueba si por si es un loop
				if (curr < n-1)
				{
					// Si tiene mas de un punto y no es inválido
					if((n > 1) && !(this[n - 1].Equals(this[n - 2])))
						ret.Add(this[n - 1]);
				}


				// The original end is added once more if it is not already last, so closed lines
				// keep their closing point.
				if(lastPoint != null)
				{
					if(ret.Count > 1)
					{
						if(!lastPoint.Equals(ret[ret.Count - 1]))
							ret.Add(lastPoint);
					}
				}


				return ret;
			}
			/// <summary>
			/// Pasado como parametro puntero a objeto tipo GLine (serian las lineas que componen el figura)
			/// se encarga de eliminar las posibles salidas/entradas de las lineas en si mismas, son puntos repetidos seguidos en la 
			/// secuencia de puntos que componen cada linea
			/// al ser las lineas que componen las figuras estas no pueden tener puntos repetidos seguidos ya que 
			/// una figura se crea a partir de la union exclusivamente de los puntos inicial y final de cada linea;
			/// </summary>
			/// <param name="line"> como parámetro se pasa puntero a objeto tipo GLine (linea que recorre vértices de un polígono)</param>
			public void DropDuplicateSegment(GLine line)
			{
				bool bCodigoRepetido;
				do
				{
					bCodigoRepetido = false;
					//barrido por puntos de la línea, obligatorio que queden por lo menos tres puntos
					//cuando se van eliminando puntos y se acceden por indice (i+2) debemos controlar que quede más de un punto más
					//sino habrá problemas en el borrado de segmentos en los extremos (punto inicial y final de la secuencia con barrido circular)
					for (int i = 0; (i < line.Count - 2); i++)
					{
						if (line[i].Equals(line[i + 2]))
						{						//existe una salida repetida
							if(line.Count > 3)
							{
								// The point at i + 2 is removed first and then the one at i + 1,
								// both from line.
								line.RemoveAt(i + 2);
								line.RemoveAt(i + 1);
								bCodigoRepetido = true;
								//salgo del bucle for para volver a barrer toda la línea
								break;
							}
						}
					}//end for

					//control por barrido circular
					if(line.Count > 4)
					{
						if(line[line.Count - 2].Equals(line[1]))
						{				//en estas circunstancias también existe una repetición de segmento
							line.RemoveAt(line.Count - 1); //se dejaría dos veces el punto [line.Count - 2]
							line.RemoveAt(0);
							bCodigoRepetido = true;
						}
					}//end if

					if(bCodigoRepetido)
					{
						//quitar puntos inmediatamente antes
						//limpieza de puntos repetidos, pueden quedarse si algún vértice se queda en la linia que une vértice borrado y sgte
						for(int j = line.Count - 2; (j >= 0) ; j--)
						{
							if(line[j].Equals(line[j + 1]))
							{
								line.RemoveAt(j);
							}
						}
					}
				}while(bCodigoRepetido);//end do
			}

			//funcion que comprueba si un punto (tipo XPoint) es un vértice (no tiene porque, signfica que coinciden coordenas) 
			//de cualquier poligono (objeto GLine)
			public bool IsThisPointAVertex(XPoint p)
			{
				for(int i = 0; i < Count; i++)
				{
					if (this[i].Equals(p))
					{
						return true;
					}
				}//end for
				return false;
			}

			/// <summary>
			/// Ejecuta el algoritmo de simplificación de lineas para eliminar puntos
			/// </summary>
			public void Simplify(double tol)
			{
				// Duplicates are removed first so the split step never measures from a segment
				// with equal ends; an empty line throws when the ends are marked.
				GLine ln = DropDuplicatePoints(tol);
				int n = ln.Count;
				bool[] mantien = new bool[n];
				// Both ends are always kept; Procesar marks only the inner points that must stay.
				mantien[0] = mantien[n - 1] = true;
				Procesar(tol, ln, 0, n - 1, mantien);
				Clear();
				for (int i = 0; i < n; i++)
				{
					if (mantien[i])
					{
						Add(ln[i]);
					}
				}
			}

            /// <summary>
            /// Trataremos de eliminar los puntos de una linea que invaden parte del espacio interior de un vértice vecino o que estan muy próximos a un vértice (y generalmente "falsos", fruto de un error de precisión en el cálculo).
            /// </summary>
            /// <param name="tol"></param>
            public void DropOverlappedPoints(double tol)
			{
				double ttol = tol * tol;
				for(int i = 1; (i < Count); )
				{
					// At i == 1 the second point is compared with the first; it is removed unless
					// only two remain, so a line is never reduced below two points.
					if (i == 1)
					{
						//punto inicial
						if(this[i].Distance2(this[i - 1]) < ttol)
						{
							if(Count <= 2)
							{
								break;
							}
							else
							{
								RemoveAt(1);
								// Setting i to 0 makes the i++ at the end of the loop restart at 1
								// with the new second point.
								i = 0;
							}
						}//end if
					}
					else
					{
						GSegment segm = new GSegment(this[i - 2], this[i - 1]);
						// The cheap box test around the point comes before the exact distance to
						// the previous segment.
						if (segm.Overlaps(new XBox(this[i],  tol)) )
						{
							if (segm.Distance2(this[i]) < ttol)
							{									
								// The middle point i - 1 is removed and i goes back two steps so
								// the new neighbours are checked again.
								RemoveAt(i - 1);
								i -= 2;
								if(i < 0 )
								{
									i = 0;
								}
							}//end if
						}//end if
					}//end if
					i++;
				}//end for 
			}//end DropOverlappedPoints


			/// <summary>
			/// Esta función redondea los puntos de la geometrías saltándose el redondeo de la precisión de 
			/// almacenamiento.
			/// </summary>
			public void RoundInternal()
			{
				for (int i = 0; i < Count; i++)
				{
					this[i].RoundInternal();
				}
			}

			/// <summary>
			/// Redondea los puntos de la geometría. Equivale a RoundInternal
			/// </summary>
			[Obsolete("Este método está obsoleto. Debería llamar a RoundInternal, que tiene en cuenta la precision de almacenamiento")]
			public void Round()
			{
				RoundInternal();
			}
			#endregion
			#region Funciones de overlaps
				public bool Overlaps(GArea ga)
				{
					return ga.Overlaps(this.Box);
				}
				public bool Overlaps(GLine gl)
				{
					GArea ga = this.ToGArea();
					return ga.Overlaps(gl);
				}
				public bool Overlaps(XPoint gp)
				{
					GArea ga = this.ToGArea();
					return ga.Overlaps(gp);
				}
			#endregion
			#region Métodos Especiales UNCOMPRESSED
				/// <summary>
				/// Convierte una Línea en un área. Esto será lo que llamaremos el camino recorrido.
				/// </summary>
				/// <returns></returns>
				public GArea ToGArea()
				{
					// The line is reversed, copied, reversed back and appended, so the ring goes
					// out and back along the same path; this is briefly changed while it runs.
					this.Reverse();
					GRing gr = new GRing(this);
					this.Reverse();
					gr.AddRange((XPointCollection)this);
					GRing[] gs = {gr};
					return new GArea(gs);
				}
			#endregion
		#region Métodos para líneas
			/// <summary>
			/// Empaqueta el objeto a un stream para guardarlo en la base de datos.
			/// </summary>
			/// <returns></returns>
			public void Pack(BinaryWriter bw)
			{
				int n = this.Count;
				bw.Write(Utils.EncodeInt(n));				
				// Writing a ring changes its own last point to match the first, so Pack has a side
				// effect on this object.
				if (this is GRing)   // ultimo punto igual a primero
				{
					this[n-1].X = this[0].X;
					this[n-1].Y = this[0].Y;
				}
				// Compress is static, so it affects every GLine packed in the process, and it must
				// match the mark written by Pack() or UnPack will read the wrong layout.
				if (Compress)
					PackBitsInternal(bw, Params.GeometryStoragePrecision);
				else
				{
					for (int i = 0; i < n; i++)
					{
						bw.Write(this[i].X);
						bw.Write(this[i].Y);
					}
				}
			}

			/// <summary>
			/// GEOMETRIA_COMPRIMIDA
			/// La gemetría se guarda comprimida en X, Y: el primer punto completo y el resto
			/// como diferencias con el punto anterior
			/// </summary>
			/// <param name="a"></param>
			private void PackBitsInternal(BinaryWriter a, GeometryStoragePrecision geometryStoragePrecision)
			{
				double x;
				double y;
				int n = this.Count;

				XPoint lastPoint = new XPoint();

				int i;
				if(geometryStoragePrecision == GeometryStoragePrecision.Simple)
					i = 0;
				else if(geometryStoragePrecision == GeometryStoragePrecision.Full)
					i = 2;
				else
					throw new Exception("Se quiere guardar una geometría y la precisión no está definida como Full o Simple (Enumeración GeometryStoragePrecision)");

				// The rounding digits match the precision: Simple rounds to whole units (0
				// digits), Full to 2 digits; any other value throws before anything is written.
				XPoint pP = new XPoint(System.Math.Round(this[0].X, i), System.Math.Round(this[0].Y, i));
				pP.PackWithPrecision(a, geometryStoragePrecision);
				for (int m = 1; m < n; m++)
				{
					// System.Math.Round(this[m].X,i), en lugar de this[m].X, para 
					// que no guarde como deltas valores con más decimales que la precisión
					x = System.Math.Round(this[m].X, i);
					y = System.Math.Round(this[m].Y, i);
					lastPoint.X = x - pP.X;
					lastPoint.Y = y - pP.Y;
					lastPoint.PackWithPrecision(a, geometryStoragePrecision);
					// pP keeps the rounded previous point, not the original, which keeps rounding
					// error from adding up along the line.
					pP.X = x;
					pP.Y = y;
				}
			}

			/// <summary>
			/// Devuelve un String que representa al objeto
			/// </summary>
			public override string ToString()
			{

				//Nota: imprimimos solo una parte de la linea, ya que dependiendo de los
				//puntos de la linea puede ocupar muchisimo tiempo.
				StringBuilder sb;
				sb = new StringBuilder();
				sb.AppendFormat("Hay {0} puntos en la geometría", Count);
				// Both branches add nearly the same note; the output is cut off at about 1024
				// characters so long lines stay fast to print.
				if(Count > 1 && this[0].Equals(this[this.Count - 1]))
				{
					sb.Append(".(No están incluidos el primero y el último de la geometría)");
				}
				else
					sb.Append(".(No están incluidos el primero y y el último de la geometría)");
               
				for (int i = 0; i < Count; i++)
				{
					sb.Append(this[i].ToString());
					sb.Append(" ");
					// Building the whole string on every point costs more as the text grows, but
					// stops at the limit.
					if(sb.ToString().Length > 1024)
					{
						sb.Append(" ... ");
						break;
					}
				}
			    return sb.ToString();
			}

			
			/// <summary>
			/// Añade el número de puntos y cada uno de ellos como texto ED50 en el huso indicado.
			/// </summary>
			/// <param name="sb">Destino del texto</param>
			/// <param name="huso">Huso de destino</param>
			internal void AppendTextED50(StringBuilder sb, short huso)
			{
				sb.Append(this.Count.ToString() + ";");
				foreach (XPoint xp in this)
				{
					xp.AsTextED50FromDatabaseSRID(sb, huso);
				}
			}
			// No realiza la conversion de srid
			internal void AppendTextDoublePrecision(StringBuilder sb)
			{
				sb.Append(this.Count.ToString() + ";");
				foreach (XPoint xp in this)
				{
					xp.AsTextDoublePrecisionWithoutChangeSRID(sb);
				}
			}
			#endregion
		#region MetodosPrivadosDeGLine
			/// <summary>
			/// Este método recursivo se encarga de simplificar las líneas, manteniendo 
			/// los puntos cuya distancia a su línea de referencia (la línea que une el primer y el último punto de referencia) 
			/// supere el umbral que se le paso como parámetro (double tol)
			/// </summary>
			/// <param name="tol"></param>
			/// <param name="puntos"></param>
			/// <param name="n1"></param>
			/// <param name="n2"></param>
			/// <param name="mantiene"></param>
			private void Procesar(double tol, GLine puntos, int n1, int n2, bool[] mantiene)
			{
				// Two neighbouring indices have no point between them, which ends the recursion.
				if (n2 <= n1 + 1)
				{
					return;
				}
				int nmax = n1;
				double dmax = 0;
				double tol2 = tol * tol;
				GSegment l = new GSegment( puntos[n1], puntos[n2]);
			    
				for (int i = n1 + 1; i < n2; i++)
				{
					double d = l.Distance2(puntos[i]);
					if (d > dmax)
					{
						nmax = i;
						dmax = d;
					}
				}
				// The farthest point is kept only when it lies more than tol from the chord; then
				// both halves are split again at it.
				if (dmax > tol2)
				{
					mantiene[nmax] = true;
					Procesar(tol, puntos, n1, nmax, mantiene);
					Procesar(tol, puntos, nmax, n2, mantiene);
				}
			}

		#endregion

		#region class
		private class IndexedSegment: GSegment
		{
			private int startIndex;
			private int endIndex;
			public IndexedSegment(XPoint a, XPoint b, int start, int end):base(a,b)
			{
				startIndex=start;
				endIndex=end;
			}
			public int StartIndex
			{
				get{ return startIndex;}
			}

			public int EndIndex
			{
				get{ return endIndex;}
			}
		}
#endregion class

	}

	public class XpointAssociateAreas
	{
		public XpointAssociateAreas()
		{
		}						
	}

	/// <summary>
	/// Representa la información de una etiqueta.
	/// </summary>
	public class GLabel
	{
		private int alfa;
		private int justification;

		private XPoint p1 = new XPoint(0, 0);
		private XPoint p2 = new XPoint(0, 0);
		public GLabel()
		{}

		/// <summary>
		/// Punto inicial de la etiqueta
		/// </summary>
		public XPoint P1
		{get{return p1;} set{p1=value;}}

		public XPoint P2
		{get{return p2;} set{p2=value;}}
    
		public int Alfa
		{
			get{ return alfa;}
			set{alfa=value;}
		}
    
		public int Justification
		{
			get{return justification;}
			set{justification=value;}
		}

		public byte[] Pack()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			P1.Pack(bw);
			// P2 is stored as an offset from P1, as the line points are.
			XPoint mPuntoMenosUno = new XPoint(P2.X-P1.X, P2.Y-P1.Y);
			mPuntoMenosUno.Pack(bw);
			bw.Write(Utils.EncodeInt(Alfa));
			bw.Write(Utils.EncodeInt(Justification));
			bw.Close();
			ms.Close();
			return ms.ToArray();
		}
		public static GLabel UnPack(byte[] buf)
		{
			GLabel ani = new GLabel();
			int i = 0;
			// Coordinates are read back as integers, so any fractional part P1.Pack wrote cannot
			// come back unless the two formats match; Pack and UnPack must agree on the point
			// layout.
			double x = Utils.DecodeInt(buf, ref i);
			double y = Utils.DecodeInt(buf, ref i);
			ani.P1 = new XPoint(x,y);
			x = Utils.DecodeInt(buf, ref i);
			y = Utils.DecodeInt(buf, ref i);
			XPoint g = new XPoint(x,y);
			ani.P2 = new XPoint(ani.P1.X + g.X, ani.P1.Y + g.Y);
			ani.Alfa = Utils.DecodeInt(buf, ref i);
			ani.Justification = Utils.DecodeInt(buf, ref i);
			return ani;
		}
	}
}
