/*
 * Reads the binary DDM map format into geometry objects: DDMReader opens the file and reads a
 * bounding box, two strings and a PryReader project header. It then checks the entity counts and
 * reads arcs, texts, islands and areas, in that fixed order. Arcs are polylines, converted from
 * UTM to geographic coordinates when the huso is non-negative. Islands and area contours are
 * stored only as lists of 1-based arc indices with a reverse flag, so they are rebuilt by chaining
 * arcs already read; areas also point at islands and texts by index. Every Read method takes its
 * record from the shared BinaryReader, so field order and entity order must match the file
 * exactly.
 */
using System;
using Bratetia.Geometry;

using System.IO;

namespace Bratetia.DinaMap
{
	/// <summary>
	/// Represents a MAP arc
	/// it's a polygonal chain
	/// </summary>
	public class DdmArc : GLine
	{
		/// <summary>
		/// Filled by ReadArcIds in file order: _id, then _iPos, then _idC.
		/// </summary>
		int _id;
		int _iPos;
		int _idC;
		/// <summary>
		/// Overwritten by Read; a negative zone leaves points as stored, a non-negative one makes
		/// Read convert each point with UtmProjector.
		/// </summary>
		public Int16 Huso = 0;

		#region Propertyes
		public int id { get {return _id; } }
		public int iPos { get {return _iPos; } }
		public int idC { get {return _idC; } }
		#endregion

		/// <summary>
		/// Initializes an instance of DdmArc class.
		/// </summary>
		public DdmArc()
		{
		}
		/// <summary>
		/// Initializes an instance of ddmArc class from an array of 2DPoints
		/// </summary>
        public DdmArc(XPoint[] arr) :base(arr)
		{
		}
        public DdmArc(GLine arr) : base(arr)
		{
		}
		/// <summary>
		/// Initializes an instance of DdmArc from ar input DDM stream
		/// </summary>
		/// <param name="brd">BinaryReader input stram</param>
		/// <param name="huso">TypeHuso</param>
		public void Read(BinaryReader brd, Int16 huso)
		{
			// Record layout: three Int32 ids, an Int32 point count, then that many X/Y double
			// pairs. Points are appended to whatever the arc already holds, so calling Read on a
			// non-empty arc extends it.
			Huso = huso;
			ReadArcIds(brd);
			int numPoints=brd.ReadInt32();
			UtmProjector prj = UtmProjector.GetInstance();
			for (int i=0;i<numPoints;i++){
				XPoint p = new XPoint(brd.ReadDouble(), brd.ReadDouble());
				// With huso -1, the DDMReader default, coordinates stay exactly as read.
				if (huso >= 0){
					p = prj.UtmToGeo(p, huso);
				}
				Add(p);
  			}
		}
		private void ReadArcIds(BinaryReader brd)
		{
			_id = brd.ReadInt32(); //32bits or 64Bits??
			_iPos = brd.ReadInt32();
			_idC = brd.ReadInt32();
		}
	}

	/// <summary>
	/// An area made of a contour ring chained from arcs plus island rings, with ids, a label and an
	/// IdTema read from the stream; Id and IdTema stay -1 until Read runs.
	/// </summary>
	public class DdmArea : GArea 
	{
		/// <summary>
		/// The contour as chained from arcs, before any orientation change made in ReadIslands;
		/// OuternRing returns this ring.
		/// </summary>
		private GRing contorno;
		public DdmText Label;
		public int Id=-1;
		public int IdTema=-1;

		// WARNING: NO COMPROBAMOS SI LOS ARCS ESTAN CONECTADOS
		// WARNING: ESPERAMOS QUE VENGAN BIEN ENCADENADOS DESDE EL MAPA
		public DdmArea() 
		{
		}

		public DdmArea(GRing[] arr) :base(arr)
		{
		}

		public DdmArea(GArea arr) :base(arr)
		{
		}


		public GRing OuternRing 
		{
			get
			{
				return this.contorno;
			} 
		}

		#region Serializing
		/// <summary>
		/// Reads ids, contour, labels and islands, in that order. lArc, lIsland and lTexts must
		/// already be filled, because the record refers to them by 1-based index.
		/// </summary>
		public void Read(BinaryReader brd, DdmArc[] lArc, DdmIsland[] lIsland, DdmText[] lTexts)
		{
			ReadAreaIds(brd);
			this.contorno = ReadContour(brd, lArc);
			ReadLabel(brd, lTexts);
			ReadIslands(brd, lIsland, contorno);
		}

		private void ReadAreaIds(BinaryReader brd) 
		{
			Id=brd.ReadInt32();
			// The middle Int32 of the id block is read only to advance the stream.
			brd.ReadInt32();
			IdTema=brd.ReadInt32();
		}
		/// <summary>
		/// Record: an Int32 arc count, then for each arc an Int32 reverse flag (1 means reversed,
		/// any other value forward) and a 1-based arc index. A count of zero yields an empty ring.
		/// </summary>
		private GRing ReadContour(BinaryReader brd, DdmArc[] lArc) 
		{
			int numArcs = brd.ReadInt32();
			System.Collections.ArrayList lPoints = new System.Collections.ArrayList();

			bool bReverse = false;
			int idArc=-1;
			int iInicio=0;
			int numCount=0;
			for (int i = 0; i < numArcs; i++) 
			{
				bReverse = (brd.ReadInt32()==1?true:false);
				idArc = brd.ReadInt32()-1;
				if (i > 0){
					// If this is not the firts arc, we must remove the last element.
					// It's the node that joins two the ndArcs
					// Otherwise we'll have repeated nodes.
					lPoints.RemoveAt(lPoints.Count-1);
				}
				iInicio=lPoints.Count;
				// The count is taken before AddRange so that Reverse covers exactly the points of
				// the arc just appended.
				numCount=lArc[idArc].Count;
                lPoints.AddRange( lArc[idArc] );
				if (bReverse == true) 
				{
					// Example: the first arc has 3 points and the second has 4 and is reversed.
					// After the first arc the list holds 3; the shared end node is removed,
					// leaving 2, so iInicio is 2. The four new points make 6, and only indices 2
					// to 5 are reversed.
					lPoints.Reverse(iInicio, numCount);
				}
			}
			GRing contorno = new GRing();
			foreach(object p in lPoints)
			{
                contorno.Add( (XPoint) p);
			}
			return (contorno);
		}

		/// <summary>
		/// Record: an Int32 that is skipped, a label count, then that many 1-based text indices.
		/// Each index overwrites Label, so the last one listed wins, and a count of zero leaves
		/// Label null.
		/// </summary>
		private void ReadLabel(BinaryReader brd, DdmText[] lTexts) 
		{
			brd.ReadInt32();  // sError
			int numLabels = brd.ReadInt32(); // mnumlabels
			int idLbl=-1;
			for (int i = 0; i < numLabels; i++) 
			{
				idLbl = brd.ReadInt32()-1;
				this.Label = lTexts[idLbl];
			}
		}
		/// <summary>
		/// The contour is added before any island, so it is always the first ring of the area.
		/// </summary>
		private void ReadIslands(BinaryReader brd, DdmIsland[] lIsland, GRing contorno) 
		{
			int numIsland = brd.ReadInt32();

			// First ring must be clockwise
			if (contorno.Surface < 0) 
			{
				// A reversed GRing built from the contour is added when Surface is negative.
				// Reassigning the parameter does not change the contorno field, so OuternRing
				// still returns the ring as chained.
				contorno = new GRing(contorno);
				contorno.Reverse();
			}
			this.Add(contorno);

			for (int i = 0; i < numIsland; i++) 
			{
				// WARNING: NUNCA ES BOOLEAN
  				int idIsland = brd.ReadInt32()-1;
				//If this Island is clockwise rotated, it must be changed to be counterclokwise
				// Attention: Native QUIHO island lapse WERE NOT ALWALYS CounterClockwise,
				// sometimes they were Clockwise too.
				// That check must be ensured 
				if (lIsland[idIsland].Surface > 0)
				{
					// Islands with a positive Surface are reversed through a new GRing rather than
					// on the lIsland entry, which other areas may also reference.
					GRing ring = new GRing(lIsland[idIsland]);
					ring.Reverse();  // For returning a CounterClockwise ring when Clocwise island
					this.Add(ring);
				}
				else
				{
					// Islands with zero or negative Surface are added as the very object held in
					// lIsland.
					this.Add(lIsland[idIsland]);
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// An island ring rebuilt from arcs, using the same 1-based index, reverse flag and shared-node
	/// removal as the DdmArea contour.
	/// </summary>
	public class DdmIsland : GRing 
	{
		public DdmIsland() 
		{
		}

		public DdmIsland(XPoint[] arr) :base(arr)
		{
		}
		public DdmIsland(GRing arr) :base(arr)
		{
		}

		#region Serializing
		/// <summary>
		/// Record: three Int32 ids that are skipped, the arc chain, then a trailing Int32 read only
		/// to advance the stream.
		/// </summary>
		public void Read(BinaryReader brd, DdmArc[] lArc) 
		{
			ReadIslandIds(brd);
			ReadIslandArcs(brd, lArc);
			int nins = brd.ReadInt32(); // unused label points
		}


		private void ReadIslandIds(BinaryReader brd) 
		{
			brd.ReadInt32(); //sIsla+1;
			brd.ReadInt32(); // jIsla+1;
			brd.ReadInt32();
		}
		private void ReadIslandArcs(BinaryReader brd, DdmArc[] lArc) 
		{
			int numArcs = brd.ReadInt32(); // n
			System.Collections.ArrayList lPoints = new System.Collections.ArrayList();

			bool bReverse = false;

			int idArc=-1;
			int iInicio=0;
			int numCount=0;
			for (int i = 0; i < numArcs; i++) 
			{
				bReverse = (brd.ReadInt32()==1?true:false);  // lrec1
				idArc = brd.ReadInt32()-1;
				if (i > 0){
					// If this is not the firts arc, we must remove the last element.
					// It's the node that joins two the ndArcs
					// Otherwise we'll have repeated nodes.
					lPoints.RemoveAt(lPoints.Count-1);
				}
				iInicio=lPoints.Count; // iniinc in QUIHO's Old code
				numCount=lArc[idArc].Count;
                lPoints.AddRange(lArc[idArc]); 
				if (bReverse == true)
				{
					lPoints.Reverse(iInicio, numCount);
				}
			}
			// Points are added to this ring itself, after any points it already holds.
			foreach(object p in lPoints)
			{
				this.Add((XPoint)p);
			}
		}
		#endregion
	}

    /// <summary>
    /// Owns the file stream during one ReadDDM call and exposes the arrays that call fills; each
    /// call replaces the arrays it reaches.
    /// </summary>
    public class DDMReader
    {
        /// <summary>
        /// Project header read from the DDM file itself; its Version decides whether a polyline
        /// count follows the entity counts.
        /// </summary>
        public PryReader PryDDM = new PryReader();
        /// <summary>
        /// Passed to the arc and text readers; -1 keeps stored coordinates. ReadDDM sets it from
        /// its argument just before entities are read.
        /// </summary>
        public Int16 Huso = -1;

        private FileStream fs;
        private BinaryReader brd;
        private DdmArc[] lArcs;
        private DdmText[] lTexts;
        private DdmIsland[] lIslands;
        private DdmArea[] lAreas;
        string idm = "";
        string idm1 = "";
        XBox box;

        /// <summary>
        /// Set by ReadNumEntities to the stored values minus one; numPlines is read only for
        /// version 2.0 and later.
        /// </summary>
        private Int32 numArcs;
        private Int32 numTexts;
        private Int32 numIslands;
        private Int32 numAreas;
        private Int32 numPlines;

        #region Propertyes
        public string Idm { get { return this.idm; } }
        public string Idm1 { get { return this.idm1; } }
        public XBox Box { get { return this.box; } }
        public DdmArea[] Areas { get { return this.lAreas; } }
        public DdmText[] Texts { get { return this.lTexts; } }
        public DdmArc[] Arcs { get { return this.lArcs; } }



        #endregion

        #region Business
        /// <summary>
        /// Works like the two-argument overload, but also requires this file's project identifier
        /// to equal that of comparePry, and throws before any entity is read when they differ.
        /// Every failure, that one included, is rethrown as a plain Exception whose message starts
        /// with the path, and the file is closed in all cases.
        /// </summary>
        public void ReadDDM(string pathName, PryReader comparePry, Int16 huso)
        {
            try
            {
                this.OpenFileDDM(pathName);
                this.ReadHeader();
                this.ReadPry();
                if (!ComparePry(comparePry))
                {
                    // This text ends up after the path prefix added by the catch below.
                    throw new System.Exception("PRY_NO_COMPAT:The project is not compatible");
                }
                this.ReadNumEntities();
                this.Huso = huso;
                this.ReadEntities();
            }
            catch (Exception e)
            {
                string strError = "Error procesando el fichero " + pathName + ".\n" + e.Message;
                Exception e1 = new Exception(strError);
                throw e1;
            }
            finally
            {
                this.CloseFileDDM();
            }
        }

        public void ReadDDM(string pathName, Int16 huso)
        {
            try
            {
                this.OpenFileDDM(pathName);
                this.ReadHeader();

                this.ReadPry();
                
                this.ReadNumEntities();
                this.Huso = huso;
                this.ReadEntities();
            }
            catch (Exception e)
            {
                string strError = "Error procesando el fichero " + pathName + ".\n" + e.Message;
                Exception e1 = new Exception(strError);
                throw e1;
            }
            finally
            {
                this.CloseFileDDM();
            }
        }


        #endregion

        #region File Open y Close
        /// <summary>
        /// Four doubles for the box come first, then two length-prefixed strings; ReadPry continues
        /// straight after them.
        /// </summary>
        private void ReadHeader()
        {
            this.ReadBox();
            this.ReadIDM();
        }

        private void OpenFileDDM(string pathName)
        {
            fs = new System.IO.FileStream(pathName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            brd = new System.IO.BinaryReader(fs);
        }

        private void ReadBox()
        {
            // The first pair read is the maximum corner and the second the minimum.
            XPoint Max = new XPoint(brd.ReadDouble(), brd.ReadDouble());
            XPoint Min = new XPoint(brd.ReadDouble(), brd.ReadDouble());
            this.box = new XBox(Max, Min);
        }

        private void ReadIDM()
        {
            // BinaryReader.ReadString expects a 7-bit encoded length prefix before the UTF-8
            // bytes.
            this.idm = brd.ReadString();
            this.idm1 = brd.ReadString();
        }

        private void ReadPry()
        {
            PryDDM.Read(brd);
        }

        /// <summary>
        /// Compares only the header identifier strings of the two projects.
        /// </summary>
        public bool ComparePry(PryReader comparePry)
        {
            return PryDDM.Compatible(comparePry);
        }

        /// <summary>
        /// The null checks matter when opening fails before the stream or the reader exists.
        /// </summary>
        private void CloseFileDDM()
        {
            if (this.brd != null)
            {
                this.brd.Close();
            }
            if (this.fs != null)
            {
                this.fs.Close();
            }
        }
        #endregion



        /// <summary>
        /// Four counts are always read, for arcs, texts, islands and areas in that order. From
        /// version 2.0 one more Int32 follows for polylines, and it must be consumed so the first
        /// arc record is read from the right offset.
        /// </summary>
        private void ReadNumEntities()
        {
            this.numArcs = this.ReadEntityCount();
            this.numTexts = this.ReadEntityCount();
            this.numIslands = this.ReadEntityCount();
            this.numAreas = this.ReadEntityCount();
            if (this.IsVersion2())
            {
                this.numPlines = brd.ReadInt32() - 1;
            }
        }

        private Int32 ReadEntityCount()
        {
            // Stored values are one more than the count, so 1 means no entities. A count is
            // rejected when it is negative or exceeds the remaining bytes divided by four, which
            // bounds the array sizes: with 40 bytes left, at most 10 is accepted.
            Int32 count = brd.ReadInt32() - 1;
            long remaining = this.fs.Length - this.fs.Position;
            if (count < 0 || count > remaining / sizeof(Int32))
            {
                throw new InvalidDataException("Número de entidades no válido en el fichero.");
            }
            return count;
        }

        /// <summary>
        /// Parses "major.minor" as major*100+minor: "2.0" gives 200 and true, "1.12" gives 112 and
        /// false. A version with no dot, or with non-numeric parts, throws from the index or from
        /// int.Parse.
        /// </summary>
        private Boolean IsVersion2()
        {
            string strVersion = PryDDM.Version;
            string[] lVersion = strVersion.Split('.');
            int version = 0;
            version = int.Parse(lVersion[0]) * 100 + int.Parse(lVersion[1]);
            return (version >= 200);
        }

        /// <summary>
        /// The order follows the file layout and is also required because islands and areas refer
        /// to arcs, and areas to islands and texts, by index into arrays filled earlier.
        /// </summary>
        private void ReadEntities()
        {

            this.ReadArcs();
            this.ReadTexts();
            this.ReadIslands();
            this.ReadAreas();
        }

        private void ReadArcs()
        {
            this.lArcs = new DdmArc[this.numArcs];
            for (int i = 0; i < this.numArcs; i++)
            {
                this.lArcs[i] = new DdmArc();
                this.lArcs[i].Read(this.brd, this.Huso);
            }
        }

        private void ReadTexts()
        {
            try
            {
                this.lTexts = new DdmText[this.numTexts];
                for (int i = 0; i < this.numTexts; i++)
                {
                    this.lTexts[i] = new DdmText();
                    DdmText t=this.lTexts[i];

                    t.Read(this.brd, this.Huso);

                    // In the MAP file, the second value of Layers identifies Stock Points
                    if (PryDDM.IdLayerIdFeature.ContainsKey(t.IdC ))
                    {
                        t.IdTema= (System.Collections.ArrayList) PryDDM.IdLayerIdFeature[t.IdC ];
                    }
                }
            }
            catch (Exception e)
            {
                // ReadDDM wraps this message once more with the file path.
                string strError = "Error leyendo los textos del fichero. \n" + e.Message;
                Exception e1 = new Exception(strError);
                throw e1;
            }
        }

        private void ReadIslands()
        {
            this.lIslands = new DdmIsland[this.numIslands];
            for (int i = 0; i < this.numIslands; i++)
            {
                this.lIslands[i] = new DdmIsland();
                this.lIslands[i].Read(this.brd, this.lArcs);
            }
        }

        private void ReadAreas()
        {
            this.lAreas = new DdmArea[this.numAreas];
            for (int i = 0; i < this.numAreas; i++)
            {
                this.lAreas[i] = new DdmArea();
                this.lAreas[i].Read(this.brd, this.lArcs, this.lIslands, this.lTexts );
            }
        }
    }
}
