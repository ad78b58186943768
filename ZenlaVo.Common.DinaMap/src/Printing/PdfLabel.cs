/*
 * Immutable pair of label text and an integer point, both fixed by the constructor.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Printing
{
    public class PdfLabel
    {	
		private string text;
        private IntPoint point;
		
		public PdfLabel( string text, IntPoint point)
		{
			this.text = text;
			this.point = point;
		}
		
		public string Text
		{
			get
			{
				return text;
			}
		}
		
		public IntPoint Point
		{
			get
			{
                return point;
			}
		}
	}
}
