/*
 * Builds and updates a Delaunay triangulation: each new point removes every triangle whose
 * circumcircle holds it, then fans new triangles from the point to the edges of the hole this
 * leaves. Triangle works out its circumcentre, squared radius and a padded bounding box once, in
 * its constructor. It exposes that box as X1..Y2 for IIndexable, and Delaunay asks the Indexer's
 * OverlappingNodes for candidate triangles. The triangulation starts from two triangles that cover
 * the box and then takes every ring vertex of the areas. Accepted user points are kept in _pts, so
 * moving or deleting a point rebuilds everything from scratch.
 */
using System;
using System.Collections;

#pragma warning disable 1591
namespace Bratetia.Geometry
{
	public class Triangle : IIndexable
	{
		private XPoint[] pt=new XPoint[3];
		private XPoint centre;
		private double radius,radius2;
		private double minX,maxX,minY,maxY;

		public Triangle(XPoint p0, XPoint p1, XPoint p2)
		{
			pt[0]=p0;
			pt[1]=p1;
			pt[2]=p2;
						
			//Circunference radius
			double x1=p1.X-p0.X, y1=p1.Y-p0.Y;
			double d1=x1*x1+y1*y1;
			double x2=p2.X-p0.X, y2=p2.Y-p0.Y;
			double d2=x2*x2+y2*y2;
			// fa is twice the cross product of the two edge vectors, so it is zero when the three
			// points are collinear or coincide and no circumcircle exists.
			double fa=2.0*(x1*y2-x2*y1);
			if (fa!=0)
			{
				// fb and fc are the circumcentre's offset from p0. For example, with p0=(0,0),
				// p1=(2,0) and p2=(0,2): d1=d2=4 and fa=8, which gives fb=fc=1, a centre of (1,1)
				// and radius2=2.
				double fb=(d1*y2-d2*y1)/fa;
				double fc=(d2*x1-d1*x2)/fa;
				this.centre=new XPoint(p0.X+fb, p0.Y+fc);
				this.radius2=fb*fb+fc*fc;
				this.radius=Math.Sqrt(this.radius2);
				// The box is padded one unit beyond the circle on every side.
				double incr=1.0;
				this.minX=this.centre.X-this.radius-incr;
				this.minY=this.centre.Y-this.radius-incr;
				this.maxX=this.centre.X+this.radius+incr;
				this.maxY=this.centre.Y+this.radius+incr;
			}
			else
			{
				this.radius2=0.0;
				this.radius=0.0;
				this.minX=this.minY=0.0;
				// A max below the min marks the box as empty for a degenerate triangle.
				this.maxX=this.maxY=-1.0;
			}
		}
		public XPoint this[int idx]{ get{ return pt[idx]; } }
		public double Radius2{ get{ return radius2; } }
		public double Radius{ get{ return radius; } }
		public double X1 { get{ return minX; } }
		public double X2 { get{ return maxX; } }
		public double Y1 { get{ return minY; } }
		public double Y2 { get{ return maxY; } }

		public bool ContainedInCircunference(XPoint p)
		{
			// A degenerate triangle has no circle, so no point lies inside it.
			if(this.radius2<=0) return false;
			// The test is inclusive, so a point lying on the circle counts as inside.
			return centre.Distance2(p)<=this.radius2;
		}

		public bool ContainedInTriangle(XPoint p)
		{
			bool c=false;
			// Even-odd ray casting: j trails i, so each edge (j,i) is checked once. The half-open
			// Y test keeps a vertex from being counted on both of its edges.
			for (int i=0, j=2; i<3; j=i++) 
			{
				if ((pt[i].Y<=p.Y && p.Y<pt[j].Y) || (pt[j].Y<=p.Y && p.Y<pt[i].Y))
				{
					if (p.X<(pt[j].X-pt[i].X)*(p.Y-pt[i].Y)/(pt[j].Y-pt[i].Y)+pt[i].X)
					{
						c=!c;
					}
				}
			}
			return c;
		}

		public bool Equals(Triangle tr2)
		{
			// module marks vertices of tr2 that are already matched, so one vertex can't match two
			// of ours. The comparison ignores vertex order and uses exact coordinates.
			bool[] module=new bool[3];

			for (int i=0; i<3; i++)
			{
				bool is_equals=false;
				for (int j=0; j<3; j++)
				{
					if (module[j]) continue;
					if (pt[i].X==tr2.pt[j].X)
					{
						if (pt[i].Y==tr2.pt[j].Y)
						{
							module[j]=is_equals=true;
							break;
						}
					}
				}
				if (!is_equals) return false;
			}
			return true;
		}

		public bool IsAVertex(XPoint p)
		{
			for (int i=0; i<3; i++)
			{
				if(p.X==pt[i].X)
					if(p.Y==pt[i].Y)
						return true;
			}
			return false;
		}
	}

	public class Delaunay
	{
		private Indexer _ind=new Indexer();
		private XPointCollection _pts=new XPointCollection();
		private XBox _box;
		private GAreaCollection _lst;

		public Delaunay(XBox box)
		{
			_box=new XBox(box);
			createTriangles();
		}

		public Delaunay(GArea area)
		{
			_lst=new GAreaCollection();
			_lst.Add(area);
			_box=area.Box;
			createTriangles();
		}

		public Delaunay(GAreaCollection list)
		{
			_lst=list;
			foreach(GArea area in list)
			{
				if(_box==null) _box=area.Box;
				else _box.Union(area.Box);
			}
			createTriangles();
		}

		public Indexer Index
		{
			get {return _ind;}
		}

		public XPointCollection Points
		{
			get {return _pts;}
		}

		public XBox Box
		{
			get {return _box;}
		}

		public GAreaCollection AreaList
		{
			get {return _lst;}
		}

		public bool AddPoint(XPoint p)
		{
			// The point is stored only when insertion succeeds, so rebuilds replay only accepted
			// points.
			if(!addPoint(p, true)) return false;
			int i=_pts.Add(p);
			return true;
		}

		public bool MovePoint(XPoint dstPt, XPoint srcPt)
		{
			for(int i=0; i<_pts.Count; i++)
			{
				if(_pts[i].Equals(srcPt))
				{
					_pts[i]=dstPt;
					createAllTriangles();
					return true;
				}
			}
			return false;
		}

		public bool DeletePoint(XPoint p)
		{
			for(int i=0; i<_pts.Count; i++)
			{
				if(_pts[i].Equals(p))
				{
					_pts.RemoveAt(i);
					createAllTriangles();
					return true;
				}
			}
			return false;
		}

		public bool Contains(XPoint p)
		{
			if(_lst!=null) return _lst.Contains(p);
			return _box.Contains(p);
		}

		/// <summary>
		/// This runs the same search as addPoint but removes nothing from the index, so it previews
		/// the triangles an insert would create.
		/// </summary>
		public ArrayList GetTrianglesIfThisPointIsInserted(XPoint p)
		{
			ArrayList lst=new ArrayList();
			ArrayList in_nodes=_ind.OverlappingNodes(p);
			ArrayList outs=new ArrayList();
			foreach(IndexNode node in in_nodes)
			{
				Triangle tr=(Triangle)node.Info;
				if(tr.ContainedInCircunference(p))
				{
					for(int i=0; i<3; i++)
					{
						GSegment sg=new GSegment(tr[i],tr[(i+1)%3]);
						// An edge seen twice lies between two removed triangles and is dropped, so
						// only edges seen once remain.
						if(lst.Contains(sg)) lst.Remove(sg);
						else lst.Add(sg);
					}
				}
			}
			if(lst.Count==0) return outs;
			foreach(GSegment seg in lst)
			{
				Triangle tr=new Triangle(seg.P0, seg.P1, p);
				// Collinear fans have zero radius and are skipped.
				if(tr.Radius2>0) outs.Add(tr);
			}
			return outs;
		}

		private void createTriangles()
		{
			// The four box corners are split along the p0–p2 diagonal into two starting triangles.
			XPoint p0=new XPoint(_box.X1,_box.Y1);
			XPoint p1=new XPoint(_box.X1,_box.Y2);
			XPoint p2=new XPoint(_box.X2,_box.Y2);
			XPoint p3=new XPoint(_box.X2,_box.Y1);
			_ind.Clear();
			_ind.Add(new Triangle(p0,p1,p2));
			_ind.Add(new Triangle(p2,p3,p0));

			if(_lst!=null)
			{
				foreach(GArea area in _lst)
				{
					foreach(GRing ring in area)
					{
						foreach(XPoint pt in ring)
							this.addPoint(pt, false);
					}
				}
			}
		}
		private void createAllTriangles()
		{
			createTriangles();
			foreach(XPoint pt in _pts)
				addPoint(pt, true);
		}

		private bool addPoint(XPoint p, bool report)
		{
			if(report)
			{
				if(!this.Contains(p))
					return false;
			}
			ArrayList lst=new ArrayList();
			ArrayList in_nodes=_ind.OverlappingNodes(p);
			foreach(IndexNode node in in_nodes)
			{
				Triangle tr=(Triangle)node.Info;
				if(tr.ContainedInCircunference(p))
				{
					_ind.Disconnect(node);
					for(int i=0; i<3; i++)
					{
						GSegment sg=new GSegment(tr[i],tr[(i+1)%3]);
						if(lst.Contains(sg)) lst.Remove(sg);
						else lst.Add(sg);
					}
				}
			}
			// Returns false if no circumcircle holds p, for example a point outside every starting
			// triangle's circle.
			if(lst.Count==0) return false;
			foreach(GSegment seg in lst)
			{
				Triangle tr=new Triangle(seg.P0, seg.P1, p);
				if(tr.Radius2>0) _ind.Add(tr);
			}
			return true;
		}
	}
}
#pragma warning restore 1591
