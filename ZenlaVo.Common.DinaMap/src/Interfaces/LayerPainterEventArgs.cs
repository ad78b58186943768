/*
 * Event data for painting a layer: the visualization, the drawing surface passed as a plain
 * object, and the reason for the paint. All three are set by the constructor and stay settable.
 */
namespace ZenlaVo.Common.DinaMap.Interfaces
{
	using System;
	using ZenlaVo.Common.DinaMap.DocumentModel;

	public class LayerPainterEventArgs : EventArgs
	{
		public Visualization Visualization { get; set; }

		public Object Graphics { get; set; }
		public LayerPaintReason Reason { get; set; }

		public LayerPainterEventArgs(Visualization visualization, Object graphics, LayerPaintReason reason)
		{
			this.Visualization = visualization;
			this.Graphics = graphics;
			this.Reason = reason;
		}
	}
}
