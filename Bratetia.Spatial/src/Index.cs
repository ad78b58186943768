/*
 * Maps points and boxes inside a fixed square coordinate range onto a quadtree of up to 18 levels,
 * numbering cells in depth-first preorder so each cell's descendants occupy a contiguous run of
 * codes. ZCode picks the deepest level at which a box spans at most two cells per axis and returns
 * the code of the cell holding its lower-left corner. Overlapping turns a query box into a SQL
 * WHERE fragment: GenRangesLst collects codes level by level, Compact merges consecutive runs, and
 * GenSqlWhere writes them as equalities and BETWEEN ranges, followed by coordinate filters. Box
 * turns a code back into its cell rectangle.
 */
using System;
using System.Collections;
using Bratetia.Geometry;
using System.Text;
using System.Globalization;

namespace Bratetia.Spatial
{
	public class Index
	{
		int[] pow2L;//array largo de 2 elevado a i;
		/// <summary>
		/// NL[g] is the number of cells in the subtree under one level-g cell, itself included:
		/// NL[18]=1, NL[17]=5, NL[16]=21.
		/// </summary>
		long[] NL;
		const int G=18;
		private static Index instance=null;
		/// <summary>
		/// Cell-count threshold per level in GenRangesLst; it is also used as the initial capacity
		/// of its list.
		/// </summary>
		int nInt=250;
		private string ixFieldName="DN_IX";
		/// <summary>
		/// Both axes share this range, so the grid is square and GridValue uses the same bounds for
		/// x and y.
		/// </summary>
		public int MinCoor = (int)(-180.0 * Params.FacGeo);
		public int MaxCoor = (int)(180.0 * Params.FacGeo);
		

		private Index()
		{
			InitPow2L();
			InitNL();
		}

		/// <summary>
		/// Lazily creates one shared instance, so a change to IndexFieldName or NumInterv is seen
		/// by every caller.
		/// </summary>
		public static Index GetInstance() 
		{
			if (instance==null) 
			{
				instance=new Index();
			}
			return instance;
		}


		    
		private void InitPow2L()
		{
			pow2L = new int[G+1];
			int k=2;
			pow2L[0]=1;
			for(int i=1;i<=G;i++)
			{
				pow2L[i]=k*pow2L[i-1];
			}
		}

		private void InitNL()
		{
			NL = new long[G+1];

			NL[G]=1;
			for(int g=G;g>=1;g--)
			{
				NL[g-1]=1+4*NL[g];
			}				
		}

		public string IndexFieldName
		{
			get
			{
				return ixFieldName;
			}
			set
			{
				ixFieldName=value;
			}
		}
		
		public int NumInterv
		{
			get 
			{
				return nInt;
			}
			set
			{
				nInt=value;
			}
		}

		public double ZCode(GPoint p)
		{
			return ZCode(((XPoint)p).X,((XPoint)p).Y);
		}

		public double ZCode(XBox r)
		{
			return ZCode(r.P1.X,r.P1.Y,r.P2.X,r.P2.Y);
		}

		public string Overlapping(XBox r, int tipo)
		{
			return Overlapping(r.P1.X,r.P1.Y,r.P2.X,r.P2.Y, tipo);
		}

		private double ZCode(double x, double y)
		{
			return ZCode(x,y,x,y);
		}

		/// <summary>
		/// Orders each pair of corners and rounds outward to integers: [floor(min), ceil(max)] per
		/// axis, stored as x1, x2, y1, y2.
		/// </summary>
		private int[] NormalizeAndMakeInt(double x1, double y1, double x2, double y2)
		{
			if (x1 > x2) Utils.Swap(ref x1, ref x2);
			if (y1 > y2) Utils.Swap(ref y1, ref y2);

			int[] v = new int[4];

			v[0]=(int)Math.Floor(x1); v[1]=(int)Math.Ceiling(x2);
			v[2]=(int)Math.Floor(y1); v[3]=(int)Math.Ceiling(y2);
			return v;
		}

		private double ZCode(double x1, double y1, double x2, double y2)
		{
			CheckRange(x1,y1,x2,y2);
			int[] v = NormalizeAndMakeInt(x1,y1,x2,y2);

			int L=Level(v);

			return ZCode(v[0], v[2], L);				
		}

		/// <summary>
		/// Walks from the finest level upward until the box covers at most two grid cells in each
		/// axis; if no level from 18 to 1 qualifies, the loop leaves L at 0.
		/// </summary>
		private int Level(int[] v)
		{
			int L=G;
			//Buscar nivel
			for(;L>0;L--)
			{
				int i1 = GridValue(v[0],L);
				int j1 = GridValue(v[2],L);
				int i2 = GridValue(v[1],L);
				int j2 = GridValue(v[3],L);
			
				// Example: x grid values 5 and 7 are two cells apart and fail here; one level up
				// they become 2 and 3 and pass.
				if( (j2-j1<=1) && (i2-i1<=1) ) break;
			}
			return L;
		}

		private void CheckRange(double x1, double y1, double x2, double y2)
		{
			if (x1 < MinCoor || x2 > MaxCoor || y1 < MinCoor || y2 > MaxCoor) throw new ArgumentOutOfRangeException();
		}

		private string Overlapping(double x1, double y1, double x2, double y2, int tipo)
		{
			string sWhere="";
			CheckRange(x1,y1,x2,y2);
			int[] v = NormalizeAndMakeInt(x1,y1,x2,y2);

			SortedList lst = GenRangesLst(v);
			SortedList lstOut=Compact(lst);
			sWhere=GenSqlWhere(lstOut);
			// With tipo 1 the stored rows are points tested against the box; otherwise stored
			// boxes are kept when they intersect the query box.
			if (tipo==1)
				sWhere=sWhere+" AND DN_X <= "+x2.ToString(CultureInfo.InvariantCulture)+" AND DN_Y <= "+y2.ToString(CultureInfo.InvariantCulture)+" AND DN_X >= "+x1.ToString(CultureInfo.InvariantCulture)+" AND DN_Y >= "+y1.ToString(CultureInfo.InvariantCulture);
			else
				sWhere=sWhere+" AND DN_X1 <= "+x2.ToString(CultureInfo.InvariantCulture)+" AND DN_Y1 <= "+y2.ToString(CultureInfo.InvariantCulture)+" AND DN_X2 >= "+x1.ToString(CultureInfo.InvariantCulture)+" AND DN_Y2 >= "+y1.ToString(CultureInfo.InvariantCulture);
			return sWhere;
		}

		private SortedList GenRangesLst(int[] v)
		{
			SortedList lst=new SortedList(nInt);

			for(int g=1 ; g<=G; g++)
			{
				int he1 = GridValue(v[0],g);
				// An indexed box is coded by its lower-left cell yet may reach one cell right or
				// up, so the query starts one cell lower to catch boxes anchored just below or
				// left of it.
				if (he1 >0 ) he1--;
				int ve1 = GridValue(v[2],g);
				if (ve1 >0 ) ve1--;
				int he2 = GridValue(v[1],g);
				int ve2 = GridValue(v[3],g);
				// When the cell count passes nInt, or at the finest level, each cell's whole
				// subtree range is added, which ends the descent; otherwise only the exact cell
				// codes are added and finer levels are visited.
				bool b = ( (he2-he1+1)*(ve2-ve1+1) > nInt || g==G );
				
				for(int h = he1;h<=he2;h++)
				{
					for(int v1=ve1;v1<=ve2;v1++)
					{
						long asciiKey = ZCode(BitInterleave(h,v1),g);	
						long n = NL[g]-1;
						if (b)
							lst.Add(asciiKey,n);
						else
							lst.Add(asciiKey,(long)0);
					}
				}
				if( (he2-he1+1)*(ve2-ve1+1) > nInt ) break;
			}
			return lst;
		}
		
		private long ZCode(int i, int j, int L)
		{
			long k = KCode(i,j,L);	
			return ZCode(k,L);
		}
		
		/// <summary>
		/// Produces "(F=a OR (F BETWEEN b AND b+len) ...)" with F the index field name; a length of
		/// 0 means a single code.
		/// </summary>
		private string GenSqlWhere(SortedList lst)
		{
			//hacer un sql por cada uno de los elementos de la lista usando el indice
			StringBuilder sb = new StringBuilder(lst.Count*30);
			string sPre="";
			ushort n =(ushort) lst.Count;
			sb.Append('(');
			for(ushort i=0;i<n;i++)
			{
				long ini = (long)lst.GetKey(i);
				long len = (long)lst.GetByIndex(i);
				
				if (len    == 0)                
				{
					sb.Append(sPre+ixFieldName+"="+ini);
				}
				else
				{
					sb.Append(sPre+"("+ixFieldName+" BETWEEN "+ini+" AND "+(ini+len)+")");					
				}
				sPre=" OR ";
				
			}
			sb.Append(')');
			return sb.ToString();
		}

		
		/// <summary>
		/// Merges runs that follow each other: (10,0) then (11,4) becomes (10,5), covering 10..15.
		/// Relies on the list being sorted by start code and non-empty.
		/// </summary>
		private SortedList Compact(SortedList lst)
		{
			
			SortedList lstOut = new SortedList();
			long iniT=(long)lst.GetKey(0);
			long lenT=(long)lst.GetByIndex(0);
			lstOut.Add(iniT,lenT);
			long iniAcc=iniT;
			long lenAcc=lenT;
			ushort n =(ushort)lst.Count;
			for (ushort i=1;i<n;i++)
			{
				iniT=(long)lst.GetKey(i);
				lenT=(long)lst.GetByIndex(i);
				if ( (iniAcc+lenAcc+1)==iniT  )
				{
					lenAcc+=lenT+1;
					lstOut[iniAcc]=lenAcc;
				}
				else
				{
					lstOut.Add(iniT,lenT);
					iniAcc=iniT;
					lenAcc=lenT;
				}
			}
			return lstOut;
		}

		/// <summary>
		/// Preorder number of cell k at level L: level 1, k=0 gives 1; level 2, k=0 gives 2; level
		/// 1, k=1 gives 1+NL[1], just past the first level-1 subtree, which spans 1..NL[1].
		/// </summary>
		private long ZCode(long k, int L)
		{
			long ret;

			ret = L + k*NL[L];			
			long k0=k;
			long varSuma=0;
			for(int j=1;j<L;j++)
			{
				k0=k0>>2;
				varSuma+=k0;
			}
			
			ret=ret+varSuma;
			return ret;
			
		}

		private long KCode(int i, int j , int L)
		{
			if (L > G) throw new Exception("Nivel fuera de rango"); 
			return BitInterleave(GridValue(i,L),GridValue (j,L));
		}
		
		/// <summary>
		/// Interleaves the bits with i above j in each pair: i=1, j=0 gives 2; i=0, j=1 gives 1;
		/// both 1 give 3.
		/// </summary>
		private long BitInterleave(int i, int j)
		{

			long r=0;
			long mask=(1 << G);
			
			for (int k = G; k >= 0 ; k--)
			{                
				r = r << 2;  
				if ((mask & i) != 0) r = r | 2;
				if ((mask & j) !=0) r = r | 1;
				mask = mask >> 1;
			}  
			return r;
	  
		}

		/// <summary>
		/// Scales a coordinate to a cell index among 2^L cells; a value equal to MaxCoor gives 2^L,
		/// one past the last cell.
		/// </summary>
		private int GridValue(int v, int L)
		{
			double min = MinCoor;
			double max = MaxCoor;
			return (int)(pow2L[L] * ((v-min)/ (max-min)));
		}		

		/// <summary>
		/// Descends from the root, at each level choosing the child whose preorder run holds zCode;
		/// children of (is,js) are ordered (is,js), (is,js+1), (is+1,js), (is+1,js+1), with i along
		/// x and j along y.
		/// </summary>
		public XBox Box(double zCode)
		{			
			double x0 = MinCoor;
			double y0 = MinCoor;
			double x1 = MaxCoor;
			double y1 = MaxCoor;
			double height=0;
			double width=0;

			double iniAux1=0;
			double iniAux2=0;
			double endAux1=0;
			double endAux2=0;
			double divX=0;
			double divY=0;

			
			
			int var_is=0;
			int var_js=0;

			//CUADRADO(ZCODE=0)
			if (zCode==0) return new XBox(x0, y0,x1, y1);

			for(int L=1;L<=G;L++)
			{
						
			
				iniAux1=ZCodeCasilla(var_is,var_js, L);
				iniAux2=ZCodeCasilla(var_is,(var_js+1), L);
				endAux1 = ZCodeCasilla((var_is+1),var_js, L);
				endAux2 = ZCodeCasilla((var_is+1),(var_js+1), L);
				divX = (x1- x0)/2;
				divY = (y1- y0)/2 ;
					
				// Example: zCode 1 equals the first child code at level 1, so the lower-left
				// quadrant is returned.
				if( iniAux1<= zCode && zCode < iniAux2)
				{
					x0=x0;
					y0=y0;
					x1 = x0+divX;
					y1 = y0+divY;
					if (iniAux1==zCode) 
						return GeneraBox(x0, y0, x1, y1);
				}

					
				else if (iniAux2 <= zCode && zCode < endAux1 )
				{
					x0=x0;
					y0 = y0+divY;
					x1 = x0 + divX;
					y1 = y1;
					var_js+=1;

					if (iniAux2==zCode) 
						return GeneraBox(x0, y0, x1, y1);
				}
				else if(endAux1 <= zCode && zCode < endAux2)
				{
					x0 = x0+divX;
					y0 = y0;
					x1 = x1;
					y1 = y0+divY;
					var_is+=1;

					if (endAux1==zCode) 
						return GeneraBox(x0, y0, x1, y1);
				}
				else	
				{
					x0 = x0+divX;
					y0 = y0+divY;
					x1 = x1;
					y1 = y1;
					var_is+=1;
					var_js+=1;
					if (endAux2==zCode) 
						return GeneraBox(x0, y0, x1, y1);
				}
				// Doubles the cell indices so they address the children at the next level.
				var_is*=2; var_js*=2;
	
			}
	
			throw new Exception("zCode "+zCode.ToString()+" erroneo");
		}

		/// <summary>
		/// Decodes both codes to cell boxes, combines them with Union and codes the result with the
		/// same level rule as ZCode(XBox).
		/// </summary>
		public double GetOverlappingZCode(double zcode1, double zcode2)
		{
			XBox r1 = Box(zcode1);
			XBox r2 = Box(zcode2);
			r1.Union(r2);
			return ZCode(r1);
		}

		/// <summary>
		/// Rounds outward so the integer box still contains the cell.
		/// </summary>
		private XBox GeneraBox(double x1, double y1, double x2, double y2)
		{
			return new XBox(Math.Floor(x1), Math.Floor(y1), Math.Ceiling(x2), Math.Ceiling(y2));
		}

		
		private long ZCodeCasilla(int i, int j , int L)
		{
			long k = KCodeCasilla(i,j);			
			return ZCode(k,L);
		}

		private long KCodeCasilla(int i, int j)
		{
			
			return BitInterleave(i, j);
		}
		
	}

	
}
