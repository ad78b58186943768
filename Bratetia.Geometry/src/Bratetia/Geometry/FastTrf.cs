/*
 * Speeds up mapping geographic points to screen coordinates by precomputing a grid of four-corner
 * transforms over a UTM box. The constructor converts the box to geographic coordinates and sets
 * the cell size to a tenth of each extent. fillMatriz then builds one Trf4Points per cell,
 * projecting the cell's corners through UtmProjector and genericTrf. ToScreenPoint finds a point's
 * cell, or uses the full projection outside the grid, and the path, line and rectangle builders
 * all go through it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Implementa transformaciones lineales muy rapidas
	/// </summary>
	public class FastTrf
	{
		Trf4Points[,] trfArray;
		XPoint P0; //Coordenadas del punto inferior izquierdo
		
		double dx;
		double dy;
		short zona;
		Trf4Points genericTrf;
		
		internal FastTrf(UtmBox box,Trf4Points genericTrf)
		{
			UtmProjector projector = UtmProjector.GetInstance();
			XPoint[] points = projector.UtmToGeo(box,box.Zone);
			XBox xBox = new XBox(points);
			// Cell size is a tenth of the box extent, so a box 10 units wide gives dx = 1.
			dx = xBox.P2.X - xBox.P1.X;
			dx = dx/10;
			dy = xBox.P2.Y - xBox.P1.Y;
			dy = dy/10;
			
			zona = box.Zone;
			this.genericTrf = genericTrf;
			
			
			// dx and dy must already be set, since the grid bounds and cell corners are derived
			// from them.
			fillMatriz(xBox,genericTrf,box.Zone);
		}

		internal GraphicsPath AreaPath(GArea garea)
		{
			GraphicsPath path = new GraphicsPath();
			if (garea == null)
				return path;
			
			foreach(GRing r in garea)
			{
				GRing ring = r;
				PointF[] pts = ProjectLine(ring);					
				// Rings left with fewer than three screen points cannot enclose an area and are
				// skipped.
				if(pts.Length>=3)
				{
					path.StartFigure();						
					path.AddLines(pts);
					path.CloseFigure();
				}
			}

			return path;
		}

		internal GraphicsPath LinePath(GLine gline)
		{
			GraphicsPath path = new GraphicsPath();
			PointF[] pts = ProjectLine(gline);
			if(pts.Length>1)
			{
				path.StartFigure();
				path.AddLines(pts);
			}

			return path;
		}

		internal PointF ToScreenPoint(XPoint p)
		{
			// Cell indices count from the grid's lower-left corner P0 in steps of dx and dy.
			int px = (int)((p.X-P0.X)/dx);
			int py = (int)((p.Y-P0.Y)/dy);

			int widthT = trfArray.GetLength(0);
			int heightT = trfArray.GetLength(1);

			// The grid is used only when cells exceed 5 units on both axes and the point lies
			// inside it; otherwise the point is projected exactly through UTM.
			if(dx>5 && dy>5)
			{
				if(px>=0 && px<widthT && py>=0 && py<heightT)
					return trfArray[px,py].ToViewAt(p.X,p.Y);
			}

			UtmProjector projector = UtmProjector.GetInstance();
			XPoint point = projector.GeoToUtm(p,zona);
			return genericTrf.ToView(point);
		}
				

		internal PointF[] ProjectLine(GLine line)
		{
			ArrayList points = new ArrayList(line.Count);
			int i=0;
			int j=0;

			for(i=0; i<line.Count; i++)
			{
				XPoint p = line[i];
				PointF pf = ToScreenPoint(p);

				// A point that lands on the same screen position as the previous kept point is
				// dropped, but only when dx and dy exceed 1.
				if(j>0 && dx>1 && dy>1)
				{
					PointF pAnt = (PointF)points[j-1];
					if (pAnt.X == pf.X && pAnt.Y ==pf.Y)
						continue;
				}

				points.Add(pf);
				j++;
			}
			
			PointF[] opuntos = new PointF[points.Count];
			points.CopyTo(opuntos);
			return opuntos;
		}


		internal RectangleF BoxRectangle(XBox xBox)
		{
			PointF p1 = ToScreenPoint(xBox.P1);
			PointF pb = ToScreenPoint(xBox.PB);
			PointF p2 = ToScreenPoint(xBox.P2);
			PointF pa = ToScreenPoint(xBox.PA);
			float xmin = Math.Min(p1.X,pb.X);
			float ymin = Math.Min(pb.Y,p2.Y);
			float width = Math.Max(p2.X,pa.X) - xmin;
			float height = Math.Max(pa.Y,p1.Y) - ymin;				
			return new RectangleF(xmin,ymin,width,height);
		}


		private void fillMatriz(XBox xBox,Trf4Points genericTrf,short zone)
		{
			
			// widthT and heightT are the first column and one past the last, snapped outward to
			// multiples of dx: P1.X = 2.5, P2.X = 12.5 and dx = 1 give columns 2 to 12, eleven
			// cells.
			int widthT = (int)Math.Floor(xBox.P1.X/dx);
			int heightT = (int)Math.Ceiling(xBox.P2.X/dx);
			
			double lowerYBound = Math.Floor(xBox.P1.Y/dy);
			double upperYBound = Math.Ceiling(xBox.P2.Y/dy);
			
			//Coordenadas del punto inferior izquierdo
			P0 = new XPoint(widthT*dx,lowerYBound*dy);
			int heightT1 = (int)(upperYBound - lowerYBound);
			
			trfArray = new Trf4Points[heightT-widthT,heightT1];
			
			for(int w = widthT; w<heightT; w ++)
			{
				for(double d=lowerYBound; d<upperYBound; d++)
				{
					int i = (int)(d-lowerYBound);
					trfArray[w-widthT,i]=getTrfArray(w,d,genericTrf,zone);
				}
			}
		}
		private Trf4Points getTrfArray(int x, double y, Trf4Points genericTrf,short zone)
		{
			UtmProjector projector = UtmProjector.GetInstance();
			double x1 = x*dx;
			double x2 = x1+dx;
			double y1 = y*dy;
			double y2 = y1+dy;
			//Los geograficos de las 4 esquinas
			XPoint[] geoPoints ={new XPoint(x1,y1),new XPoint(x2,y1),new XPoint(x2,y2),new XPoint(x1,y2)};
			XPoint[] utmPoints = projector.GeoToUtm(geoPoints,zone);
			PointF[] ingPoints = genericTrf.ToViewArray(utmPoints);
			return new Trf4Points(geoPoints,ingPoints);
		}
	}
}
