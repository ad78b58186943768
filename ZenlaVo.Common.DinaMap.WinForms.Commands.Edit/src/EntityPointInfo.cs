/*
 * Records where a picked point sits: its entity, its line, the point itself, and the index of the
 * segment start used for insertion.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit {
	public class EntityPointInfo {
		public EditEntity EditEntity { get; set; }
		public DoubleLine Line { get; set; }
		public DoublePoint Point { get; set; }
		public int IndexPoint { get; set; }
	}
}
