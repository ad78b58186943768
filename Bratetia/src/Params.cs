/*
 * Process-wide settings held in public mutable static fields, so an assignment anywhere changes
 * what every later reader sees.
 */
using System;

namespace Bratetia
{
	public class Params
	{
		public Params() 
		{
		}

		public static GeometryStoragePrecision GeometryStoragePrecision = GeometryStoragePrecision.HIGH;
		public static byte Version = 0x01;
		public static double FacGeo = 11930464.0;
		public static string ProjectGuid = "{59EB87A5-69D3-4988-A941-D7C9DDE1EFB3}";
	}
}
