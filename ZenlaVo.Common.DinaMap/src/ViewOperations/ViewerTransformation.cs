/*
 * Converts between vector coordinates in the document's SRID and integer viewer coordinates. It
 * keeps the requested vectorBox and the viewerBox, and Recalculate derives from them one uniform
 * scaleFactor plus translations. These fit the vector box inside the viewer while keeping its
 * aspect ratio, and vectorBoxAdjusted is widened to the full viewer extent. Changing SRID,
 * VectorBox or ViewerBox runs Recalculate, which also replaces FastTrfGroup so cached
 * transformations match the new box. Vector Y grows upward while viewer Y grows downward.
 */
using System;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
namespace ZenlaVo.Common.DinaMap.ViewOperations
{
	public class ViewerTransformation : IViewerTransformation
	{
		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly Visualization view;
		private IntBox viewerBox;
		private BoxEntity vectorBox;
		private BoxEntity vectorBoxAdjusted;
		private double scaleFactor;
		private double translateX;
		private double translateY;
		public FastTransformationGroup FastTrfGroup
		{
			get;
			private set;
		}
		public int Level
		{
			get;
			set;
		}
		public event EventHandler Updated = delegate
		{
		};
		public ViewerTransformation(Visualization view, IntBox viewerBox)
		{
			this.view = view;
			this.viewerBox = viewerBox;
			this.SRID = view.Document.SRID;
			this.geoTrfFactory = view.GeoTrfFactory;
			this.FastTrfGroup = new FastTransformationGroup(this, this.geoTrfFactory);
		}
		public SridInfo SridInfo
		{
			get;
			private set;
		}
		public int SRID
		{
			get
			{
				return this.SridInfo.Srid;
			}
			set
			{
				// Setting the same SRID again does nothing. Otherwise the stored vectorBox goes
				// back through SetVectorBox, which projects it from its old SRID into the new one.
				if (this.SridInfo != null && this.SridInfo.Srid == value)
				{
					return;
				}
				this.SridInfo = new SridInfo(value);
				if (this.vectorBox != null)
				{
					this.SetVectorBox(this.vectorBox);
				}
			}
		}
		public BoxEntity VectorBox
		{
			get
			{
				// Returns a copy of the widened visible box, not the box that was requested.
				if (this.vectorBoxAdjusted != null)
				{
					return new BoxEntity(this.vectorBoxAdjusted);
				}
				return null;
			}
			set
			{
				this.SetVectorBox(value);
			}
		}
		public IntBox ViewerBox
		{
			get
			{
				if (this.viewerBox != null)
				{
					return new IntBox(this.viewerBox);
				}
				return null;
			}
			set
			{
				if (!this.viewerBox.Equals(value))
				{
					this.viewerBox = value;
					this.Recalculate();
				}
			}
		}
		public double Escala
		{
			get
			{
				// Inversely proportional to scaleFactor, so doubling the zoom halves this value.
				return 10000.0 / this.scaleFactor / 1.45;
			}
		}
		public double AreaVisible
		{
			get
			{
				// Returns 0 when there is no box or it has NaN bounds. Otherwise the box is
				// projected to a UTM SRID before its area is taken. A geographic SRID picks its
				// zone from the box center X directly. A projected but non-UTM SRID first converts
				// the center to WGS84 to choose the zone.
				DoubleBox box = this.vectorBoxAdjusted;
				if (box == null)
				{
					return 0.0;
				}
				if (double.IsNaN(box.XMin) || double.IsNaN(box.YMin) || double.IsNaN(box.XMax) || double.IsNaN(box.YMax))
				{
					return 0.0;
				}
				if (!this.SridInfo.IsProjected)
				{
					int sridProjectedToUtm = this.SridInfo.GetSridProjectedToUtm(box.Center.X);
					box = this.geoTrfFactory.CreateProjector(this.SRID, sridProjectedToUtm, Mallas.ED50_3).Trf(box);
				}
				else if (!this.SridInfo.IsUtmProjected)
				{
					double x = this.geoTrfFactory.CreateProjector(this.SRID, SridInfo.WGS84, Mallas.ED50_3).Trf(box.Center).X;
					int restrictedUtmZone = SridInfo.GetRestrictedUtmZone(x);
					int sRIDProjectedToUtm = SridInfo.GetSRIDProjectedToUtm(SridInfo.WGS84, restrictedUtmZone);
					box = this.geoTrfFactory.CreateProjector(this.SRID, sRIDProjectedToUtm, Mallas.ED50_3).Trf(box);
				}
				return box.Width * box.Height;
			}
		}
		private void SetVectorBox(BoxEntity box)
		{
			if (box == null)
			{
				return;
			}
			// An SRID below 1 counts as unset and is written onto the passed box itself.
			if (box.SRID < 1)
			{
				box.SRID = this.SridInfo.Srid;
			}
			else if (box.SRID != this.SridInfo.Srid)
			{
				IGeoTrf trf = this.geoTrfFactory.CreateProjector(box.SRID, (int)this.SridInfo, Mallas.ED50_3);
				box = new BoxEntity((int)this.SridInfo, trf.Trf(box));
			}
			// The comparison is against the adjusted box, so assigning back the box returned by
			// VectorBox changes nothing.
			if (box.Equals(this.vectorBoxAdjusted))
			{
				return;
			}
			this.vectorBox = box;
			// vectorBoxAdjusted equals the request until Recalculate widens it. It stays that way
			// if viewerBox is null.
			this.vectorBoxAdjusted = box;
			this.Recalculate();
		}
		private void Recalculate()
		{
			if (this.vectorBox == null || this.viewerBox == null)
			{
				return;
			}
			this.FastTrfGroup = new FastTransformationGroup(this, this.geoTrfFactory);
			double width = this.vectorBox.Width;
			double height = this.vectorBox.Height;
			double vectorAspect = width / height;
			int viewerWidth = this.viewerBox.Width;
			int viewerHeight = this.viewerBox.Height;
			double viewerAspect = (double)viewerWidth / (double)viewerHeight;
			// The side with the tighter fit sets the scale. Example: a vector box of 0..1000 by
			// 0..500 (aspect 2) in an 800x600 viewer (aspect 1.33) gives scale 800/1000 = 0.8.
			// Then translateX = 0 and translateY = (600+400)/2 = 500, so y = 0 maps to row 500 and
			// y = 500 maps to row 100, centred vertically. halfHeight 375 widens the adjusted Y
			// range to -125..625.
			if (vectorAspect < viewerAspect)
			{
				this.scaleFactor = (double)viewerHeight / height;
			}
			else
			{
				this.scaleFactor = (double)viewerWidth / width;
			}
			double xMin = this.vectorBox.XMin;
			double xMax = this.vectorBox.XMax;
			double yMin = this.vectorBox.YMin;
			double yMax = this.vectorBox.YMax;
			this.translateX = ((double)viewerWidth - (xMin + xMax) * this.scaleFactor) / 2.0;
			this.translateY = ((double)viewerHeight + (yMin + yMax) * this.scaleFactor) / 2.0;
			double halfWidth = (double)viewerWidth / 2.0 / this.scaleFactor;
			double halfHeight = (double)viewerHeight / 2.0 / this.scaleFactor;
			DoublePoint center = this.vectorBox.Center;
			this.vectorBoxAdjusted = new BoxEntity(this.SRID, center.X - halfWidth, center.Y - halfHeight, center.X + halfWidth, center.Y + halfHeight);
		}
		private int VectorToViewerX(double x)
		{
			// The cast truncates toward zero rather than rounding.
			return (int)(this.translateX + x * this.scaleFactor);
		}
		private int VectorToViewerY(double y)
		{
			return (int)(this.translateY - y * this.scaleFactor);
		}
		private double ViewerToVectorX(int x)
		{
			return ((double)x - this.translateX) / this.scaleFactor;
		}
		private double ViewerToVectorY(int y)
		{
			return (this.translateY - (double)y) / this.scaleFactor;
		}
		public int VectorToViewerD(double d)
		{
			return (int)(d * this.scaleFactor);
		}
		public double ViewerToVectorD(double d)
		{
			return d / this.scaleFactor;
		}
		public IntBox VectorToViewer(DoubleBox r)
		{
			// Because Y is flipped, YMax gives the top edge of the viewer box and YMin the bottom
			// edge.
			return new IntBox(this.VectorToViewerX(r.XMin), this.VectorToViewerY(r.YMax), this.VectorToViewerX(r.XMax), this.VectorToViewerY(r.YMin));
		}
		public IntPoint VectorToViewer(DoublePoint p, int srid)
		{
			// When UseFastTrf is set, a point in another SRID is reprojected first. Otherwise its
			// coordinates are used as given.
			if (this.view.Document.UseFastTrf)
			{
				p = this.FastTrfGroup.TransformToDocumentSRID(p, srid);
			}
			return new IntPoint(this.VectorToViewerX(p.X), this.VectorToViewerY(p.Y));
		}
		public IViewerTransformation Clone()
		{
			throw new NotSupportedException();
		}
		public bool Overlaps(DoubleBox box, int srid)
		{
			if (this.view.Document.UseFastTrf)
			{
				box = this.FastTrfGroup.TransformToDocumentSRID(box, srid);
			}
			// The overlap test uses the widened visible box, not the requested one.
			return this.vectorBoxAdjusted.Overlaps(box);
		}
		public DoublePoint ViewerToVector(int x, int y)
		{
			return new DoublePoint(this.SRID, this.ViewerToVectorX(x), this.ViewerToVectorY(y));
		}
		public DoublePoint ViewerToVector(IntPoint p)
		{
			return this.ViewerToVector(p.X, p.Y);
		}
		public BoxEntity ViewerToVector(IntBox r)
		{
			return new BoxEntity(this.SRID, this.ViewerToVectorX(r.XMin), this.ViewerToVectorY(r.YMax), this.ViewerToVectorX(r.XMax), this.ViewerToVectorY(r.YMin));
		}
	}
}
