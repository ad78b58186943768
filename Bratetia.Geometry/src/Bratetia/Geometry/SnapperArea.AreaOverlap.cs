namespace Bratetia.Geometry
{
	public partial class SnapperArea
	{
		internal partial class AreaOverlap
		{
			/// <summary>
			/// The points of ring <paramref name="ring"/> of the area from index <paramref name="from"/>
			/// to index <paramref name="to"/>, both included, going forward (backward for
			/// RingPart.Backward) and passing over the closing point.
			/// </summary>
			internal static GRing _recorrerRing(GArea ga, int ring, int from, int to, RingPart part)
			{
				GRing source = ga[ring];
				int n = source.Count - 1;
				int step = part == RingPart.Backward ? -1 : 1;
				GRing result = new GRing();
				int i = from;
				result.Add(source[i]);
				while (n > 0 && i != to)
				{
					i = (i + step + n) % n;
					result.Add(source[i]);
				}
				return result;
			}
		}
	}
}
