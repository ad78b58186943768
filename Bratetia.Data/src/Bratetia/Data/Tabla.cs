/*
 * Holds the building blocks of a paged table store with a spatial index. ValuesDat turns a column
 * value into raw bytes according to a type code, and tabCampos describes a column and derives a
 * hash bucket key for a value. CellCuad reads and writes index cell records through a CuadDisk
 * record on a StreamPag, each cell linking to at most two subcells. Rangee is an integer rectangle
 * that can grow to cover others, be halved along its longer side, and be tested for containment or
 * overlap. Util packs strings into byte arrays and compares byte runs.
 */
using System;
using System.Collections;

using Bratetia.Globalization;

using NetTopologySuite.Geometries;

using Internals;


namespace Bratetia.Data {
/// <summary>
/// ValuesDat
/// </summary>
public class ValuesDat
{	
	public tabCampos Column;
	public byte[] bytesDat;

	/// <summary>
	/// Type codes not handled here leave Column and bytesDat null. CHAR and VARCHAR need a string,
	/// or the cast throws. INT8 and UINT8 both go through Convert.ToByte, which throws
	/// OverflowException for values outside 0 to 255.
	/// </summary>
	public ValuesDat(tabCampos tC1,object v,short type) {
    switch(type) {
    case TipoDef.CHAR:
    case TipoDef.VARCHAR:
        ValuesDat1(tC1,(string)v);
        break;
    case TipoDef.INT32:
        ValuesDat1(tC1,Convert.ToInt32(v));
        break;
    case TipoDef.INT16:
        ValuesDat1(tC1,Convert.ToInt16(v));
        break;
    case TipoDef.INT64:
        ValuesDat1(tC1,Convert.ToInt64(v));
        break;
    case TipoDef.INT8:
    case TipoDef.UINT8:
        ValuesDat1(tC1,Convert.ToByte(v));
        break;
    case TipoDef.DATE:
        ValuesDat1(tC1,Convert.ToDateTime(v));
        break;
    case TipoDef.LONG:
        ValuesDat1(tC1,Convert.ToInt64(v));
        break;
    }

}

    public void ValuesDat1(tabCampos tC1,byte[] v)
    {
		Column=tC1;
		// The bytes are copied, so later changes to the caller's array do not reach this value.
		bytesDat=new byte[v.Length];
		Buffer.BlockCopy(v,0,bytesDat,0,v.Length);
	}

    public void ValuesDat1(tabCampos tC1,byte v)
    {
		Column=tC1;
		bytesDat=new byte[1];
		bytesDat[0]=v;
	}
    public void ValuesDat1(tabCampos tC1,string v)
    {
		Column=tC1;
		int i;
		// One byte per char keeps only the low 8 bits, so U+20AC becomes 0xAC; a null string
		// throws here.
		bytesDat=new byte[v.Length];
		char[] c=v.ToCharArray();
		for(i=0;i<v.Length;i++)
				bytesDat[i]=(byte)c[i];
	}

    public void ValuesDat1(tabCampos tC1,long v)
    {
		long[] a=new long[1];
		Column=tC1;
		a[0]=v;
		bytesDat=new byte[8];
		// Buffer.BlockCopy keeps machine byte order, so on a little-endian host 1 becomes 01 00 00
		// 00 00 00 00 00.
		Buffer.BlockCopy(a,0,bytesDat,0,8);
	}
    public void ValuesDat1(tabCampos tC1,int v)
    {
		int[] a=new int[1];
		Column=tC1;
		a[0]=v;
		bytesDat=new byte[4];
		Buffer.BlockCopy(a,0,bytesDat,0,4);
	}
    public void ValuesDat1(tabCampos tC1,short v)
    {
		short[] a=new short[1];

		Column=tC1;
		a[0]=v;
		bytesDat=new byte[2];
		Buffer.BlockCopy(a,0,bytesDat,0,2);
	}

    public void ValuesDat1(tabCampos tC1,DateTime v)
    {
		long[] a=new long[1];

		Column=tC1;
		// Only Ticks are stored; DateTime.Kind is not kept.
		a[0]=v.Ticks;
		bytesDat=new byte[8];
		Buffer.BlockCopy(a,0,bytesDat,0,8);
	}
}

/// <summary>
/// CellCuad
/// </summary>
public class CellCuad
{
    public ulong ParentPos;
	
    public ulong RangeStart;
    public uint sizeRan;
    public ulong DataStart;
    public uint sizeDat;
    public uint nElem;
	
    public uint level;
    public byte shortCoord ;
	
    public CellCuad[] subCells=new CellCuad[2];
    public CellCuad()
    {}
    public static void ReadAt(ulong pos,StreamPag sp,CellCuad cC,CuadDisk cD)  {
    
    // Copies the record's fields into cC; cD keeps the values it read, which callers may reuse.
    int error=cD.ReadRecord(sp,pos);
	cC.ParentPos=pos;
    cC.DataStart=cD.DataPos;
    cC.RangeStart=cD.RangePos;
    cC.sizeDat=cD.DataSize;
    cC.sizeRan=cD.RangeSize;
    cC.nElem=cD.ElemCount;
    }
	
    public void readWSubcells(ulong pos,StreamPag sp)  {
    
    CuadDisk cDisk=new CuadDisk();
    CellCuad cA=new CellCuad();
    ReadAt(pos,sp,cA,cDisk);
    // Saved now because reading subcell 0 below reuses cDisk and overwrites its fields. Only
    // subCells is updated; this cell's own fields are left unchanged.
    ulong cPos=cDisk.SubCell1Pos;
	
	    if(cDisk.SubCell0Pos!=0) {
		    if(subCells[0]==null) subCells[0]=new CellCuad();
		    ReadAt(cDisk.SubCell0Pos,sp,subCells[0],cDisk);
	    } else subCells[0]=null;

	    if(cPos!=0) {
		    if(subCells[1]==null) subCells[1]=new CellCuad();
		    ReadAt(cPos,sp,subCells[1],cDisk);
	    } else subCells[1]=null;
	
    }

    public void writePos(ulong pos,StreamPag sp)  {
    
	    CuadDisk cD=new CuadDisk();
        // Reading first means the record passed to write keeps the stored values of fields not set
        // here, such as the subcell positions.
        int error=cD.ReadRecord(sp,pos);
		
		cD.ElemCount=nElem;
		cD.DataPos=DataStart;
		cD.RangePos=RangeStart;
		cD.DataSize=sizeDat;
		cD.RangeSize=sizeRan;
		cD.write(sp,pos);
    }
}

public class CachePoint: object
{
	public int x;
	public int y;
	public CachePoint()
	{
	
	}
}

public class Rangee
{
	internal int MinX;
	internal int MinY;
	internal int MaxX;
	internal int MaxY;
	
	public Rangee(CachePoint p1,CachePoint p2)
	{
        MinX=((p1.x<p2.x) ? p1.x : p2.x);
        MinY=(p1.y<p2.y) ? p1.y : p2.y;
		MaxX=(p1.x>p2.x) ? p1.x : p2.x;
		MaxY=(p1.y>p2.y) ? p1.y : p2.y;
	}
	
	public Rangee()
	{ 
        // In the default unchecked context MinX+1 wraps to int.MinValue, giving an empty range
        // whose first addRan takes the added range's bounds exactly.
        MinX=MinY=int.MaxValue;MaxX=MaxY=MinX+1;
	}

	public Rangee(Rangee r)
	{Set(r.MinX,r.MinY,r.MaxX,r.MaxY);}
	
    public Rangee(int d1,int d2,int d3,int d4)
	{
		MinX=d1;MinY=d2;MaxX=d3;MaxY=d4;
	}
	
    public static int SizeOf()
	{
		// Four 4-byte ints.
		return 16;
	}
    
	internal void Reset()
    {
        MinX=MinY=int.MaxValue;
        MaxX=MaxY=MinX+1;
    }
    
	/// <summary>
	/// Indexes 0 to 3 are MinX, MinY, MaxX, MaxY; any other index gives 0.
	/// </summary>
	public int getC(short i)
	{switch(i)
		{
		case 0: return MinX;
		case 1: return MinY;
		case 2: return MaxX;
		case 3: return MaxY;
		}
		return 0;
	}

	public void addRan(Rangee ran)
	{
      if(ran.MinX<this.MinX) this.MinX=ran.MinX;
      if(ran.MinY<this.MinY) this.MinY=ran.MinY;
      if(ran.MaxX>this.MaxX) this.MaxX=ran.MaxX;
      if(ran.MaxY>this.MaxY) this.MaxY=ran.MaxY;
	}
	public void Set(int d1,int d2,int d3,int d4)
	{
		MinX=d1;MinY=d2;
		MaxX=d3;MaxY=d4;
	}
	public void SetR(Rangee r)
	{
		MinX=r.MinX;MinY=r.MinY;
		MaxX=r.MaxX;MaxY=r.MaxY;
	}
	public int Cut(short i,double mind)
	{
		//Corte de rangos secundarios
		int rang2_div_x=MaxX-MinX;
		int rang2_div_y=MaxY-MinY;
         // Splits the longer side, X on a tie. For an X span of 7 from 0 to 7, i=0 gives 0..4 and
         // i=1 gives 3..7, since 7/2 is 3.
         if(rang2_div_x>=rang2_div_y)
         {
             // Returns 0 with the range unchanged once the side is no longer than mind.
             if(rang2_div_x<=mind) return(0);
             if(i==0)
                 MaxX=MaxX-rang2_div_x/2;
             else MinX=MinX+rang2_div_x/2;
         }
         else
         {
             if(rang2_div_y<=mind) return(0);
             if(i==0)
                 MaxY=MaxY-rang2_div_y/2;
             else MinY=MinY+rang2_div_y/2;
         }
         return(1);
	}
	public bool Inside(Rangee ran)
	{
	// True when this range lies wholly within ran; shared edges count as inside.
	if(MinX>=ran.MinX && MaxX<=ran.MaxX &&
	MinY>=ran.MinY && MaxY<=ran.MaxY) return(true);
		return(false);
	}
	public bool Intersec(Rangee ran)
	{
		// Ranges that only touch on an edge count as intersecting.
		if(MaxX<ran.MinX || MinX>ran.MaxX ||
		MaxY<ran.MinY || MinY>ran.MaxY) return(false);
	return(true);
	}
}
    public class Util
    {

        public Util()
        {
        }

        public bool equal(byte[] b1, int off1, byte[] b2, int off2, int len)
        {
            // A len of 0 returns true.
            for(short k = 0; k < len; k++)
            {
                if(b1[off1 + k] != b2[off2 + k]) return(false);
            }
            
            return(true);
        }

        public void strToBit(string s,byte[] b)
        {
		    if(s==null)	{
			    b[0]=(byte)0;
			    return;
		    }
                // Length-prefixed: b needs s.Length+1 bytes and the prefix keeps only the low 8
                // bits of the length.
                b[0]=(byte)s.Length;
            
				for(short k=0;k<s.Length;k++)
                    b[k+1]=(byte)s[k];
        }
        public void strToBitSl(string s,byte[] b)
        {
		    if(s==null)	{
			    b[0]=(byte)0;
			    return;
		    }
            
				// Same as strToBit but without the length prefix, so b needs exactly s.Length
				// bytes.
				for(short k=0;k<s.Length;k++)
                    b[k]=(byte)s[k];
        }
        public string  bytToStr(byte[] Source, int off, int len)
        {
            // Uses the platform default encoding, so only ASCII text is sure to read back as
            // written by strToBit.
            return System.Text.Encoding.Default.GetString(Source,off,len);
        }
    }

/// <summary>
/// tabCampos
/// </summary>
public class tabCampos
{
    public int posBuff;
	
	public int len;
	public string name;
    public short tipoMem;
    public short tipoDyn;
    public short dc_order;
    public short isKey;
    public uint key;
    public short orden;
	
	public string vString;

    public byte extractOnly;		//Exclude to write when updating tuples

    internal short FieldFlags;
    internal Util Converter;
    internal byte[] KeyBytes =new byte[64];

    public tabCampos(short typeMem1,short typeDyn1,string name1,short orde)
	{
        tipoMem=typeMem1;
        tipoDyn=typeDyn1;
        name=name1;
		dc_order=orde;
        Converter=new Util();
	}
	
 	public void keyGet(object ob,uint maxhat)
 	{
		// Example: hash 1234 with maxhat 100 gives key 34 and quotient 12, stored as the digit
		// bytes of "12". A maxhat of 0 throws DivideByZeroException.
		uint hash1=(uint)ob.GetHashCode();

        key=hash1 % maxhat;
        uint div=hash1 / maxhat;

        // A zero quotient sets KeyBytes to null.
        if(div==0) { KeyBytes=null; return; }
        
        string s1=div.ToString();
        
        KeyBytes=new byte[s1.Length];
        
        Converter.strToBitSl(s1,KeyBytes);
	}


 	public void keyGetChar(string s,uint maxhat)
 	{
    try
    {
      // Integer columns hash the parsed int, so "007" and "7" share a key; text that fails to
      // parse, and any other type, hashes the string itself.
      switch(tipoMem)
      {
        case TipoDef.INT16:
        case TipoDef.INT8:
        case TipoDef.UINT8:
          keyGet((object)(Convert.ToInt32(s)),maxhat);
          break;
        case TipoDef.INT32:
          keyGet((object)(Convert.ToInt32(s)),maxhat);
          break;
        default:
          keyGet(s,maxhat);
          break;
      }
     
    }
    catch
    {
      keyGet(s,maxhat);
              
    }
 	}

}

/// <summary>
/// fIndex
/// </summary>
public class fIndex
{
    public short typeIndex;
    public int num;
	
	public ArrayList fields=new ArrayList(1);
    internal CacheEntry IndexRef;
	
	public fIndex(short type,int n)
	{
	typeIndex=type;
	num=n;
	}
}


}
