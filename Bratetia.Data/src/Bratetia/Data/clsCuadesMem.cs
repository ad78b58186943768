/*
 * Stores spatial elements in paged streams as a tree whose cells split their range in two, each
 * cell owning a chain of blocks for range records and another for element data. HeadBlock appends
 * variable-length entries to a chain, opening and linking a new block when the current one is
 * full. It also walks a chain, calling back for each live entry and skipping deleted ones. Cuad
 * places an element in the deepest fitting cell, writing the data before the range record that
 * points to it, and later pushes records down into child cells once a cell passes nelemMax.
 * HeadCache, ParamCuad and CuadDisk are fixed-size records read and written field by field in one
 * order.
 */
using System;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Bratetia.Preferences;
using Bratetia.Geometry;
using Bratetia.Spatial;

namespace Bratetia.Data {
	/// <summary>
	/// Cursor over one chain of blocks. Each block opens with a 16-byte header: an 8-byte link to
	/// the previously allocated block, where 0 ends the chain, and a 4-byte block size. Entries
	/// follow as a 4-byte mark, the entry bytes and a 4-byte zero. A positive mark means live, a
	/// negative mark is the negated size of a deleted entry, and zero ends the block.
	/// </summary>
	public class HeadBlock {
		/// <summary>
		/// After putElem this holds the start of the newest block; after ReadHeader it holds the
		/// link that readElems follows next.
		/// </summary>
		public ulong next;
		internal uint BlockSize;
		/// <summary>
		/// Bytes used in the current block, header included; 0 forces putElem to open a new block.
		/// </summary>
		public uint sizeWriten;
		internal ulong DataPos;
		byte newCell;
		public int mark;
		byte[] buffer = new byte[HeaderSize()];
		public HeadBlock() { }
		public HeadBlock(uint sizeB, ulong next, uint sizeW) {
			Set(sizeB, next, sizeW);
		}
		public static int HeaderSize() {
			return 16;
		}		
		public bool newCel() {
			if (newCell != 1) { return false; }
			return true;
		}
		public void Set(ulong next1, uint sizeW) {
			next = next1;
			sizeWriten = sizeW;
		}
		public void Set(uint sizeB1, ulong next1, uint sizeW) {
			Set(next1, sizeW);
			BlockSize = sizeB1;
		}
		public int write(StreamPag sp, ulong pos) {
			sp.writeD(pos, next);
			int i = sp.writeD(pos + 8, BlockSize);
			return 0;
		}
		/// <summary>
		/// Writes the mark, lon bytes of dat and then a zero mark, which ends the block for
		/// readElems until the next append overwrites it.
		/// </summary>
		public int writeIniFin(StreamPag sp, ulong pos, byte[] dat, int lon, int mark) {
			int i = 0;
			int j = sp.writeD(pos, mark);
			int x = sp.writeD(pos + sizeMark(), dat, lon);
			int k = sp.writeD(pos + sizeMark() + (ulong)lon, i);
			return 0;
		}
		/// <summary>
		/// pos is the entry's data position, so its mark sits 4 bytes earlier. Writing -size there
		/// makes readElems skip size bytes, so size must equal the stored entry length.
		/// </summary>
		public int delete(StreamPag sp, ulong pos, int size)
		{
			int mark = -size;
			int x = sp.writeD(pos - sizeMark() , mark);
			return 0;
		}
		public int ReadHeader(StreamPag sp, ulong pos) {
			if (sp.readD(pos, buffer, HeaderSize(), null) != 0) {
				return 1;
			}
			next = BitConverter.ToUInt64(buffer, 0);
			BlockSize = BitConverter.ToUInt32(buffer, 8);
			return 0;
		}
		public uint sizeMark() {
			return 4;
		}
		public static uint SizeMark() {
			return 4;
		}
		public delegate short funReadBlock(StreamPag sp, ulong posRead, ref uint size, object arg0, object arg1, object arg2);
		short readMark(StreamPag sp, ulong pos, ref int mark) {
			if (sp.readD(pos, this.buffer, (int)sizeMark(), null) != 0) {
				return 1;
			}
			mark = BitConverter.ToInt32(this.buffer, 0);
			return 0;
		}
		/// <summary>
		/// Visits every live entry of a chain from iniPos, following block links until one reads 0.
		/// funRead gets the data position and must set size to the entry length so the walk can
		/// step past it. The walk keeps its place in this object's next and BlockSize, so callbacks
		/// must append through another HeadBlock.
		/// </summary>
		public short readElems(StreamPag sp, ulong iniPos, funReadBlock funRead, object arg0, object arg1, object arg2) {
			short result;
			uint sizePos;
			uint totSizeRead = 0;
			uint sizeRead = 0;
			int mark = 0;

			for (ulong pBlock = iniPos; pBlock > 0; pBlock = next) {
				if (ReadHeader(sp, pBlock) != 0) {
					return 1;
				}
				mark = 1;
				for (sizePos = (uint)HeaderSize(); sizePos - 8 <= BlockSize && mark != 0; ) {
					ulong posRead = sizePos + pBlock;
					if (readMark(sp, posRead, ref mark) != 0) {
						return 1;
					}
					if (mark > 0) {
						this.mark = mark;
						if ((result = funRead(sp, posRead + sizeMark(), ref sizeRead, arg0, arg1, arg2)) != 0) {
							return result;
						}
					} else if (mark < 0) {
						sizeRead = (uint)-mark;
					}
					// The next mark lies 4 bytes past the entry: a 25-byte record at offset 16
					// puts the following mark at 16 + 4 + 25 = 45.
					totSizeRead = sizeMark() + sizeRead;
					sizePos = sizePos + totSizeRead;
				}
			}
			return 0;
		}
		public delegate ulong funReserve(StreamPag sp, ref uint size);
		public short putElem(StreamPag sp, byte[] belem, int lon, ref ulong nIni, ref uint sizeW) {
			return putElem(sp, belem, lon, ref nIni, ref sizeW, 1, null);
		}
		/// <summary>
		/// Appends to the chain whose start and fill the caller loaded with Set, and returns the
		/// possibly new start and fill through nIni and sizeW. The entry stays in the current block
		/// when fill + lon + two marks fits in BlockSize.
		/// </summary>
		public short putElem(StreamPag sp, byte[] belem, int lon, ref ulong nIni, ref uint sizeW, int mark, funReserve funRes)
		{
			HeaderSize();
			short mult;
			uint sizeMar;
			ulong ipos;
			if (sizeWriten + lon + 2 * sizeMark() <= BlockSize && sizeWriten > 0)
			{
				newCell = 0;	//añadir en mismo bloque

			}
			else
			{
				mult = 2; //+4 es writeIniFin (2 es mark y el -mark)
				sizeMar = sizeMark();
				// An oversized entry enlarges the block. With BlockSize 256 and lon 300, 2*4 + 16
				// + 300 = 324 exceeds 256, so the new size is 324 + 256 = 580; a BlockSize of 0
				// counts as 512.
				if (mult * sizeMar + HeaderSize() + lon > BlockSize)
				{ //caso elem+2md es > sizeBlock           

					if (sizeWriten > 0 && sizeWriten < BlockSize)
					{ //sizeBlock sobran
						this.BlockSize = (uint)(mult * sizeMark() + HeaderSize() + lon + (BlockSize == 0 ? 512 : BlockSize));
					}
					else
					{

						//bloqueNuevo Sizes: elem+2m+ tamañoBlock
						this.BlockSize = (uint)(mult * sizeMark() + HeaderSize() + lon + (BlockSize == 0 ? 512 : BlockSize));
					}

				}
				ulong tPos;
				if (funRes == null)
				{
					tPos = sp.reserve(BlockSize, 1);
				}
				else
				{
					tPos = funRes(sp, ref this.BlockSize);
				}
				ipos = tPos;
				// The header is written while next still holds the old chain start, so the new
				// block links back to it; next then becomes the new chain start.
				int x = write(sp, ipos);
				next = ipos;
				newCell = 1; // true;
				sizeWriten = (uint)HeaderSize();
			}
			// The fill grows by lon + 4 only, so the trailing zero mark is overwritten by the next
			// append.
			ipos = next + sizeWriten;
			DataPos = ipos + sizeMark();//ipos+writeIniFin
			writeIniFin(sp, ipos, belem, lon, mark);
			sizeWriten += (uint)(lon + sizeMark());

			nIni = next;
			sizeW = sizeWriten;
			return 0;
		}
	}

	/// <summary>
	/// Range record of one element: a byte with the point flag in its top bit and nTable in the low
	/// seven, then MinX and MinY, then MaxX and MaxY for boxes only, then the data position. ranRed
	/// is not part of the record.
	/// </summary>
	public class FormatRan {
		public byte nTable;
		public Rangee ran;
		public ulong posDat;
		public byte typeR;//=esR(Rango,boundBox) o esXY(rango de un punto))
		public Rangee ranRed;

		MemoryStream ms = new MemoryStream(size());
		BinaryWriter wr;
		BinaryReader rd;
		public FormatRan() {
			ran = new Rangee();
			ranRed = new Rangee();
			
			wr = new BinaryWriter(ms);
			rd = new BinaryReader(ms);
		}
		public int sizeR() {
			return sizeRS();
		}
		public int sizeRS() {
			// A box takes 8 + 1 + 4*4 = 25 bytes and a point 8 + 1 + 2*4 = 17, so typeR must be
			// set before asking for the size.
			return 8 + 1 + (typeR == 0 ? 4 : 2) * 4;
		}

		static int size() {
			return  280 + 1;
		}
		public uint sizeUR() {
			return System.Convert.ToUInt32(sizeR());
		}
		byte[] buff = new byte[32];
		public void Set(Rangee r, ulong pDat, byte nTab, byte typ) {
			ran.SetR(r);
			posDat = pDat;
			nTable = nTab;
			typeR = typ;
		}
		/// <summary>
		/// The flag byte is decoded first so that the remaining read length matches the stored
		/// type; a byte of 0x85 gives typeR 1 and nTable 5.
		/// </summary>
		public int read(StreamPag sp, ulong pos) {
			int x = sp.readD(pos, buff, 1, null);
			typeR = (byte)(buff[0] >> 7);
			nTable = (byte)((byte)(buff[0] << 1) >> 1);
			if (sp.readD(pos + 1, ms.GetBuffer(), sizeRS() - 1, ms) != 0) { return 1; }
			ran.MinX = rd.ReadInt32(); ran.MinY = rd.ReadInt32();
			if (typeR == 0) {
				ran.MaxX = rd.ReadInt32();
				ran.MaxY = rd.ReadInt32();
			} else
			{
				ran.MaxX = ran.MinX;
				ran.MaxY = ran.MinY;
			}
			posDat = rd.ReadUInt64();
			return 0;
		}
		/// <summary>
		/// Writes from offset 0 and returns the whole stream buffer, of which only the first
		/// sizeR() bytes belong to the record. nTable must stay below 128 or it collides with the
		/// point flag.
		/// </summary>
		public byte[] readB(short op) {
			ms.Seek(0, SeekOrigin.Begin);

			//Byte nTable: los puntos se marcan con nTable+128
			wr.Write((byte)(this.nTable + (this.typeR != 0 ? 128 : 0)));
			wr.Write(ran.MinX);
			wr.Write(ran.MinY);
			if (typeR == 0) {
				wr.Write(ran.MaxX);
				wr.Write(ran.MaxY);
			}
			wr.Write(posDat);
			return ms.GetBuffer();
		}
	}
	/// <summary>
	/// File header; only the fields that write emits are stored, in the same order ReadHeader
	/// decodes them.
	/// </summary>
	public class HeadCache {
		public int versionOpen;
		public int version = 13;
		/// <summary>
		/// Starts inverted, with Min at int.MaxValue and Max at int.MinValue, so it holds no point
		/// until set.
		/// </summary>
		public Rangee TotalRange = new Rangee(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
		public byte incremental;
		public byte privateUse;
		private Rangee ranGlobal = new Rangee();
		public ulong posCuad;
		public ulong posHash;
		public ulong posElem;
		public uint sizElem;
		public uint sizeNoGraf;
		public ulong posElemList;
		public ulong posHashDeleted;
		public ulong posParam;
		public ulong posDataSet;
		public ulong posDataSetDat;
		public DateTime creationDate;
		public DateTime modifDate;
		public int firstChange;
		public int lastChange;
		public short typeSelect;   //Tipo de selección. tstSelArea=0, tstSelMulti=1, 
							//				tstSelXY=2, tstSelNone=3
		public bool needWrite;
		MemoryStream ms = new MemoryStream(HeaderSize());
		BinaryWriter wr; 
		BinaryReader rd; 
		public HeadCache() {
			wr = new BinaryWriter(ms);
			rd = new BinaryReader(ms);
		}
		public static int HeaderSize() {
			// Two ranges, ten 8-byte values (eight positions and two tick counts), three 4-byte
			// ints and two bytes; it must match what write emits.
			return Rangee.SizeOf() * 2 + 10 * 8 + 3 * 4 + 1 + 1;
		}
		public void Set(Rangee rTot, Rangee rG, uint posCu, uint posH) {
			TotalRange.SetR(rTot); ranGlobal.SetR(rG);
			posCuad = posCu;
			posHash = posH;
		}
		public int ReadHeader(StreamPag sp, uint pos) {
			StreamPag sp1=sp;
			ulong pos1=pos;
			byte[] BB=ms.GetBuffer();
			int x=sp1.readD((long)pos1, BB, HeaderSize(), ms);
			version = rd.ReadInt32();
			versionOpen = version;
			incremental = rd.ReadByte();
			privateUse = rd.ReadByte();
			TotalRange.Set(rd.ReadInt32(), rd.ReadInt32(), rd.ReadInt32(), rd.ReadInt32());
			ranGlobal.Set(rd.ReadInt32(), rd.ReadInt32(), rd.ReadInt32(), rd.ReadInt32());
			posCuad = rd.ReadUInt64();
			posHash = rd.ReadUInt64();
			posElem = rd.ReadUInt64();
			sizElem = rd.ReadUInt32();
			posElemList = rd.ReadUInt64();
			posDataSet = rd.ReadUInt64();
			posDataSetDat = rd.ReadUInt64();
			posHashDeleted = rd.ReadUInt64();
			posParam = rd.ReadUInt64();
			creationDate = new DateTime(rd.ReadInt64());
			modifDate = new DateTime(rd.ReadInt64());
			lastChange= rd.ReadInt32();
			return 0;
		}
		public int write(StreamPag sp, uint pos) {
			ms.Seek(0, SeekOrigin.Begin);
			wr.Write(version);
			wr.Write(incremental);
			wr.Write(privateUse);
			wr.Write(TotalRange.MinX); wr.Write(TotalRange.MinY); wr.Write(TotalRange.MaxX); wr.Write(TotalRange.MaxY);
			wr.Write(ranGlobal.MinX); wr.Write(ranGlobal.MinY); wr.Write(ranGlobal.MaxX); wr.Write(ranGlobal.MaxY);
			wr.Write(posCuad);
			wr.Write(posHash);
			wr.Write(posElem);
			wr.Write(sizElem);
			wr.Write(posElemList);
			wr.Write(posDataSet);
			wr.Write(posDataSetDat);
			wr.Write(posHashDeleted);
			wr.Write(posParam);
			wr.Write(creationDate.Ticks);
			wr.Write(modifDate.Ticks);
			wr.Write(lastChange);
			int x=sp.writeD(pos, ms.GetBuffer(), HeaderSize());
			return 0;
		}		
	}
	/// <summary>
	/// Tree tuning values: chain block sizes, the cell capacity nelemMax, the insertion depth
	/// levelFirstExec, the minimum cut size minDcuad, and ranmax, the root cell's extent.
	/// </summary>
	public class ParamCuad {
		public uint sizeRanBlock;
		public uint sizeRanDat;
		public uint nelemMax;
		public uint levelFirstExec;
		public double minDcuad;
		/// <summary>
		/// Elements outside this extent fit no half of the root and stay in it.
		/// </summary>
		public Rangee ranmax = new Rangee(-1000000000, -1000000000, 1000000000, 1000000000);
		public ParamCuad() {
			sizeRanBlock = 256;	
			sizeRanDat = 4096;	
			levelFirstExec = 100;	
			nelemMax = 300;
			minDcuad = 10;
		}
		public ParamCuad(uint sizeBlo, uint sizeDat, uint lev, uint nelMax, double mind) {
			sizeRanBlock = sizeBlo;
			sizeRanDat = sizeDat;
			levelFirstExec = lev;
			nelemMax = nelMax;
			minDcuad = mind;
		}
		public int ParamSize() {
			// Four uints (16 bytes), one double (8 bytes) and the range.
			return Rangee.SizeOf() + 8 + 16;
		}
		public int write(StreamPag sp, ulong pos) {
			long x= sp.Writer.Seek(0, System.IO.SeekOrigin.Begin);
			sp.Writer.Write(this.sizeRanBlock);
			sp.Writer.Write(this.sizeRanDat);
			sp.Writer.Write(this.nelemMax);
			sp.Writer.Write(this.levelFirstExec);
			sp.Writer.Write(this.minDcuad);
			for (short i = 0; i < 4; i++) {
				sp.Writer.Write(ranmax.getC(i));
			}
			return sp.writeD(pos, ((MemoryStream)sp.Writer.BaseStream).GetBuffer(), this.ParamSize());
		}
		public int ReadParams(StreamPag sp, ulong pos) {
			int x = sp.readD(pos, ((MemoryStream)sp.Reader.BaseStream).GetBuffer(), this.ParamSize(), sp.Buffer);
			this.sizeRanBlock = sp.Reader.ReadUInt32();
			this.sizeRanDat = sp.Reader.ReadUInt32();
			this.nelemMax = sp.Reader.ReadUInt32();
			this.levelFirstExec = sp.Reader.ReadUInt32();
			this.minDcuad = sp.Reader.ReadDouble();
			this.ranmax.MinX=sp.Reader.ReadInt32();
			this.ranmax.MinY=sp.Reader.ReadInt32();
			this.ranmax.MaxX=sp.Reader.ReadInt32();
			this.ranmax.MaxY=sp.Reader.ReadInt32();
			return 0;
		}
	}
	/// <summary>
	/// Fixed 44-byte cell record holding the range and data chain starts, their fills, both child
	/// positions and the element count, in that order.
	/// </summary>
	public class CuadDisk {
		internal ulong RangePos;
		internal ulong DataPos;
		internal uint RangeSize;
		internal uint DataSize;
		internal ulong SubCell0Pos;
		internal ulong SubCell1Pos;
		internal uint ElemCount;
		MemoryStream ms = new MemoryStream(DiskSize());
		BinaryWriter wr;
		byte[] buffer = new byte[DiskSize()];
		public CuadDisk() {
			wr = new BinaryWriter(ms);
		}
		public static int DiskSize() {
			return 2 * 8 + 2 * 4 + 2 * 8 + 4;
		}
		public ulong posSubCel(short op) {
			if (op == 0)
				return this.SubCell0Pos;
			else
				return this.SubCell1Pos;
		}
		/// <summary>
		/// Copies into the reused buffer, so each call overwrites the array returned by the
		/// previous call.
		/// </summary>
		byte[] writeB() {
			ms.Seek(0 , System.IO.SeekOrigin.Begin);
			wr.Write(this.RangePos);
			wr.Write(this.DataPos);
			wr.Write(this.RangeSize);
			wr.Write(this.DataSize);
			wr.Write(this.SubCell0Pos);
			wr.Write(this.SubCell1Pos);
			wr.Write(this.ElemCount);
			long x=ms.Seek(0, System.IO.SeekOrigin.Begin);
			int y=ms.Read(buffer, 0, DiskSize());
			return buffer;
		}
		public void Set(ulong iniRan, ulong iniDat, uint sizeR, uint sizeD, ulong p0, ulong p1, uint nelems) {
			this.RangePos = iniRan;
			this.DataPos = iniDat;			
			this.RangeSize = sizeR;
			this.DataSize = sizeD;
			this.SubCell0Pos = p0;
			this.SubCell1Pos = p1;
			this.ElemCount = nelems;
		}
		public int write(StreamPag sp, ulong pos) {
			long x= sp.Writer.Seek(0, System.IO.SeekOrigin.Begin);
			
			sp.Writer.Write(this.RangePos);
			sp.Writer.Write(this.DataPos);
			sp.Writer.Write(this.RangeSize);
			sp.Writer.Write(this.DataSize);
			sp.Writer.Write(this.SubCell0Pos);
			sp.Writer.Write(this.SubCell1Pos);
			sp.Writer.Write(this.ElemCount);
			int x1 = sp.writeD(pos, ((MemoryStream)sp.Writer.BaseStream).GetBuffer(), DiskSize());
			return 0;
		}
		public int ReadRecord(StreamPag sp, ulong pos) {
			int x = sp.readD(pos, null, DiskSize(), sp.Buffer);
			this.RangePos = sp.Reader.ReadUInt64();
			this.DataPos = sp.Reader.ReadUInt64();
			this.RangeSize = sp.Reader.ReadUInt32();
			this.DataSize = sp.Reader.ReadUInt32();
			this.SubCell0Pos = sp.Reader.ReadUInt64();
			this.SubCell1Pos = sp.Reader.ReadUInt64();
			this.ElemCount = sp.Reader.ReadUInt32();
			return 0;
		}
	}
	public class Cuad {
		HeadBlock hb = new HeadBlock();
		public FormatRan fmRan = new FormatRan();
		ElemDat elemDat = new ElemDat(512,null);
		public ParamCuad paramC;
		/// <summary>
		/// Shared chain cursor, used for appends in putElemCuad and for marking moved records
		/// deleted.
		/// </summary>
		HeadBlock hb1;

		public CellCuad cuadIni = new CellCuad();
		
		StreamPag fRanA;
		StreamPag fDatA;
		
		public short modeCluster;
		/// <summary>
		/// When set to 1, getCuad reloads child links from sp and stops rather than creating a
		/// missing cell, and putElemCuad writes the cell back.
		/// </summary>
		public short forUpdate;	//Para posible escritura independiente
		public StreamPag sp;
		public Cuad(ParamCuad parC, HeadBlock hb1, StreamPag fRanA, StreamPag fDatA) {
			this.paramC = parC;
			this.hb1 = hb1;
			this.fRanA = fRanA;
			this.fDatA = fDatA;
		}
		/// <summary>
		/// Data is written first so that its position can go into the range record. hb1 is reloaded
		/// with Set before each chain, and putElem updates the cell's start and fill through ref.
		/// </summary>
		public short putElemCuad(FormatRan fmRan, byte[] elemb, int nb, ref ulong pDat) {
			CellCuad c = this.getCuad(fmRan.ran, this.cuadIni, this.paramC.ranmax, fmRan.ranRed, this.paramC.levelFirstExec, this.paramC.nelemMax, 1);
			this.hb1.Set(this.paramC.sizeRanDat, c.DataStart, c.sizeDat);
			this.hb1.putElem(this.fDatA, elemb, nb, ref c.DataStart, ref c.sizeDat);
			fmRan.posDat = this.hb1.DataPos;
			pDat = this.hb1.DataPos;
			this.hb1.Set(this.paramC.sizeRanBlock, c.RangeStart, c.sizeRan);
			short x = this.hb1.putElem(this.fRanA, fmRan.readB(1), fmRan.sizeR(), ref c.RangeStart, ref c.sizeRan);
			c.nElem++;
			if (this.forUpdate == 1) {
				c.writePos(c.ParentPos, this.sp);
			}
			return 0;
		}
		/// <summary>
		/// Takes a half when Cut on it returns 1 and the element lies inside it, so an element
		/// straddling both halves stays put. Descent continues below levelMax levels, while the
		/// cell holds nelemMax or more, or, with cut set to 1, while it has children. ranRed gets
		/// the offset from the cell's min corner plus the width and height: box (120,40)-(130,55)
		/// in a cell starting at (100,0) gives 20, 40, 10, 15.
		/// </summary>
		public CellCuad getCuad(Rangee ranEle, CellCuad cIni, Rangee ranIni, Rangee ranRed, uint levelMax, uint nelemMax, short cut) {
			CellCuad c = cIni; short flag = 1; Rangee ran1 = new Rangee(ranIni); Rangee r; short s;
			for (uint i = 0; flag != 0 && (i < levelMax || (c.nElem >= nelemMax || (cut== 1 && (c.subCells[0] != null || c.subCells[1] != null)))); i++) {
				if (forUpdate == 1)
					c.readWSubcells(c.ParentPos, this.sp);
				s = 0; flag = 0; r = new Rangee();
				for (; flag == 0 && s < 2; s++) {
					r.SetR(ran1);
					if (r.Cut(s, this.paramC.minDcuad) == 1) { //Hay una mejora
						if (ranEle.Inside(r)) {
							//Bajo por este nivel
							if (c.subCells[s] == null) {
								if (forUpdate == 1) {
									return c;
								} else
									c.subCells[s] = new CellCuad();
							}
							c = c.subCells[s]; flag = 1; ran1.SetR(r);
						} 
					}
				}
			}
			ranRed.MinX = ranEle.MinX - ran1.MinX; ranRed.MinY = ranEle.MinY - ran1.MinY;
			ranRed.MaxX = ranEle.MaxX - ranEle.MinX; ranRed.MaxY = ranEle.MaxY - ranEle.MinY;
			return c;
		}
		//Pasará por todos los cuadros y se llamará funcion fun, con el paso de parametro param.
		//Ademas estos son los parametros de fun: iniCelda, level, ranCelda y param.
		public delegate short funTree(CellCuad iC, uint level, Rangee ran, object param);
		/// <summary>
		/// Visits each cell before its children and returns the first nonzero result at once.
		/// </summary>
		public short passTree(CellCuad iC, uint level, Rangee ran, funTree fun, object param) {
			short r; Rangee rr = new Rangee();
			if ((r = fun(iC, level, ran, param)) != 0) {
				return r;
			}
			for(short i=0;i<2;i++){
				if (iC.subCells[i] != null) {
					rr.SetR(ran);
					int h = rr.Cut(i, 0);
					if ((r = passTree(iC.subCells[i], level + 1, rr, fun, param))!=0) {
						return r;
					}
				}
			}
			return 0; 
		}
		public short writedownCel() {
			if (redistributeCell(this.cuadIni, this.paramC.nelemMax, this.paramC.ranmax) != 0)
				return 1;
			return 0;
		}
		/// <summary>
		/// Callback for readElems with arg0 the cell, arg1 nelemMax and arg2 the cell's range. When
		/// a deeper target is found, the record is appended to the target's chain and the old entry
		/// marked deleted, while the data stays where it is because the record keeps posDat.
		/// </summary>
		private short redistributeElem(StreamPag sp, ulong pos, ref uint size, object arg0, object arg1, object arg2) {
			CellCuad cell = (CellCuad)arg0;
			Rangee ran = (Rangee)arg2;
			uint nelemMax = (uint)arg1;
			short cut;
			// cut is 0 only when the cell holds exactly nelemMax, so fullness alone then drives
			// descent; otherwise existing children also pull the record down.
			cut = (short)(cell.nElem == nelemMax ? 0 : 1);
			if (this.fmRan.read(this.fRanA, pos) != 0) {
				return 1;
			}
			size = (uint)this.fmRan.sizeR();
			CellCuad target = getCuad(this.fmRan.ran, cell, ran, this.fmRan.ranRed, 0, nelemMax, cut);
			if (cell != target) {
				this.hb.Set( this.paramC.sizeRanBlock, target.RangeStart, target.sizeRan);
				this.hb.putElem(this.fRanA, this.fmRan.readB(0), this.fmRan.sizeR(), ref target.RangeStart, ref target.sizeRan);
				target.nElem++;
				int x1 = this.hb1.delete(this.fRanA, pos, this.fmRan.sizeR());
				cell.nElem--;
			}
			return 0;
		}
		/// <summary>
		/// Scans a cell only when it is over capacity, or at capacity with children, then recurses
		/// into each child with its half of ran. Parents go first, so pushed-down records are
		/// checked again in their new cell. A fresh HeadBlock does the walk so that appends through
		/// hb do not disturb its position.
		/// </summary>
		private short redistributeCell(CellCuad cell, uint nelemMax, Rangee ran) {
			short n;
			HeadBlock headBlock = new HeadBlock();
			Rangee subRan = new Rangee(); 
			if (cell.nElem > nelemMax || (cell.nElem == nelemMax && (cell.subCells[0] != null || cell.subCells[1] != null))) {
				if (headBlock.readElems(this.fRanA, cell.RangeStart, this.redistributeElem, cell, nelemMax, ran) != 0) {
					return 1;
				}
			}
			for(n=0;n<2;n++){
				if(cell.subCells[n]!=null){
					subRan.SetR(ran);
					subRan.Cut(n, 0);
					if(this.redistributeCell(cell.subCells[n], nelemMax, subRan)!=0){
						return 1;
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Returns a new empty cell that is not linked into the tree.
		/// </summary>
		public CellCuad getCuadAdd(Rangee ran) {
			return new CellCuad();
		}
	}
}
