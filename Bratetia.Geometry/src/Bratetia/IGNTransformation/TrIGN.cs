using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Bratetia.IGNTransformation
{
	/// <summary>
	/// ED50 / ETRS89 transformation by the shifts of an NTv2 grid (bilinear interpolation in the
	/// finest sub-grid holding the point). Coordinates are degrees, longitude first; results are
	/// rounded to the given number of decimals. A point outside the grid, or a grid file that is
	/// not there, gives false and leaves the point as it was.
	/// </summary>
	public class TrIGN
	{
		private class SubGrid
		{
			public double SLat, NLat, ELon, WLon, LatInc, LonInc;
			public int Columns;
			public float[] Shifts; // lat, lon shift (seconds, longitude positive west) per node
		}

		private readonly List<SubGrid> grids = new List<SubGrid>();
		private readonly int precision;

		public TrIGN(TransformationGrid grid, int precision)
		{
			this.precision = precision;
			string dir = Path.GetDirectoryName(typeof(TrIGN).Assembly.Location);
			string file = Path.Combine(dir, grid.ToString() + ".gsb");
			if (File.Exists(file))
				Load(file);
		}

		private void Load(string file)
		{
			using (BinaryReader br = new BinaryReader(File.OpenRead(file), Encoding.ASCII))
			{
				int numOrec = ReadRecordInt(br);
				br.ReadBytes(16);
				int numFile = ReadRecordInt(br);
				br.ReadBytes(16 * (numOrec - 3));
				for (int f = 0; f < numFile; f++)
				{
					br.ReadBytes(16 * 4); // SUB_NAME, PARENT, CREATED, UPDATED
					SubGrid g = new SubGrid();
					g.SLat = ReadRecordDouble(br);
					g.NLat = ReadRecordDouble(br);
					g.ELon = ReadRecordDouble(br);
					g.WLon = ReadRecordDouble(br);
					g.LatInc = ReadRecordDouble(br);
					g.LonInc = ReadRecordDouble(br);
					int count = ReadRecordInt(br);
					g.Columns = (int)System.Math.Round((g.WLon - g.ELon) / g.LonInc) + 1;
					g.Shifts = new float[count * 2];
					for (int i = 0; i < count; i++)
					{
						g.Shifts[2 * i] = br.ReadSingle();
						g.Shifts[2 * i + 1] = br.ReadSingle();
						br.ReadBytes(8); // accuracies
					}
					grids.Add(g);
				}
			}
		}

		private static int ReadRecordInt(BinaryReader br)
		{
			br.ReadBytes(8);
			int v = br.ReadInt32();
			br.ReadBytes(4);
			return v;
		}

		private static double ReadRecordDouble(BinaryReader br)
		{
			br.ReadBytes(8);
			return br.ReadDouble();
		}

		/// <summary>
		/// Shift (seconds) at an ED50 position, from the finest sub-grid holding it.
		/// </summary>
		private bool Shift(double lon, double lat, out double dLat, out double dLonWest)
		{
			dLat = dLonWest = 0;
			double latS = lat * 3600, lonW = -lon * 3600;
			SubGrid best = null;
			foreach (SubGrid g in grids)
				if (latS >= g.SLat && latS <= g.NLat && lonW >= g.ELon && lonW <= g.WLon
					&& (best == null || g.LatInc < best.LatInc))
					best = g;
			if (best == null)
				return false;

			double r = (latS - best.SLat) / best.LatInc, c = (lonW - best.ELon) / best.LonInc;
			int rows = best.Shifts.Length / 2 / best.Columns;
			int i = System.Math.Min((int)r, rows - 2), j = System.Math.Min((int)c, best.Columns - 2);
			double u = c - j, v = r - i;
			int n00 = i * best.Columns + j, n01 = n00 + 1, n10 = n00 + best.Columns, n11 = n10 + 1;
			for (int k = 0; k < 2; k++)
			{
				double s = (1 - u) * (1 - v) * best.Shifts[2 * n00 + k] + u * (1 - v) * best.Shifts[2 * n01 + k]
					+ (1 - u) * v * best.Shifts[2 * n10 + k] + u * v * best.Shifts[2 * n11 + k];
				if (k == 0) dLat = s; else dLonWest = s;
			}
			return true;
		}

		public bool ED50_2_ETRS89(double lon, double lat, out double lonf, out double latf)
		{
			double dLat, dLonW;
			lonf = lon;
			latf = lat;
			if (!Shift(lon, lat, out dLat, out dLonW))
				return false;
			latf = System.Math.Round(lat + dLat / 3600, precision);
			lonf = System.Math.Round(lon - dLonW / 3600, precision);
			return true;
		}

		/// <summary>
		/// The grid is indexed by ED50 positions, so the ED50 point is found by iterating the
		/// forward shift.
		/// </summary>
		public bool ETRS89_2_ED50(double lon, double lat, out double lonf, out double latf)
		{
			double x = lon, y = lat, dLat = 0, dLonW = 0;
			lonf = lon;
			latf = lat;
			for (int it = 0; it < 4; it++)
			{
				if (!Shift(x, y, out dLat, out dLonW))
					return false;
				y = lat - dLat / 3600;
				x = lon + dLonW / 3600;
			}
			latf = System.Math.Round(y, precision);
			lonf = System.Math.Round(x, precision);
			return true;
		}
	}
}
