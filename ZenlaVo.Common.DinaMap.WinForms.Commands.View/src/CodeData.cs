/*
 * Pairs a code with its description; Text and ToString both return them joined by one space.
 */
using System;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CodeData
	{
		public String Code { get; set; }
		public String Desc { get; set; }

		public String Text
		{
			get { return Code + " " + Desc; }
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
