/*
 * Converts a six-bit permission integer into six flags and back: 1 read, 2 write, 4 delete, 8
 * execute, 16 create, 32 export. ToInt rebuilds the integer from the flags. ToString renders the
 * flags as a fixed six-character string with a dash for each cleared flag.
 */
namespace Bratetia.Data
{
	public class Mask
	{

		private bool _R = false;
		private bool _W = false;
		private bool _D = false;
		private bool _X = false;
		private bool _C = false;
		private bool _E = false;

		/// <summary>
		/// Bits above 32 are ignored. For example, 71 (64+4+2+1) sets read, write and delete, and
		/// ToInt then returns 7, not 71.
		/// </summary>
		public Mask ( int iMask)
		{
			if ((iMask & 1) == 1)
			{
				_R = true;
			}
			if ((iMask & 2) == 2)
			{
				_W = true;
			}
			
			if ((iMask & 4) == 4)
			{
				_D = true;
			}
			
			if ((iMask & 8) == 8)
			{
				_X = true;
			}
			if ((iMask & 16) == 16)
			{
				_C = true;
			}
			if ((iMask & 32) == 32)
			{
				_E = true;
			}
	
	
		}
		
		public int ToInt()
		{
			int iMask=0;
			
			
			if (_R) 
			{
				iMask+=1;
			}
			
			if (_W)
			{
				iMask+=2;
			}
			
			if (_D)
			{
				iMask+=4;
			}
			
			if (_X)
			{
				iMask+=8;
			}
			
			if (_C)
			{
				iMask+=16;
			}
			if (_E)
			{
				iMask+=32;
			}
			
			return iMask;

		}
		
		/// <summary>
		/// Letters always come in the order R, W, D, X, C, E; mask 5 gives "R-D---".
		/// </summary>
		public override string ToString()
		{
		
			string strMask="";
			
			if (_R) 
			{
				strMask+="R";
			}
			else{
				strMask+="-";
			}
			
			if (_W)
			{
				strMask+="W";
			}
			else{
				strMask+="-";
			}
			
			if (_D)
			{
				strMask+="D";
			}
			else{
				strMask+="-";
			}
			if (_X)
			{
				strMask+="X";
			}
			else{
				strMask+="-";
			}
			if (_C)
			{
				strMask+="C";
			}
			else{
				strMask+="-";
			}
			if (_E)
			{
				strMask+="E";
			}
			else{
				strMask+="-";
			}
			
			return strMask;

		}
		public bool CanRead 
		{
			get
			{
				return _R;
			}
			set
			{
				_R = value;
			}
		}

		public bool CanWrite 
		{
			get
			{
				return _W;
			}
			set
			{
				_W = value;
			}
		}

		public bool CanDelete 
		{
			get
			{
				return _D;
			}
			set
			{
				_D = value;
			}
		}
		public bool CanExecute 
		{
			get
			{
				return _X;
			}
			set
			{
				_X = value;
			}
		}
		public bool CanCreate 
		{
			get
			{
				return _C;
			}
			set
			{
				_C = value;
			}
		}
		public bool CanExport 
		{
			get
			{
				return _E;
			}
			set
			{
				_E = value;
			}
		}

		/// <summary>
		/// True only when both write and delete are granted; mask 6 gives true, mask 2 gives false.
		/// </summary>
		public bool AllowUpdate
		{
			get
			{
				if (CanWrite)
				{
					return CanDelete;
				}else{
					return false;
				}
				
			}
		}



	}
}
