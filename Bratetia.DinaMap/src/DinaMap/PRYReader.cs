/*
 * Parses a DinaMap project header into lookup tables of layers and features, either from its own
 * file or from a BinaryReader positioned inside a DDM file. The first string must start with
 * "DINAMAP", in any case, and contain ':'; the text after the first ':' becomes Version, and the
 * next string is the identifier that Compatible compares. Layers map name to id, features map name
 * to id and to a GType, and relations group feature ids by layer id. The properties return new
 * SortedList copies of these tables.
 */
using System;
using System.IO;
using System.Collections;

using Bratetia.Geometry;

namespace Bratetia.DinaMap
{
	/// <summary>
	/// Permite traer la informacion de un PRY
	/// </summary>
	public class PryReader
	{
		public string Path="";

		SortedList featuresNameId = new SortedList();
		SortedList featuresNameTopo = new SortedList();
		SortedList idLayerIdFeature = new SortedList();
		SortedList layerNameLayerId = new SortedList();

		private string hdIdentify = "";
		private string version = "";
		
		public PryReader(){}

		/// <summary>
		/// Path is set before opening; the reader and the stream are closed even when parsing
		/// throws.
		/// </summary>
		public void Read(string path)
		{
			FileStream fs=null;
			BinaryReader brd=null;
			this.Path=path;
			try 
			{
				fs=new FileStream(path, FileMode.Open, FileAccess.Read);
				brd=new BinaryReader(fs);
				this.Read(brd);
			}
			finally
			{
				if (brd!=null){brd.Close();}
				if (fs!=null){fs.Close();}
			}
		}

		public void Read(BinaryReader brd)
		{
			HeaderRead(brd);
			ReadLayers(brd);
			ReadFeatures(brd);
		}

		/// <summary>
		/// Versions and tables are ignored; only the identifier strings are compared.
		/// </summary>
		public bool Compatible(PryReader pry)
		{
			return(hdIdentify == pry.hdIdentify);
		}

		private void HeaderRead(BinaryReader brd) 
		{
			string hd = brd.ReadString(); // WARNING: hay que probar el texto es de 10 palabras
			if (!IsDM(hd) || hd.IndexOf(':') < 0) 
			{
				throw new System.FormatException();  // WARNING: NEW EXCEPTION CLASS
			}
            // The version is the text between the first and second ':', so "DINAMAP:2.1" gives
            // "2.1".
            version = hd.Split(':')[1];
			hdIdentify = brd.ReadString(); //hdIdentify
			brd.ReadDouble(); //sBase
			brd.ReadString(); //hdSName
			brd.ReadInt32(); //lFecha
			brd.ReadInt32(); //lHora
			ReadDirectories(brd);
		}


		private void ReadDirectories(BinaryReader brd) 
		{
			int numDirs=4;
			for (int i = 0; i < numDirs; i++) 
			{
				brd.ReadString(); // Tablet/image/xsection/sdb directory
			}
		}
		private Boolean IsDM(string hd) 
		{
			string[] bff = hd.Split(':');
			if (bff[0].ToUpper () != "DINAMAP") 
			{
				return false;
			}
			return true;
		}
        private void ReadLayers(BinaryReader brd)
		{
			layerNameLayerId.Clear();
			int numLayers = brd.ReadInt32();
			for (int i = 0; i < numLayers;i++) 
			{
				LayerValue(brd);
			}
            
		}
		/// <summary>
		/// Layer record: an Int32 id, a name, fourteen Int32 values and eight bytes that are
		/// skipped, then one more string. A repeated name keeps the first id.
		/// </summary>
		private void LayerValue(BinaryReader brd) 
		{
			int layerId=brd.ReadInt32();
			string layerName=brd.ReadString();
			this.AddLayerNameId(layerName, layerId);
			ReadNumInt32(brd, 14);
			ReadNumByte(brd, 8);
			brd.ReadString();  // USER STRING??
		}
		private void ReadNumInt32(BinaryReader brd, int number)
		{
			int val = 0;
			for (int i=0; i < number; i++)
				val = brd.ReadInt32();
		}
		private void ReadNumByte(BinaryReader brd, int number)
		{
			byte val;
			for (int i=0; i < number; i++)
				val = brd.ReadByte();
		}

		private void ReadFeatures(BinaryReader brd)
		{
			featuresNameId.Clear();
			featuresNameTopo.Clear();
			this.FeatureValues(brd);
			this.FeatureRelations(brd);
		}

		private void FeatureValues(BinaryReader brd)
		{
			int numFeatures = brd.ReadInt32();
			for (int i = 0; i < numFeatures; i++) 
			{
				ReadFeatureVal(brd);
			}

		}
		/// <summary>
		/// Feature record: id, topology code, name, then four Int32 values that are skipped.
		/// </summary>
		private void ReadFeatureVal(BinaryReader brd) 
		{
			int id = brd.ReadInt32();
			int topo = brd.ReadInt32();
			string name = brd.ReadString();
			brd.ReadInt32(); // jlc id like id
			brd.ReadInt32(); // jlc topo like topo
			brd.ReadInt32(); // dPlt layer?
			brd.ReadInt32(); // dRPlt  clau pointer to layer?
			this.AddNameId(name, id);
			this.AddNameTopo(name, topo);
		}
		private void AddNameId(string name, int id)
		{
			if (!featuresNameId.Contains(name)) 
			{
				featuresNameId.Add(name, id);
			}
		}
		private void AddLayerNameId(string name, int id)
		{
			if (!layerNameLayerId.Contains(name)) 
			{
				layerNameLayerId.Add(name, id);
			}
		}
		/// <summary>
		/// Topology 0 is Area, 2 is Pline, and 1 or any other code is Point; only the first entry
		/// for each name is kept.
		/// </summary>
		private void AddNameTopo(string name, int topo)
		{
			GType tp = GType.Point; //T_POINT;
			if (topo == 0 ){
                tp = GType.Area; //T_AREA;
			} else if (topo == 1) {
                tp = GType.Point; //T_POINT;
            }
			else if (topo == 2) { 
				tp = GType.Pline; //T_PLINE;
			}
			if (!featuresNameTopo.Contains(name)) 
			{
			featuresNameTopo.Add(name, tp);
			}
		}


		private void FeatureRelations(BinaryReader brd)
		{
			int numRel = brd.ReadInt32();
			for (int i = 0; i < numRel; i++) 
			{
				this.ReadFeatureRelations(brd);
			}
		}

		/// <summary>
		/// Feature ids are grouped into one ArrayList per layer, and duplicates are kept.
		/// ReadFeatures does not clear this table, so a second Read on the same instance appends to
		/// the existing lists.
		/// </summary>
		private void ReadFeatureRelations(BinaryReader brd)
		{
			int idFeature = brd.ReadInt32();
			int idLayer = brd.ReadInt32();
			ArrayList lNumFeatures;
			if (this.idLayerIdFeature.Contains(idLayer)) 
			{
				lNumFeatures=(ArrayList)this.idLayerIdFeature[idLayer];
			}
			else 
			{
				lNumFeatures=new ArrayList();
				idLayerIdFeature.Add(idLayer, lNumFeatures);
			}
			lNumFeatures.Add(idFeature);

		}

		public string HdIdentify
		{
			get
			{
				return hdIdentify;
			}
		}

		public string Version
		{
			get
			{
				return version;
			}
		}

		public SortedList FeaturesNameId
		{
			get
			{
				return new SortedList(this.featuresNameId);
			}
		}
		public SortedList IdLayerIdFeature
		{
			get
			{
				return new SortedList(this.idLayerIdFeature);
			}
		}
		public SortedList LayerNameLayerId
		{
			get
			{
				return new SortedList(this.layerNameLayerId);
			}
		}
		public SortedList FeaturesNameTopo
		{
			get
			{
				return new SortedList(this.featuresNameTopo);
			}
		}
	}

}
