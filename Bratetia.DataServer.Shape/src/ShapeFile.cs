namespace Bratetia.DataServer.Shape{
	using System;
	using System.IO;
	using System.Data;
    using System.Collections.Generic;
    using static Bratetia.Data.GenericDataProvider;
    using Bratetia.Data;
    using Bratetia.Data.DataUtils;
    using Bratetia.Geometry;
    using System.Collections;
    using Bratetia.Globalization;
    using Microsoft.SqlServer.Types;
    using Bratetia.Geometry.Transformations;
    using Bratetia.CoordinateSystem;

	/// <summary>
	/// Clase que contiene los metodos que lee y organiza 
	/// los datos correspondientes a un fichero dbf
	/// </summary>
	
	public class ShapeFile {

        /// <summary>
        /// Tipos de elemento de un fichero shape
        /// </summary>
        private enum EntidadTipoCapa
        {
            Nulo = 0,
            Punto = 1,
            Linea = 3,
            Area = 5,
            PuntoM = 11,
            LineaM = 13,
            AreaM = 15
        }

        /// <summary>
        /// Tipos de elemento de una capa
        /// </summary>
        private enum TipoCapa : byte
        {
            Punto = 1,
            Linea = 2,
            Area = 3
        }

		public ShapeFile(){
		}

        internal static long DamePk(string filename)
        {
            return Bratetia.Data.GenericDataProvider.dnPkManager.GetNext(filename, 1);
            
        }

        internal static long DameOid(string filename)
        {
            return Bratetia.Data.GenericDataProvider.dnOidManager.GetNext(filename, 1);
        }

        /// <summary>
        /// Devuelve la caja englobante de un fichero Shapefile
        /// </summary>
		/// <param name="filename">Nombre del fichero shape a leer</param>
		/// <returns></returns>
		internal static double[] DameCajaUtm( string filename)
		{
			// Values are in the file's own coordinates, in the order Xmin, Ymin, Xmax, Ymax.
			double[] cajaUtm = new double[4];

            FileStream fsShp = null;
            FileStream fsShx = null;
            
			BinaryReader brShp = null;

			
			fsShp = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			brShp = new BinaryReader(fsShp);
            fsShx = new FileStream(fsShp.Name.ToLower().Replace(".shp", ".shx"), FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader brShx = new BinaryReader(fsShx);
			//Vamos a la posicion de la caja envolvente
			
            fsShp.Seek(32, SeekOrigin.Begin);
			brShp.ReadInt32();

            fsShp.Seek(36, SeekOrigin.Begin);
            cajaUtm[0] = brShp.ReadDouble();
			
            fsShp.Seek(44, SeekOrigin.Begin);
            cajaUtm[1] = brShp.ReadDouble();

            fsShp.Seek(52, SeekOrigin.Begin);
            cajaUtm[2] = brShp.ReadDouble();

            fsShp.Seek(60, SeekOrigin.Begin);
            cajaUtm[3] = brShp.ReadDouble();
			
			//Cerramos los ficheros
			if (brShp != null)
				brShp.Close();

			if (fsShp != null) 
				fsShp.Close();

			if (brShx != null)
				brShx.Close();

			if (fsShx != null)
				fsShx.Close();

			return cajaUtm;
		}
        /// <summary>
        /// Devuelve la caja de un fichero
        /// </summary>
        /// <param name="filename">Nombre del fichero shape a leer</param>
        /// <param name="sridOrigen">Id del sistema de proyección del fichero</param>
        /// <param name="sridDestino">Id del sistema de proyección definido en la capa</param>
        /// <returns></returns>
        internal static int[] DameCajaFich(string filename,int sridOrigen, int sridDestino)
        {
            int[] cajaFich = new int[4];
            double[] cajaUtm = new double[4];

            cajaUtm = ShapeFile.DameCajaUtm(filename);
            double dfinalX1 = 0;
            double dfinalX2 = 0;
            double dfinalY1 = 0;
            double dfinalY2 = 0;

            // Both corners go through the change of system separately, so the result is the
            // transformed corners, not a box re-fitted around the transformed extent.
            Utils.ChangeSRID(cajaUtm[0], cajaUtm[1], ref dfinalX1, ref dfinalY1, sridOrigen, sridDestino);
            Utils.ChangeSRID(cajaUtm[2], cajaUtm[3], ref dfinalX2, ref dfinalY2, sridOrigen, sridDestino);

            // Convert.ToInt32 rounds to nearest, halves to even: 2.5 becomes 2 and 3.5 becomes 4.
            cajaFich[0] = Convert.ToInt32(dfinalX1);
            cajaFich[1] = Convert.ToInt32(dfinalY1);
            cajaFich[2] = Convert.ToInt32(dfinalX2);
            cajaFich[3] = Convert.ToInt32(dfinalY2);

            return cajaFich;
        }
		/// <summary>
        /// Lee los datos de un shape y los devuelve como un datatable
		/// </summary>
		/// <param name="filename">fichero .shp a leer</param>
		/// <param name="dtDbf">datatable a devolver</param>
		/// <param name="nombreTabla">nombre de la tabla con la que se cargará el dataset. Debe coincidir con el nombre de la capa</param> 
        /// <param name="sridOrigen">Sistema de proyección del fichero</param>
        /// <param name="leerGeometrias">Si es true se anaden al datatable las geometrias. Este valor se a true para shapes pequeños pero debe ser false para los que son grandes</param>
            /// <param name="sridDestino">Sistema de proyección de destino</param>
            /// <returns>Tipo de elemento de la capa 1-punto,2-linea,3-area</returns>
		public static int LeeFichero(string filename, ref DataTable dtDbf, int sridOrigen, string nombreTabla, bool leerGeometrias, int sridDestino){
            
            int Longitud;
            int Length = 0;
            int ShapeType = 0;
			int numElemto;  
            Dbf dbf;
            
            //Abrimos el fichero shp
			FileStream fsShp = null;
            FileStream fsShx =null;
            BinaryReader brShp = null;
            BinaryReader brShx = null;
			double[] Box = new double[4];
			byte[] longSave = new byte[4];
			byte[] lon = new byte[4];
            
            // Comprobamos si el fichero existe, si no, lanzamos excepción.
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
            {
                throw new FileNotFoundException("El fichero indicado no existe",filename); //FileNotFoundException
            }

            try
            {
                //Abrimos los ficheros
                OpenFileShp(filename, ref fsShp,ref brShp);
            }
            catch
            {
                throw new Exception("Error al abrir el fichero indicado:" + filename);
            }
            
            string fshx = fsShp.Name.ToLower().Replace(".shp", ".shx");
            OpenFileShx(fsShp, ref fsShx, ref brShx, fshx);
			// OpenFileShx left the .shp stream at byte 32, where the header stores the file's
			// shape type as a little-endian int.
			ShapeType = brShp.ReadInt32();

            // The files are closed before the type check so an unsupported type does not leave
            // them open; they are reopened below for the record loop.
            CloseFilesShpAndShx(fsShp, fsShx, brShp, brShx);

            // Only point, line and polygon types, plain or with M, are accepted; anything else is
            // rejected before the dbf is touched.
            if (ShapeTypeIsInCorrect(ShapeType))
	        {
	            throw new System.TypeLoadException("No se puede generar el fichero de índices para un shape de tipo "+ShapeType);
	        }

            // Acceso al fichero dbf del shape 
            try
            {
                dbf = AbrirDBf(filename.ToLower().Replace(".shp", ".dbf"));
                // A table that already has columns is kept, so rows from this file are appended to
                // it; only a missing or column-less table is rebuilt from the dbf.
                if ((dtDbf == null) || dtDbf.Columns.Count == 0)
                {
                	dtDbf = DameTablaVacia(dbf, filename.ToLower().Replace(".shp", ".dbf"), Convert.ToByte(ShapeType), nombreTabla);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error al abrir el fichero dbf " + e.Message);
            }

            // Volvemos a abrir los ficheros para ir leyendo los registros
            OpenFileShp(filename, ref fsShp, ref brShp);
			
            OpenFileShx(fsShp, ref fsShx, ref brShx, fshx);

			// Cajas encolvente del fichero
			fsShp.Seek(36, SeekOrigin.Begin);
			fsShp.Seek(44, SeekOrigin.Begin);
			fsShp.Seek(52, SeekOrigin.Begin);
			fsShp.Seek(60, SeekOrigin.Begin);

			// Vamos al comienzo del primer regitro
			Longitud = 100;		
			fsShx.Seek(Longitud, SeekOrigin.Begin);
			lon = brShx.ReadBytes(4);
			numElemto = 0;

			// The .shx body is a run of 8-byte entries (offset, length) after its 100-byte header,
			// so reading stops once the index stream has no more bytes.
			while (brShx.PeekChar() > -1) 
			{
				// numElemto is 1-based and counts every index entry, null shapes included, so it
				// stays in step with the dbf record number used by AddDataColumnsNoDn.
				numElemto++;
				//Leemos el offser y longitud del item a leer
				longSave = Utils.BigToLittle(lon);
				// The .shx index stores each record's offset in 16-bit words, big-endian, so it is
				// byte-swapped and doubled; a stored value of 50 means byte 100, where the first
				// record starts.
				long offset = BitConverter.ToInt32(longSave, 0) * 2;
				
				fsShp.Seek(offset, System.IO.SeekOrigin.Begin);
				lon = brShp.ReadBytes(4);
			
				longSave = Utils.BigToLittle(lon);
				Length = BitConverter.ToInt32(longSave, 0);
				fsShp.Seek(offset+8, System.IO.SeekOrigin.Begin);
				int tipo = brShp.ReadInt32();
				// Type 0 (null shape) may appear in any file; any other type must match the header
				// type, otherwise the record layout read below would be wrong.
				if((tipo != 0) && tipo != ShapeType)
                {
                    throw new Exception(string.Format("Existe un tipo de datos {0} no soportado en el fichero {1}. La cabecera del fichero indica que solo se esperaban elementos de tipo {2}", tipo, filename, ShapeType));
                }

                if (tipo == (int)EntidadTipoCapa.Linea || tipo == (int)EntidadTipoCapa.Area || tipo == (int)EntidadTipoCapa.LineaM || tipo == (int)EntidadTipoCapa.AreaM)
                {
                    // The record header is 8 bytes and the type 4 more, so the bounding box of a
                    // line or polygon starts at offset + 12 and holds four doubles (Xmin, Ymin,
                    // Xmax, Ymax).
                    fsShp.Seek(offset + 12, SeekOrigin.Begin);
                    Box[0] = brShp.ReadDouble();
                    fsShp.Seek(offset + 20, SeekOrigin.Begin);
                    Box[1] = brShp.ReadDouble();
                    fsShp.Seek(offset + 28, SeekOrigin.Begin);
                    Box[2] = brShp.ReadDouble();
                    fsShp.Seek(offset + 36, SeekOrigin.Begin);
                    Box[3] = brShp.ReadDouble();
                }
                else if ((tipo == (int)EntidadTipoCapa.Punto) || (tipo == (int)EntidadTipoCapa.PuntoM))
                {
                    //Sólo aplica a puntos
                    fsShp.Seek(offset + 12, SeekOrigin.Begin);
                    Box[0] = brShp.ReadDouble();
                    fsShp.Seek(offset + 20, SeekOrigin.Begin);
                    Box[1] = brShp.ReadDouble();
                    Box[2] = Box[0];
                    Box[3] = Box[1];
                }
				// With leerGeometrias false the records are still walked but no rows are added, so
				// the table keeps only its structure.
				if (leerGeometrias)
                {
                    switch (tipo)
                    {
                        case (int)EntidadTipoCapa.Nulo:
                            break;

                        case (int)EntidadTipoCapa.Punto:
                        case (int)EntidadTipoCapa.PuntoM:
                            //Añadimos el punto
                            //Sólo aplica a puntos
                            AnadeFilaPunto(dtDbf, Box, numElemto, filename, dbf, sridOrigen, sridDestino);

                            break;
                        case (int)EntidadTipoCapa.Linea:
                        case (int)EntidadTipoCapa.LineaM:
                            GLineCollection aLinesReady = LeerPolilinea(brShp, fsShp, offset, sridOrigen, sridDestino);
                            for (int i = 0; i < aLinesReady.Count; i++)
                            {
                                GLine line = aLinesReady[i];
                                AnadeFilaLinea(dtDbf, line, numElemto, filename, dbf);
                            }
                            break;
                        case (int)EntidadTipoCapa.Area:
                        case (int)EntidadTipoCapa.AreaM:
                            Bratetia.Geometry.GAreaCollection areaCol = LeerPoligono(brShp, fsShp, offset, sridOrigen, sridDestino);

                            if (areaCol != null && areaCol.Count > 0)
                            {
                                AnadeFilaArea(dtDbf, areaCol, numElemto, filename, dbf);
                            }
                            break;
                        default:
                            throw new Exception("Entidad geometrica no soportada");
                    } 
                }
				// Siguiente registro en el fichero
				Longitud = Longitud + 8;
				fsShx.Seek(Longitud, SeekOrigin.Begin);
				lon = brShx.ReadBytes(4);
			}
			
			//Cerramos los ficheros
			if (brShp != null)
				brShp.Close();

			if (fsShp != null) 
				fsShp.Close();

			if (brShx != null)
				brShx.Close();

			if (fsShx != null)
				fsShx.Close();

            // The return value is the layer code (1 point, 2 line, 3 area), not the shape type
            // from the file header, which differs for lines (3) and areas (5).
            byte shapeType = Convert.ToByte(ShapeType);
            if (ShapeType == (int)EntidadTipoCapa.Area || ShapeType == (int)EntidadTipoCapa.AreaM)
            {
                shapeType = (byte)TipoCapa.Area;
            }
            if (ShapeType == (int)EntidadTipoCapa.Linea || ShapeType == (int)EntidadTipoCapa.LineaM)
            {
                shapeType = (byte)TipoCapa.Linea;
            }
            if (ShapeType == (int)EntidadTipoCapa.Punto || ShapeType == (int)EntidadTipoCapa.PuntoM)
            {
                shapeType = (byte)TipoCapa.Punto;
            }
            return shapeType;
		}

		/// <summary>
		/// Lee los datos de un shape y los devuelve como un datatable,
		/// </summary>
		/// <param name="filename">fichero .shp a leer</param>
		/// <param name="dtDbf">datatable a devolver</param>
		/// <param name="nombreTabla">nombre de la tabla con la que se cargará el dataset. Debe coincidir con el nombre de la capa</param> 
		/// <returns>Tipo de elemento 1-punto,2-linea,3-area</returns>
        internal static int LeeFichero(string filename, ref DataTable dtDbf, int sridOrigen, string nombreTabla, int sridDestino)
		{
            return LeeFichero(filename, ref dtDbf, sridOrigen, nombreTabla, true, sridDestino);
		}

        private static void CloneDataRow(DataRow dataRowOriginal, DataRow drNuevo)
        {
            foreach (DataColumn column in drNuevo.Table.Columns)
            {
                // Only columns of the new row's table are copied, so the source row must have
                // every one of them.
                drNuevo[column.ColumnName] = dataRowOriginal[column.ColumnName];
            }
        }

        /// <summary>
        /// Comprueba las geometrías de la colección y corrige con "MakeValid" las que no son válidas.
        /// El método "MakeValid" puede generar multipolígonos, que se añaden a la colección como áreas independientes
        /// </summary>
        /// <param name="gac">Colección de areas</param>
        /// <returns>Colección de areas</returns>
        private static GAreaCollection CorregirGeometriasInvalidas(Bratetia.Geometry.GAreaCollection gac)
        {
            //https://msdn.microsoft.com/en-us/library/bb895261.aspx
            GAreaCollection gacCorregido = new GAreaCollection();
            // Valid areas are kept as they are; an invalid one is replaced by every area the
            // repaired geometry yields, so one input area can become several.
            for (int i = 0; i < gac.Count; i++)
            {
                GArea ga = gac[i];
                SqlGeometry sql = PolyBoolOp.IGeometryToSqlGeometry(ga, false);
                if (sql.STIsValid())
                {
                    gacCorregido.Add(ga);
                }
                else
                {
                    sql = sql.MakeValid();
                    if (sql.STIsValid())
                    {
                        GAreaCollection newAreaCol = PolyBoolOp.SqlGeometryToGAreaCollection(sql, false);
                        foreach (GArea item in newAreaCol)
                        {
                            gacCorregido.Add(item);
                        }
                    }
                }
            }
            return gacCorregido;
        }

        /// <summary>
        /// Añade el hueco ring a la GArea correspondiente si existe y devuelve true. 
        /// </summary>
        /// <param name="gac">Colección de areas</param>
        /// <param name="ring">Anillo</param>
        /// <returns>true si se ha añadido el hueco a un area, false en caso contrario</returns>

        private static bool AnadirHuecoAlAreaCorrecta(Bratetia.Geometry.GAreaCollection gac, Bratetia.Geometry.GRing ring)
        {
            if (gac.Count == 0)
            {
                return false;
            }

            // With a single area the hole is attached without any containment test.
            if (gac.Count == 1)
            {
                gac[0].Add(ring);
                return true;
            }
            // With several areas, the hole goes to the first area containing its centroid; if none
            // does, nothing is changed and false is returned.
            Bratetia.Geometry.XPoint centroide = new Bratetia.Geometry.GArea(ring).Centroid;

            for (int i = 0; i < gac.Count; i++)
            {
                if (gac[i].Contains(centroide))
                {
                    gac[i].Add(ring);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Devuelve true si el shapefile no es un punto, una linea o un area
        /// </summary>
        /// <param name="shapeType"></param>
        /// <returns></returns>
        private static bool ShapeTypeIsInCorrect(int shapeType)
        {
            return shapeType != (int)EntidadTipoCapa.Punto && shapeType != (int)EntidadTipoCapa.PuntoM && shapeType != (int)EntidadTipoCapa.Linea && shapeType != (int)EntidadTipoCapa.LineaM && shapeType != (int)EntidadTipoCapa.Area && shapeType != (int)EntidadTipoCapa.AreaM;
        }

        private static void CloseFilesShpAndShx(FileStream fsShp, FileStream fsShx, BinaryReader brShp, BinaryReader brShx)
        {
            fsShx.Close();
            brShx.Close();

            fsShp.Close();
            brShp.Close();
        }

        private static void OpenFileShx(FileStream fsShp, ref FileStream fsShx, ref BinaryReader brShx, string shxName)
        {
            fsShx = new FileStream(shxName, FileMode.Open, FileAccess.Read, FileShare.Read);
            brShx = new BinaryReader(fsShx);
            fsShp.Seek(32, SeekOrigin.Begin);
        }

        private static void OpenFileShp(string filename, ref FileStream fsShp, ref BinaryReader brShp)
        {
            fsShp = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            brShp = new BinaryReader(fsShp);
            fsShp.Seek(1, SeekOrigin.Begin);
        }

        

        /// <summary>
        /// Devuelve un GPoint correspondiente a los valores del fichero. 
        /// Si input y output SRid son iguales no cambia el sistema de referencia del punto
        /// </summary>
        /// <param name="br">Shape</param>
        /// <param name="inputSRID">Sistema de referencia del punto shape</param>
        /// <param name="outputSRID">Sistema de referencia del punto que se devolverá</param>
        /// <returns>GPoint</returns>
        private static GPoint LeerPunto(BinaryReader br, int inputSRID, int outputSRID)
        {
            XPoint xpoint = Transformations.ChangeSRID(new XPoint(br.ReadDouble(), br.ReadDouble()), inputSRID, outputSRID);
            return new GPoint(xpoint.X, xpoint.Y);
        }

        private static GPoint LeerPunto(BinaryReader br)
        {
            double x = br.ReadDouble();
            double y = br.ReadDouble();
           
            return new GPoint(x, y);
        }

        private static void ComprobarTamanoRegistro(FileStream fs, int parts, int numPtos)
        {
            long disponible = fs.Length - fs.Position;
            // Each part index takes 4 bytes and each point 16 (two doubles). The product is taken
            // in long so a corrupt count cannot overflow int; e.g. 2 parts and 10 points need 2*4
            // + 10*16 = 168 bytes still left in the stream.
            if (parts < 0 || numPtos < 0 || (long)parts * 4 + (long)numPtos * 16 > disponible)
            {
                throw new Exception("Número de partes o de puntos no válido en el fichero " + fs.Name);
            }
        }

        private static GLineCollection LeerPolilinea(BinaryReader br, FileStream fs, long offset, int sridOrigen, int sridDestino)
        {	
			int i; int j; int LengTemp;
			int CompLong = 0;
            GLineCollection cp = new GLineCollection();
            GLine linea = null;

			//Nos situamos en los puntos
			fs.Seek(offset + 36 + 8, SeekOrigin.Begin);
			
			//Leemos el numero de partes
            int parts = br.ReadInt32();
            int numPtos = br.ReadInt32();
            ComprobarTamanoRegistro(fs, parts, numPtos);
            int[] partPointsPosition = new int[parts];
            //Leemos la posicion de las particulas
			for (i=0;i < parts;i++)
                partPointsPosition[i] = br.ReadInt32();

			// Each part runs from its start index to the next part's start; the last takes the
			// remaining points. E.g. starts [0, 4, 9] with 12 points give parts of 4, 5 and 3
			// points.
			for(i=0;i < parts; i++)
			{
				if (i == parts-1)
					LengTemp = numPtos - CompLong;
				else 
				{
					LengTemp = partPointsPosition[i+1] - partPointsPosition[i];
					CompLong += LengTemp;
				}
                linea = new GLine();
				for (j=0;j < LengTemp; j++)
				{
                    linea.Add(LeerPunto(br, sridOrigen, sridDestino));
				}
                cp.Add(linea);
			}
			return cp;
        }

        /// <summary>
        /// Lee un poligono del fs, corrige geometrías invalidas y al asignar huecos se asigna al area correcta sin influir en el 
        /// orden de las parts del shape
        /// </summary>
        /// <param name="br"></param>
        /// <param name="fs"></param>
        /// <param name="offset"></param>
        /// <param name="sridOrigen"></param>
        /// <param name="sridDestino"></param>
        /// <returns></returns>
		private static GAreaCollection LeerPoligono(BinaryReader br, FileStream fs, long offset, int sridOrigen, int sridDestino)
		{
			int i; int j; int LengTemp;
			int CompLong = 0;
			GRing aring = null;
            List<GRing> listaDeAnillos = new List<GRing>();
            
			//Nos situamos en los puntos
			fs.Seek(offset + 36 + 8, SeekOrigin.Begin);
			
			//Leemos el numero de partes
			int parts = br.ReadInt32();
			// An empty polygon record yields null rather than an empty collection; LeeFichero
			// checks for null and adds no row for it.
			if (parts <= 0)
			{
				return null;
			}
			int numPtos = br.ReadInt32();
			if (numPtos <= 0)
			{
                return null;
			}
			ComprobarTamanoRegistro(fs, parts, numPtos);
			int[] partPointsPosition = new int[parts];
			//Leemos la posicion de las particulas
			for (i=0;i < parts;i++)
				partPointsPosition[i] = br.ReadInt32();

			for(i=0;i < parts; i++)
			{
				if (i == parts-1)
					LengTemp = numPtos - CompLong;
				else 
				{
					LengTemp = partPointsPosition[i+1] - partPointsPosition[i];
					CompLong += LengTemp;
				}
				aring = new GRing();
				for (j=0;j < LengTemp; j++)
				{
                    // Ring points are read in the source system; validity is checked and repaired
                    // before the change of system below, so the repair works on the coordinates as
                    // stored in the file.
                    aring.Add(LeerPunto(br));
				}
                listaDeAnillos.Add(aring);
			}
			// All rings, outer and holes, go into one area in file order; the validity repair
			// below is what may split it into several areas.
			GArea area = new GArea();
            
            for (int h = 0; h < listaDeAnillos.Count; h++)
            {
                area.Add(listaDeAnillos[h]);
            }
            
            // Areas the repair cannot make valid are not added to the returned collection, so the
            // caller may get fewer areas, or none.
            GAreaCollection gac = CorregirGeometriasInvalidas(new GAreaCollection(area));
            
            GAreaCollection newgac = new GAreaCollection();
            foreach (GArea g in gac)
            {
                newgac.Add(Bratetia.Geometry.Transformations.Transformations.ChangeSRID(g, sridOrigen, sridDestino));
            }
            return newgac;
		}

        /// <summary>
		/// Añade a la tabla dt un elemento punto
		/// </summary>
		/// <param name="dt">tabla shape a la que se añadira el nuevo elemento</param>
        /// <param name="box">cuadro del punto</param>
		/// <param name="numElemto">Número de elemento dentro del fich shape</param>
		/// <param name="nombreFich">Nombre del fichero</param>
		/// <param name="dbf">Objeto dbf del fichero</param>
        private static void AnadeFilaPunto(DataTable dt, double[] box, int numElemto, string nombreFich, Dbf dbf, int sridOrigen, int sridDestino){
			
			DataRow drNuevo = dt.NewRow();
            drNuevo["DN_PK"] = DamePk(nombreFich);
            drNuevo["DN_OID"] = DameOid(nombreFich);
            drNuevo["DN_VERSION"] = 1;
			
			if (drNuevo.Table.Columns.Contains("DN_INITIALDATE"))
				drNuevo["DN_INITIALDATE"] = DateTime.Now.AddYears(-10);
			if (drNuevo.Table.Columns.Contains("DN_ENDDATE"))
				drNuevo["DN_ENDDATE"] = System.DBNull.Value;
			
            // The spatial index and DN_X/DN_Y are computed in the destination system, not from the
            // raw file coordinates.
            XPoint pointIndexed = Transformations.ChangeSRID(new XPoint(box[0], box[1]), sridOrigen, sridDestino);
            drNuevo["DN_IX"] = Utils.IndiceEspacial(pointIndexed.X, pointIndexed.Y);

            drNuevo["DN_X"] = pointIndexed.X;
            drNuevo["DN_Y"] = pointIndexed.Y;
		
			drNuevo = AddDataColumnsNoDn(numElemto, drNuevo, nombreFich, dbf);
			dt.Rows.Add(drNuevo);
		}
		
		/// <summary>
		/// Añade a la tabla dt un elemento linea
		/// </summary>
		/// <param name="dt">tabla shape a la que se añadira el nuevo elemento</param>
		/// <param name="line">linea a añadir</param>
		/// <param name="numElemto">Número de elemento dentro del fich shape</param>
		/// <param name="nombreFich">Nombre del fichero</param>
		/// <param name="dbf">Objeto dbf del fichero</param>
        private static void AnadeFilaLinea(DataTable dt, GLine line, int numElemto, string nombreFich, Dbf dbf){
						
			DataRow drNuevo = dt.NewRow();
            drNuevo["DN_PK"] = DamePk(nombreFich);
            drNuevo["DN_OID"] = DameOid(nombreFich);
            drNuevo["DN_VERSION"] = 1;
			if  (drNuevo.Table.Columns.Contains("DN_INITIALDATE"))
				drNuevo["DN_INITIALDATE"] = DateTime.Now.AddYears(-10);
			if  (drNuevo.Table.Columns.Contains("DN_ENDDATE"))
				drNuevo["DN_ENDDATE"] = System.DBNull.Value;
			
			drNuevo["DN_GEOM"] = line.Pack();
            drNuevo["DN_IX"] = Utils.IndiceEspacial(line.Box);
			drNuevo["DN_X1"] = line.Box.X1;
			drNuevo["DN_Y1"] = line.Box.Y1;
			drNuevo["DN_X2"] = line.Box.X2;
			drNuevo["DN_Y2"] = line.Box.Y2;
			drNuevo["DN_LBL"] = System.DBNull.Value;
            drNuevo["DN_PERIMETER"] = line.Perimeter;

            drNuevo = AddDataColumnsNoDn(numElemto, drNuevo, nombreFich, dbf);
			dt.Rows.Add(drNuevo);
			
		}


        /// <summary>
        /// Añade a la tabla dt un elemento area
        /// </summary>
        /// <param name="dt">tabla shape a la que se añadira el nuevo elemento</param>
        /// <param name="areaCol">colección de areas</param>
        /// <param name="numElemto">Número de elemento dentro del fich shape</param>
        /// <param name="nombreFich">Nombre del fichero</param>
        /// <param name="dbf">Objeto dbf del fichero</param>
        private static void AnadeFilaArea(DataTable dt, GAreaCollection areaCol, int numElemto, string nombreFich, Dbf dbf)
        {
            // Es necesario que guarden al item para cada GArea y asignarles un DN_PK distinto, si no no funciona el mapeo a Oracle (y no escribe correctamente)
            foreach (GArea area in areaCol)
            {
                DataRow drNuevo = dt.NewRow();
                drNuevo["DN_PK"] = DamePk(nombreFich);
                drNuevo["DN_OID"] = DameOid(nombreFich);
                drNuevo["DN_VERSION"] = 1;

                if (drNuevo.Table.Columns.Contains("DN_INITIALDATE"))
                    drNuevo["DN_INITIALDATE"] = DateTime.Now.AddYears(-10);
                if (drNuevo.Table.Columns.Contains("DN_ENDDATE"))
                    drNuevo["DN_ENDDATE"] = System.DBNull.Value;

                drNuevo["DN_GEOM"] = area.Pack();
                drNuevo["DN_IX"] = Utils.IndiceEspacial(area.Box);

                drNuevo["DN_X1"] = area.Box.X1;
                drNuevo["DN_Y1"] = area.Box.Y1;
                drNuevo["DN_X2"] = area.Box.X2;
                drNuevo["DN_Y2"] = area.Box.Y2;
                drNuevo["DN_LBL"] = System.DBNull.Value;

                drNuevo["DN_SURFACE"] = area.Surface;
                drNuevo["DN_PERIMETER"] = area.Perimeter;

                drNuevo = AddDataColumnsNoDn(numElemto, drNuevo, nombreFich, dbf);
                dt.Rows.Add(drNuevo);
            }			
		}
		
		/// <summary>
		/// Añade al row dado el resto de campos del DBF, pero q no están añadidos por DN
		/// </summary>
		/// <param name="numItem"></param>
		/// <param name="RowItem"></param>
		/// <param name="nombFich"></param>
		/// <param name="dbf"></param>
		/// <returns></returns>
		public static DataRow AddDataColumnsNoDn(int numItem, DataRow RowItem, string nombFich, Dbf dbf)
		{
			string fichDbf = ShapeFile.DameNombreFichDbf(nombFich);
			//Ya está abierto en cache
			DataRow dr = dbf.getDataForNumRecord(numItem-1);
			//Añadimos aquellas columnas del dbf que no sean de dinanet (NO_DN_)
			System.Collections.ArrayList ColsToAdd = dbf.AddColumnNoDinanet();
			for (int i = 0 ; i < ColsToAdd.Count; i++) {
				DataColumn dc = (DataColumn) ColsToAdd[i];	
                RowItem[dc.ColumnName] = dr[dc.ColumnName];
			}
			return RowItem;
		}

        /// <summary>
        /// Obtiene la ruta del fichero dbf
        /// </summary>
        /// <param name="fich">Fichero principal</param>
        /// <returns></returns>
        private static string DameNombreFichDbf(string fich){
            string fichDbf = fich.ToLower().Replace(".shp", ".dbf");
            FileInfo dbf = new FileInfo(fichDbf);
            
	        // Comprobamos si el fichero existe, si no, lanzamos excepción.
            if (!dbf.Exists) {
                throw new FileNotFoundException("El fichero dbf no existe",fichDbf); //FileNotFoundException
            }
            return fichDbf;
        }

		
		/// <summary>
		/// Completa el acceso a la tabla dbf
		/// </summary>
		/// <param name="fileName">Ruta y nombre del fichero</param>
		/// <returns></returns>
		private static Dbf AbrirDBf(string fileName) {			
			Dbf dbf = new Dbf(fileName);
			DataTable dt = dbf.getDbfTable();
			return dbf;
		}
		
		/// <summary>
		/// Crea un datatable tipo dinanet vacio con las columnas del dbf
		/// </summary>
		/// <param name="dbf">Objeto dbf del dbf</param>
		/// <param name="nombre">nombre de la tabla</param>
		/// <param name="tipo">tipo del shape 1-punto,3-linea,5-area</param>
		/// <param name="nombreTabla">nombre de la tabla con la que se cargará el dataset. Debe coincidir con el nombre de la capa</param> 
		/// <returns> DataTable con estructura tipo dinanet</returns>
		private static DataTable DameTablaVacia(Dbf dbf, string nombre, byte tipo, string nombreTabla)
		{	
			DataTable dt = new DataTable(nombreTabla);
			// The new table is placed in a DataSet so it belongs to one, as the save methods
			// expect Tables[0].
			DataSet ds = new DataSet();
			ds.Tables.Add(dt);

            dt.Columns.Add("DN_PK", System.Type.GetType("System.Int64"));
            dt.Columns.Add("DN_OID", System.Type.GetType("System.Int64"));
			dt.Columns.Add("DN_VERSION", System.Type.GetType("System.Int32"));
			dt.Columns.Add("DN_INITIALDATE", System.Type.GetType("System.DateTime"));
			dt.Columns.Add("DN_ENDDATE", System.Type.GetType("System.DateTime"));
			// DN_IX holds the spatial index value computed from the point or from the box.
			dt.Columns.Add("DN_IX", System.Type.GetType("System.Double"));
			if (tipo == (int)EntidadTipoCapa.Punto || tipo == (int)EntidadTipoCapa.PuntoM){
				dt.Columns.Add("DN_X", System.Type.GetType("System.Int32"));
				dt.Columns.Add("DN_Y", System.Type.GetType("System.Int32"));
			}
			else {
				// Non-point layers keep the packed geometry plus its box, label and perimeter;
				// point layers keep only DN_X and DN_Y.
				dt.Columns.Add("DN_GEOM", System.Type.GetType("System.Byte[]"));
				dt.Columns.Add("DN_X1", System.Type.GetType("System.Int32"));
				dt.Columns.Add("DN_Y1", System.Type.GetType("System.Int32"));
				dt.Columns.Add("DN_X2", System.Type.GetType("System.Int32"));
				dt.Columns.Add("DN_Y2", System.Type.GetType("System.Int32"));
				dt.Columns.Add("DN_LBL", System.Type.GetType("System.Byte[]"));
				// DN_SURFACE is added only for area layers, because line tables have perimeter but
				// no surface; tipo here is the raw shape type (5 or 15), not the 1-3 layer code.
				dt.Columns.Add("DN_PERIMETER", System.Type.GetType("System.Double"));
				if (tipo !=(int)EntidadTipoCapa.Linea && tipo != (int)EntidadTipoCapa.LineaM){
					dt.Columns.Add("DN_SURFACE", System.Type.GetType("System.Double"));
				}				
			}	
			
			//3.- Añadimos las columnas que tiene el dbf y no son DN_XXX
			System.Collections.ArrayList ColsToAdd = dbf.AddColumnNoDinanet();
			for (int i = 0 ; i < ColsToAdd.Count; i++) {
				DataColumn dc = (DataColumn) ColsToAdd[i];
				DataColumn dcOrt = new DataColumn(dc.ColumnName,dc.DataType,dc.Expression);
				dt.Columns.Add(dcOrt);	
		    }
			return dt;
        }
		
		
		/// <summary>
		/// Guarda un fichero shape a partir de un dataset usando el formato dinanet<br></br>
		/// 1.- Borramos y hacemos la copia de seguridad del fichero que hubiera<br></br>
		/// 2.- Salvamos el Shp <br></br>
		/// 3.- Salvamos el Dbf<br></br>
		/// 4.- Generamos el Shx<br></br>
		/// 5.- Borramos los intermedios y la copia de seguridad
        /// </summary>
		/// <param name="nombreFich">Nombre del fichero donde se almacenara el shape</param>
		/// <param name="NuevosDatos">DataSet con la estructura de dinanet</param>
		/// <param name="dfi">Información del fichero</param>
		public static void SaveFile(string nombreFich, DataSet NuevosDatos,DataFileInfo dfi, Dbf dbf) {
			int ShapeType;
			int Huso;
			DataSet tempDs = new DataSet();

			
            //Obtengo el tipo del elemento a guardar
			TableSchemasItem tsi = (TableSchemasItem) dfi.OptionalFileInfo;
			ShapeType = tsi.Tipo;			

			// Sacamos el Husoo si se ha de salvar el fichero
			Huso = dfi.Huso;

            Poly NewPoly = null;
			// A backup of shp, shx and dbf is taken before the old shp and shx are deleted, so the
			// catch block below can restore them; a new file has no backup to restore.
			if (System.IO.File.Exists(nombreFich)) {
				//El fichero existe 
				//0.1.- hacemos la copia de seguridad
				CopiaSeguridad(nombreFich, "C");
                //0.2.- Borramos lo que hubiera (deshacemos el setLenght)
				BorrarFicheros(nombreFich);
			}



            // Establecemos el tipo de fichero shape al que se desea volcar
            Shp shpfile;
			if (ShapeType == (int)TipoCapa.Linea ) {
				shpfile = new Shp(nombreFich, Shape_Type.POLYLINE);
			}
			else if (ShapeType == (int)TipoCapa.Area ) {
				shpfile = new Shp(nombreFich, Shape_Type.POLYGON);
			}
            else {
				shpfile = new Shp(nombreFich, Shape_Type.POINT);
			}

			try {																												  
				//2.- Salvamos el Shape
				//*****************************************************
				// 2.1.- Inicializamos el dbf con los datos del Shp
				dbf.dtDatosCapa = dbf.getDbfTable();
				dbf.InsertCommand = dbf.BuildInsertCommand(dbf.dtDatosCapa.Columns);
                // Borramos el DBF que hubiera
				dbf.BorraTabla();

				// 2.2.- Salvamos los datos del shape
				shpfile.Open();
                // 2.2.1.- Guardamos la cabecera del shp
				shpfile.WriteFileHeader();
				                				 
				// 2.2.2.- Rellenamos los datos
				// Bucle de guardar el contenido del shape, recorriendo el datatable
				for (int i = 0; i < NuevosDatos.Tables[0].Rows.Count; i++)  { 
					if (ShapeType == (int)TipoCapa.Linea ) {
						// Rows hold geographic coordinates; this overload converts them to UTM in
						// the zone given by dfi.Huso before writing.
						GLine NewLine = ShapeFile.GetLine(NuevosDatos.Tables[0].Rows[i], Convert.ToInt16(Huso));
						NewPoly = new Poly(NewLine);
					}
					else if (ShapeType == (int) TipoCapa.Area ) {
						GArea NewArea = ShapeFile.GetArea(NuevosDatos.Tables[0].Rows[i], Convert.ToInt16(Huso));
						NewPoly = new Poly(NewArea);                        
					}
                    else if (ShapeType == (int)TipoCapa.Punto) {
						GPoint NewPoint = ShapeFile.GetPoint(NuevosDatos.Tables[0].Rows[i], Convert.ToInt16(Huso));
						NewPoly = new Poly(NewPoint);
					}
					// Escribimos el valor en el fichero de datos shp -> Orden que van los valores en el fichero Shape
					shpfile.WriteRecord(NewPoly);
					dbf.WriteRecord(NuevosDatos.Tables[0].Rows[i]);
				}
				//Establecemos la caja envolvente antes de cerrarlo
				shpfile.SetDimensions();
				shpfile.Close();
		
				// The .shx is built from the finished .shp, so it must run after the shp is
				// closed.
				Shx.GeneraShx(nombreFich);
				// Backups are removed only once the shp, dbf and shx are all written; a failure
				// before this point leaves them in place for the restore.
				BorrarTemporales(nombreFich);
				

			}
			catch (Exception e) {
				shpfile.Close();
				// On failure the partial files are replaced by the backup taken at the start, and
				// the original exception is replaced by a general one naming the file.
				CopiaSeguridad(nombreFich, "R");
				//Disparamos un error para q lo vea el pel q ha hecho el guiso
				throw new Exception("Error en el salvado de " + nombreFich );
			}
		}
		private static int GetIntputSrid(IGeometry geo)
		{
            return GetIntputSrid(geo.Centroid.X, geo.Centroid.Y);
        }

        private static int GetIntputSrid(double X, double Y)
        {
            // Stored coordinates are scaled by Params.FacGeo; dividing gives degrees for choosing
            // the datum.
            double lat = Y / Params.FacGeo;
            double lon = X / Params.FacGeo;

            return SRID.GetDinanetSrid(UtmProjector.GetDatum(lat, lon));
        }

        /// <summary>
        /// "Guarda un fichero shape a partir de un dataset usando el formato dinanet"<br></br>
        /// "// 1.- Borramos y hacemos la copia de seguridad del fichero que hubiera"
        ///"// 2.- Salvamos el Shp" +
        ///"// 3.- Salvamos el Dbf" +
        ///"// 4.- Generamos el Shx" +
        ///"// 5.- Borramos los intermedios y la copia de seguridad"
        /// </summary>
        /// <param name="nombreFich">Nombre del fichero donde se almacenara el shape</param>
        /// <param name="NuevosDatos">DataSet con la estructura de dinanet</param>
        /// <param name="dfi">Información del fichero</param>
        public static void SaveFileSinProyectar(string nombreFich, DataSet NuevosDatos, DataFileInfo dfi, Dbf dbf)
        {
            int ShapeType;
            int Huso;
            DataSet tempDs = new DataSet();


            //Obtengo el tipo del elemento a guardar
            TableSchemasItem tsi = (TableSchemasItem)dfi.OptionalFileInfo;
            ShapeType = tsi.Tipo;

            // Sacamos el Husoo si se ha de salvar el fichero
            Huso = dfi.Huso;

            Poly NewPoly = null;
            if (System.IO.File.Exists(nombreFich))
            {
                //El fichero existe 
                //0.1.- hacemos la copia de seguridad
                CopiaSeguridad(nombreFich, "C");
                //0.2.- Borramos lo que hubiera (deshacemos el setLenght)
                BorrarFicheros(nombreFich);
            }


            // Establecemos el tipo de fichero shape al que se desea volcar
            Shp shpfile;
            if (ShapeType == (int)TipoCapa.Linea)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYLINE);
            }
            else if (ShapeType == (int)TipoCapa.Area)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYGON);
            }
            else
            {
                shpfile = new Shp(nombreFich, Shape_Type.POINT);
            }

            try
            {
                //2.- Salvamos el Shape
                //*****************************************************
                // 2.1.- Inicializamos el dbf con los datos del Shp
                dbf.dtDatosCapa = dbf.getDbfTable();
                dbf.InsertCommand = dbf.BuildInsertCommand(dbf.dtDatosCapa.Columns);
                // Borramos el DBF que hubiera
                dbf.BorraTabla();

                // 2.2.- Salvamos los datos del shape
                shpfile.Open();
                // 2.2.1.- Guardamos la cabecera del shp
                shpfile.WriteFileHeader();

                // 2.2.2.- Rellenamos los datos
                // Bucle de guardar el contenido del shape, recorriendo el datatable
                for (int i = 0; i < NuevosDatos.Tables[0].Rows.Count; i++)
                {
                    if (ShapeType == (int)TipoCapa.Linea)
                    {
                        // Unlike SaveFile, geometries are written exactly as stored in the row,
                        // with no conversion to UTM.
                        GLine NewLine = ShapeFile.GetLine(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewLine);
                    }
                    else if (ShapeType == (int)TipoCapa.Area )
                    {
                        GArea NewArea = ShapeFile.GetArea(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewArea);                        
                    }
                    else if (ShapeType == (int)TipoCapa.Punto)
                    {
                        GPoint NewPoint = ShapeFile.GetPoint(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewPoint);
                    }
                    // Escribimos el valor en el fichero de datos shp -> Orden que van los valores en el fichero Shape
                    shpfile.WriteRecord(NewPoly);
                    dbf.WriteRecord(NuevosDatos.Tables[0].Rows[i]);
                }
                //Establecemos la caja envolvente antes de cerrarlo
                shpfile.SetDimensions();
                shpfile.Close();

                Shx.GeneraShx(nombreFich);
                BorrarTemporales(nombreFich);

            }
            catch (Exception e)
            {
                shpfile.Close();
                CopiaSeguridad(nombreFich, "R");
                //Disparamos un error para q lo vea el pel q ha hecho el guiso
                throw new Exception("Error en el salvado de " + nombreFich);
            }
        }
        /// <summary>
        /// Guarda un fichero shape a partir de un DataRow
        /// </summary>
        /// <param name="nombreFich"></param>
        /// <param name="NuevosDatos"></param>
        /// <param name="dfi"></param>
        public static void SaveShapeFromDinanetDataset(string nombreFich, DataSet NuevosDatos, DataFileInfo dfi)
        {
            int ShapeType;
            int Huso;
            DataSet tempDs = new DataSet();



            //Obtengo el tipo del elemento a guardar
            TableSchemasItem tsi = (TableSchemasItem)dfi.OptionalFileInfo;
            ShapeType = tsi.Tipo;

            // Sacamos el Husoo si se ha de salvar el fichero
            Huso = dfi.Huso;

            Poly NewPoly = null;


            // Establecemos el tipo de fichero shape al que se desea volcar
            Shp shpfile;
            // This overload has no backup or restore: an existing file is overwritten, and a
            // failure leaves whatever was written.
            if (ShapeType == (int)TipoCapa.Linea)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYLINE);
            }
            else if (ShapeType == (int)TipoCapa.Area)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYGON);
            }
            else
            {
                shpfile = new Shp(nombreFich, Shape_Type.POINT);
            }

            try
            {
                //2.- Salvamos el Shape
                //*****************************************************
                // 2.1.- Inicializamos el dbf con los datos del Shp
                System.Collections.Generic.List<Mapeo> mapeos = CreateMapeos(NuevosDatos.Tables[0]);
                // The dbf name is taken by cutting the last four characters, so nombreFich must
                // end in a three-letter extension such as .shp.
                DbfWriter dbf = new DbfWriter(nombreFich.Substring(0, nombreFich.Length - 4) + ".dbf", mapeos);
                // Borramos el DBF que hubiera
                dbf.Open();

                // 2.2.- Salvamos los datos del shape
                shpfile.Open();
                // 2.2.1.- Guardamos la cabecera del shp
                shpfile.WriteFileHeader();

                // 2.2.2.- Rellenamos los datos
                // Bucle de guardar el contenido del shape, recorriendo el datatable
                for (int i = 0; i < NuevosDatos.Tables[0].Rows.Count; i++)
                {
                    if (ShapeType == (int)TipoCapa.Linea)
                    {
                        GLine NewLine = ShapeFile.GetLine(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewLine);
                    }
                    else if (ShapeType == (int)TipoCapa.Area)
                    {
                        GArea NewArea = ShapeFile.GetArea(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewArea);
                    }
                    else if (ShapeType == (int)TipoCapa.Punto)
                    {
                        GPoint NewPoint = ShapeFile.GetPoint(NuevosDatos.Tables[0].Rows[i]);
                        NewPoly = new Poly(NewPoint);
                    }
                    // Escribimos el valor en el fichero de datos shp -> Orden que van los valores en el fichero Shape
                    shpfile.WriteRecord(NewPoly);
                    dbf.WriteRecord(NuevosDatos.Tables[0].Rows[i]);
                }
                //Establecemos la caja envolvente antes de cerrarlo
                shpfile.SetDimensions();
                shpfile.Close();
                dbf.Close();

                Shx.GeneraShx(nombreFich);
            }
            catch (Exception ex)
            {
                shpfile.Close();
                //Disparamos un error para q lo vea el pel q ha hecho el guiso
                throw new Exception("Error en el salvado de " + nombreFich);
            }
        }

        /// <summary>
        /// Guarda un fichero shape a partir de un DataRow
        /// </summary>
        /// <param name="nombreFich"></param>
        /// <param name="NuevosDatos"></param>
        /// <param name="dfi"></param>
        public static void SaveShapeFromDinanetDataset(string nombreFich, DataSet NuevosDatos, DataFileInfo dfi, int outputSRID)
        {
            int ShapeType;
            int Huso;
            DataSet tempDs = new DataSet();

            //Obtengo el tipo del elemento a guardar
            TableSchemasItem tsi = (TableSchemasItem)dfi.OptionalFileInfo;
            ShapeType = tsi.Tipo;

            // Sacamos el Husoo si se ha de salvar el fichero
            Huso = dfi.Huso;

            Poly NewPoly = null;


            // Establecemos el tipo de fichero shape al que se desea volcar
            Shp shpfile;
            if (ShapeType == (int)TipoCapa.Linea)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYLINE);
            }
            else if (ShapeType == (int)TipoCapa.Area)
            {
                shpfile = new Shp(nombreFich, Shape_Type.POLYGON);
            }
            else
            {
                shpfile = new Shp(nombreFich, Shape_Type.POINT);
            }

            try
            {
                //2.- Salvamos el Shape
                //*****************************************************
                // 2.1.- Inicializamos el dbf con los datos del Shp
                System.Collections.Generic.List<Mapeo> mapeos = CreateMapeos(NuevosDatos.Tables[0]);
                DbfWriter dbf = new DbfWriter(nombreFich.Substring(0, nombreFich.Length - 4) + ".dbf", mapeos);
                // Borramos el DBF que hubiera
                dbf.Open();

                // 2.2.- Salvamos los datos del shape
                shpfile.Open();
                // 2.2.1.- Guardamos la cabecera del shp
                shpfile.WriteFileHeader();

                // 2.2.2.- Rellenamos los datos
                // Bucle de guardar el contenido del shape, recorriendo el datatable
                for (int i = 0; i < NuevosDatos.Tables[0].Rows.Count; i++)
                {
                    if (ShapeType == (int)TipoCapa.Linea)
                    {
                        // En este caso esta moficada debido a que tenemos que cambiar el srid por el del fichero correspondiente.
                        GLine NewLine = ShapeFile.GetLine(NuevosDatos.Tables[0].Rows[i]);
                        // The source system is chosen per geometry from its centroid, so rows in
                        // different zones or datums are each converted from their own system into
                        // outputSRID.
                        NewLine = Transformations.ChangeSRID(NewLine, GetIntputSrid(NewLine), outputSRID);
                        
                        NewPoly = new Poly(NewLine);
                    }
                    else if (ShapeType == (int)TipoCapa.Area)
                    {
                        GArea NewArea = ShapeFile.GetArea(NuevosDatos.Tables[0].Rows[i]);
                        NewArea = Transformations.ChangeSRID(NewArea, GetIntputSrid(NewArea), outputSRID);
                        NewPoly = new Poly(NewArea);
                    }
                    else if (ShapeType == (int)TipoCapa.Punto)
                    {
                        // En este caso esta moficada debido a que tenemos que cambiar el srid por el del fichero correspondiente.
                        XPoint NewPoint = ShapeFile.GetPoint(NuevosDatos.Tables[0].Rows[i]);
                        NewPoint = Transformations.ChangeSRID(NewPoint, GetIntputSrid(NewPoint.X, NewPoint.Y), outputSRID);
                        NewPoly = new Poly(new GPoint(NewPoint) );
                    }
                    // Escribimos el valor en el fichero de datos shp -> Orden que van los valores en el fichero Shape
                    shpfile.WriteRecord(NewPoly);
                    dbf.WriteRecord(NuevosDatos.Tables[0].Rows[i]);
                }
                //Establecemos la caja envolvente antes de cerrarlo
                shpfile.SetDimensions();
                shpfile.Close();
                dbf.Close();

                Shx.GeneraShx(nombreFich);
            }
            catch (Exception ex)
            {
                shpfile.Close();
                //Disparamos un error para q lo vea el pel q ha hecho el guiso
                throw new Exception("Error en el salvado de " + nombreFich);
            }
        }
        

        /// <summary>
        /// Crea una colección de mapeos de los DataColumns de un dataTable
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static List<Mapeo> CreateMapeos(DataTable dt)
        {
            string[] tipoDato = new string[dt.Columns.Count];
            string[] sourceTable = new string[dt.Columns.Count];
            char[] destDataType = new char[dt.Columns.Count];
            int[] tamDataType = new int[dt.Columns.Count];

            List<Mapeo> mapeos = new List<Mapeo>();

            Hashtable hs = new Hashtable();
            for (int n = 0; n < dt.Columns.Count; n++)
            {
                // Geometry, its label and point coordinates are not dbf fields: DN_GEOM goes into
                // the shp, DN_LBL is the packed label point, and DN_X/DN_Y are the point's position.
                if (dt.Columns[n].ColumnName != "DN_GEOM" && dt.Columns[n].ColumnName != "DN_LBL")
                {
                    if (dt.Columns[n].ColumnName != "DN_X" && dt.Columns[n].ColumnName != "DN_Y")
                    {
                        // Se añade mapeado todos los campos en todas las tablas...
                        Mapeo m = new Mapeo();
                        m.Origen = dt.Columns[n].ColumnName;
                        // dbf field names are limited, so each name is cut to at most 10
                        // characters; hs is shared by all columns so the helper can see names
                        // already produced.
                        m.Destino = NamesLength8Manager.CheckNameIntegrity(dt.Columns[n].ColumnName, hs, 10);
                        m.DataType = dt.Columns[n].DataType.ToString();
                        m.LenCampo = GetDbfLength(dt.Columns[n].DataType.ToString(), dt.Columns[n].MaxLength);
                        m.AllowNull = dt.Columns[n].AllowDBNull;
                        m.LongDate = false;

                        mapeos.Add(m);

                        tipoDato[n] = dt.Columns[n].ColumnName;
                        sourceTable[n] = dt.Columns[n].ColumnName;
                        // Box columns get a fixed numeric width of 20 with 5 decimals whatever
                        // their table type, so coordinate values fit.
                        if (tipoDato[n] == "DN_X1" || tipoDato[n] == "DN_X2" || tipoDato[n] == "DN_Y1" || tipoDato[n] == "DN_Y2")
                        {
                            destDataType[n] = 'N';
                            m.LenCampo = 20;
                            m.Decimales = 5;
                        }
                        else
                        {
                            destDataType[n] = GetDbfDataType(dt.Columns[n].DataType.ToString());
                        }
                        tamDataType[n] = GetDbfLength(dt.Columns[n].DataType.ToString(), dt.Columns[n].MaxLength);
                        m.DbfType = destDataType[n];
                    }
                }
            }
            return mapeos;
        }

        private static char GetDbfDataType(string tipoCampo)
        {
            char destDataType = 'C';
            switch (tipoCampo)
            {
                case "System.DateTime":
                    destDataType = 'D';
                    break;

                case "System.Char":
                case "System.String":
                    destDataType = 'C';
                    break;

                case "System.Boolean":
                    destDataType = 'L';
                    break;

                case "System.SByte":
                case "System.Byte":
                case "System.Int16":
                case "System.UInt16":
                case "System.Int32":
                    destDataType = 'N';
                    break;

                case "System.Single":
                case "System.Double":
                    destDataType = 'N';
                    break;

                case "System.Int64":
                case "System.UInt64":
                case "System.Decimal":
                case "System.UInt32":
                    destDataType = 'N';
                    break;

                default:
                    // Types with no dbf equivalent, such as byte arrays, stop the save with an
                    // error naming the type.
                    throw new Exception(string.Format(Translator.T("No está implementada la conversión del tipo") + " {0} " + Translator.T(" a un tipo de dato compatible con dBASE."), tipoCampo));
            }
            return destDataType;
        }

        /// <summary>
        /// Devuelve la longitud maxima de un tipo respecto a la que tenia en sql, o segun su longitud mas comun en caso de no estar definida
        /// </summary>
        /// <param name="DataType"></param>
        /// <param name="stringLength"></param>
        /// <returns></returns>
        private static int GetDbfLength(string DataType, int stringLength)
        {
            int Long = 0;
            switch (DataType)
            {
                case "System.DateTime":
                    Long = 8;
                    break;

                case "System.String":
                    {
                        // A negative MaxLength (no limit set) is treated as the maximum; any
                        // length is capped at 254, e.g. 300 becomes 254.
                        if (stringLength < 0) stringLength = 254;
                        Long = Math.Min(stringLength, 254);

                        break;
                    }
                case "System.Int64":
                case "System.UInt64":
                    // Types without a case get length 0 here, leaving the width to the dbf writer.
                    Long = 23;
                    break;

                case "System.Decimal":
                    Long = 60;
                    break;

                default:
                    Long = 0;
                    break;
            }
            return Long;

        }

        // --------------------------------------------------------------------------------
		/// <summary>
		/// Copia los ficheros shp,shx,dbf a ficheros de la misma carpeta pero con otra extension
		/// un tipo distinto de C indica que es Copia para deshacer y por tanto borra el fichero y copia en su lugar la copia de seguridad
		/// </summary>
		/// <param name="nombreFich">Nombre del fichero .shp que se va a copiar</param>
		/// <param name="tipo">C -> Crear copia, otro valor -> Deshacer la copia, borrando el principal y copiando dentro de él el temporal correspondiente</param>
		private static void CopiaSeguridad(string nombreFich, string tipo) {
			
			// Backups sit beside the original with the extension swapped; ToLower means the paths
			// are lowercase, which on Windows still names the same files.
			string shpBackFile = nombreFich.ToLower().Replace(".shp", ".sh_");
			string shxBackFile = nombreFich.ToLower().Replace(".shp", ".xh_");
            string dbfBackFile = nombreFich.ToLower().Replace(".shp", ".db_");

            //**1.- Hacemos las copias de seguridad
            // Antes de guardar los nuevos datos.
            string shxFile = nombreFich.ToLower().Replace(".shp", ".shx");
            string dbfFile = nombreFich.ToLower().Replace(".shp", ".dbf");

			// si es CREAR copia
            if (tipo == "C") { 
                // Borramos las copias si ya existiera
                System.IO.File.Delete(shpBackFile);
                System.IO.File.Delete(shxBackFile);
                System.IO.File.Delete(dbfBackFile);
				
				// Hacemos las copias de los 3 ficheros
                System.IO.File.Copy(nombreFich, shpBackFile);
                System.IO.File.Copy(shxFile, shxBackFile);
                System.IO.File.Copy(dbfFile, dbfBackFile);
            }
			else {    //Si es DESHACER copia
				// Borramos los ficheros
				System.IO.File.Delete(nombreFich);
				System.IO.File.Delete(shxFile);
				System.IO.File.Delete(dbfFile);
				// Copiamos el backup en ese lugar
                System.IO.File.Copy(shpBackFile, nombreFich);
                System.IO.File.Copy(shxBackFile, shxFile);
                System.IO.File.Copy(dbfBackFile, dbfFile);
			}
		}

		// --------------------------------------------------------------------------------
		/// <summary>
		/// Borra las copias de seguridad de los ficheros shp,shx,dbf
		/// </summary>
		/// <param name="nombreFich">Nombre del fichero .shp cuyas copias se van a borrar</param>
		private static void BorrarTemporales(string nombreFich) {
			// nombre de las copias
			string shpBackFile = nombreFich.ToLower().Replace(".shp", ".sh_");
			string shxBackFile = nombreFich.ToLower().Replace(".shp", ".xh_");
			string dbfBackFile = nombreFich.ToLower().Replace(".shp", ".db_");
			//Borramos los ficheros de Bakup
			System.IO.File.Delete(shpBackFile);
			System.IO.File.Delete(shxBackFile);
			System.IO.File.Delete(dbfBackFile);
		}

		/// <summary>
		/// Borra los ficheros shp,shx
		/// </summary>
		/// <param name="nombreFich">Nombre del fichero .shp que se va a borrar</param>
		private static void BorrarFicheros(string nombreFich) {
            //Al hacer la copia de seguridad borramos los ficheros necesarios
            string shxFile = nombreFich.ToLower().Replace(".shp", ".shx");
            // Only shp and shx are deleted; the dbf is kept and emptied later with BorraTabla.
            System.IO.File.Delete(nombreFich);
            System.IO.File.Delete(shxFile);
        }


        /// <summary>
        /// Generamos un GPoint a partir del generado por un DataSet de tipo Dinanet
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="_Huso"></param>
        /// <returns></returns>
        public static GPoint GetPoint(DataRow dr, short _Huso){
            
            double dX, dY, X = 0, Y = 0;
            dX = Convert.ToDouble(dr["dn_x"]);
            dY = Convert.ToDouble(dr["dn_y"]);

            Utils.GeoToUtm(dX, dY, ref X, ref Y, _Huso);

            return new GPoint( X, Y);
	    }


        /// <summary>
        /// Devuelve una Polilinea a partir de un dataRow
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="_Huso"></param>
        /// <returns></returns>
        public static GLine GetLine(DataRow dr, short _Huso)
        {
            byte[] GeomPack = (byte[])dr["dn_geom"];
            GLine Polyline = GLine.UnPack(GeomPack);
            Utils.GeoToUtm(Polyline, _Huso);
            return Polyline;
        }

        /// <summary>
        /// Devuelve un Poligono a partir de un dataRow
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="_Huso"></param>
        /// <returns></returns>
        public static GArea GetArea(DataRow dr, short _Huso)
        {
            byte[] GeomPack = (byte[])dr["dn_geom"];
            GArea Poligono = GArea.UnPack(GeomPack);
            Utils.GeoToUtm(Poligono, _Huso);
            return Poligono;
        }

        /// <summary>
        /// Devuelve una Polilinea a partir de un dataRow
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static GLine GetLine(DataRow dr)
        {
            byte[] GeomPack = (byte[])dr["dn_geom"];
            return GLine.UnPack(GeomPack);
        }

        /// <summary>
        /// Generamos un GPoint a partir del generado por un DataSet de tipo Dinanet
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static GPoint GetPoint(DataRow dr)
        {

            double dX, dY;
            dX = Convert.ToDouble(dr["dn_x"]);
            dY = Convert.ToDouble(dr["dn_y"]);

            return new GPoint(dX, dY);
        }

        /// <summary>
        /// Devuelve un GArea a partir d eun datarow
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static GArea GetArea(DataRow dr)
        {
            byte[] GeomPack = (byte[])dr["dn_geom"];
            return GArea.UnPack(GeomPack);
        }

        /// <summary>
        /// Devuelve un srid de la lista de srids de dinanet basandose en la caja del fichero indicado
        /// y el sistema de referencia del parametro srid. Ideal 
        /// para averiguar el sistema de referencia que tiene un shape o un fichero csv
        /// </summary>
        /// <param name="fichero">Fichero shape</param>
        /// <param name="srid">Sistema de referencia de las coordenadas del fichero</param>
        /// <returns></returns>
        internal static int GetDinanetSridToConvertTo(string fichero, int srid)
        {
            int outputSrid = 0;
            Datum coordinatesDatum;
            double[] dBoxCoordinates = DameCajaUtm(fichero);
            XBox xBoxFicheroHuso30utm = new XBox(dBoxCoordinates[0], dBoxCoordinates[1], dBoxCoordinates[2], dBoxCoordinates[3]);
            // For these geographic systems the box is longitude/latitude, so the centre's Y
            // (latitude) is passed first; projected systems pass X, Y and the zone of the srid.
            if (srid == 4326 || srid == 4230 || srid == 4258)
            {
                // Las coordenadas GPS de las capturas per se no pertenecen a ningún datum, pero para ganar exactitud, se transforman parcialmente según la posición que tengan.
                coordinatesDatum = UtmProjector.GetDatum(xBoxFicheroHuso30utm.Center.Y, xBoxFicheroHuso30utm.Center.X);
            }
            else
            {
                coordinatesDatum = UtmProjector.GetDatum(xBoxFicheroHuso30utm.Center.X, xBoxFicheroHuso30utm.Center.Y, SRID.GetHusoFromSrid(srid));
            }

            // The result is the system matching the datum found at the centre of the file's box.
            outputSrid = SRID.GetDinanetSrid(coordinatesDatum);

            
            return outputSrid;
        }
    }
}
