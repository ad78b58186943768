/*
 * Base for tools that let the user draw a line or polygon on the map by clicking. Clicks, and
 * points sent by point providers, become vertices in points, kept in vector coordinates. The
 * current cursor position is held in mobilePoint and shown as a moving end after the last vertex.
 * Clicking the first or last vertex again, pressing Enter when Closed, or an Accept edit operation
 * calls Finish. Finish stores snapshots of the points, polygon and line, which the Current*
 * properties return until the next click or activation. Every change calls Paint to request a
 * redraw, and the sketch is drawn in OnVisualizationEndPaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public abstract class CommandDigitizer : CommandPointable
	{
		/// <summary>
		/// Left-aligned format for the cursor tooltip text.
		/// </summary>
		readonly StringFormat sfToolTip = new StringFormat		
		{
			Alignment = StringAlignment.Near
		};

		protected float LineWidth = 1.8f;
		protected Color LineColor = Color.Navy;
		/// <summary>
		/// Alpha 64 of 255 gives a fill of about a quarter opacity.
		/// </summary>
		protected Color FillColor = Color.FromArgb(64, Color.Navy);
		/// <summary>
		/// Vertex dots are drawn 2 * 4 = 8 pixels wide.
		/// </summary>
		protected int PointRadius = 4;
		protected Font FontToolTip = new Font("verdana", 8);
		/// <summary>
		/// Committed vertices in vector coordinates; cleared by Finish and OnActivated.
		/// </summary>
		protected List<DoublePoint> points;
		/// <summary>
		/// Cursor position in vector coordinates, after snapping; null after Finish and after
		/// activation.
		/// </summary>
		protected DoublePoint mobilePoint;
		/// <summary>
		/// True from Finish until the next SetPoint or activation; decides whether the Current*
		/// properties return snapshots or live geometry.
		/// </summary>
		bool finalized;
		List<DoublePoint> finalizedPoints;
		DoublePolygon finalizedPolygon;
		DoubleLine finalizedLine;

		/// <summary>
		/// When true, the sketch is drawn as a filled polygon and Enter accepts it; otherwise it is
		/// drawn as a polyline.
		/// </summary>
		protected bool Closed;

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check.
		/// </summary>
		public event EventHandler PointAdded = (c, e) => {};
		public event EventHandler PointRemoved = (c, e) => {};
		public event EventHandler Ended = (c, e) => {};

		protected CommandDigitizer(IFramework framework) : base(framework)
		{
			points = new List<DoublePoint>();
		}

		protected List<DoublePoint> CurrentPoints
		{
			get { return finalized ? finalizedPoints : GetPoints(); }
		}

		protected DoublePolygon CurrentPolygon
		{
			get { return finalized ? finalizedPolygon : GetPolygon(); }
		}

		protected DoubleLine CurrentLine
		{
			get { return finalized ? finalizedLine : GetLine(); }
		}

		/// <summary>
		/// Copies points and appends the cursor point unless it equals the last vertex. With points
		/// A, B and the cursor at C the result is A, B, C; with the cursor snapped onto B it stays
		/// A, B.
		/// </summary>
		protected List<DoublePoint> GetPoints()
		{
			var lst = new List<DoublePoint>(points);
			if (!finalized && mobilePoint != null)
			{
				if (lst.Count == 0 || !lst[lst.Count - 1].Equals(mobilePoint))
				{
					lst.Add(mobilePoint);
				}
			}
			return lst;
		}

		/// <summary>
		/// Returns null with fewer than 3 points, counting the cursor point. Otherwise it closes
		/// the ring, so A, B, C becomes A, B, C, A.
		/// </summary>
		DoublePolygon GetPolygon()
		{
			List<DoublePoint> points = GetPoints();
			if (points.Count < 3)
			{
				return null;
			}
			DoubleLine contour;
			
			DoublePoint p0 = points[0];
			if (!points[points.Count - 1].Equals(p0))
			{	
				// This appends to the copy from GetPoints, so points itself is untouched.
				points.Add(new DoublePoint(p0.X, p0.Y));
			}

			contour = new DoubleLine(0, points);			
			return new DoublePolygon { contour };
		}

		DoubleLine GetLine()
		{
			var points = GetPoints();		
			return new DoubleLine(0, points);
		}

		/// <summary>
		/// The snapshots must be taken before clearing, because GetPoints reads both points and
		/// mobilePoint.
		/// </summary>
		protected void Finish()
		{
			finalizedPoints = GetPoints();
			finalizedPolygon = GetPolygon();
			finalizedLine = GetLine();

			points.Clear();
			mobilePoint = null;
			finalized = true;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			finalizedPoints = null;
			finalizedPolygon = null;
			finalizedLine = null;
			points.Clear();
			mobilePoint = null;
			finalized = false;
		}

		public override void OnResumed()
		{
			base.OnResumed();
			Paint();
		}

		public override void OnDeactivated()
		{
			base.OnDeactivated();
			Paint();
		}

		public override void OnUserDataChanged(object userData)
		{
			base.OnUserDataChanged(userData);
			// Edit operations are acted on only while the command is active, and only when
			// userData is an EditOperation.
			if (State != CommandState.Active)
			{
				return;
			}
			var operation = userData as EditOperation?;
			if (operation == null)
			{
				return;
			}
			switch (operation)
			{
				case EditOperation.Undo:
					Undo();				
					break;
				case EditOperation.Accept:
					Accept();
					break;
				case EditOperation.Unselect:
					OnDeactivated();
					break;
			}
		}

		protected virtual void OnPointAdded()
		{
			PointAdded(this, EventArgs.Empty);
		}

		protected virtual void OnPointRemoved()
		{
			PointRemoved(this, EventArgs.Empty);
		}

		/// <summary>
		/// Listeners run first, then the finished sketch is redrawn.
		/// </summary>
		protected virtual void OnEnded()
		{
			Ended(this, EventArgs.Empty);
			Paint();
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				// Permite movimiento de cursor
				return;
			}
			// The cursor point is still updated after Finish, but no repaint is requested then.
			SetMobilePoint(e.X, e.Y);
			if (finalized)
			{
				return;
			}
			Paint();			
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				// Permite movimiento de cursor
				return;
			}
			base.OnMouseUp(e);

			// Acepta sólo con botón izquierdo
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			SetPoint(e.X, e.Y);
		}

		/// <summary>
		/// Clears finalized; after a Finish, points is empty, so this click starts a new geometry.
		/// With vertices A, B, C, a click that ends up equal to A gives A, B, C, A and finishes. A
		/// click equal to C finishes with A, B, C. AdjustPoint snaps clicks within 4 pixels onto
		/// those vertices.
		/// </summary>
		void SetPoint(int x, int y)
		{
			finalized = false;
			SetMobilePoint(x, y);
			Paint();

			int count = points.Count;
			if (count > 0)
			{
				// Punto en el primero o último de la línea
				if (mobilePoint.Equals(points[0]) || mobilePoint.Equals(points[count - 1]))
				{
					// Añade un último punto igual al primero
					if (mobilePoint.Equals(points[0]))
					{
						points.Add(mobilePoint);
					}

					Finish();
					OnEnded();
					return;
				}
			}

			points.Add(mobilePoint);
			OnPointAdded();
			Paint();
		}
		
		public override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (finalized)
			{
				return;
			}
			// Back and Delete remove the last vertex; all keys are ignored after Finish.
			if ((e.KeyData == Keys.Back) || (e.KeyData == Keys.Delete))
			{
				Undo();
				return;
			}

			if (Closed && (e.KeyData == Keys.Return))
			{
				Accept();
				return;
			}
		}

		/// <summary>
		/// Removes the last committed vertex and repaints; does nothing when there are no vertices.
		/// </summary>
		void Undo()
		{
			var count = points.Count;
			if (count > 0)
			{
				points.RemoveAt(count - 1);
				OnPointRemoved();
				CommandManager.RedrawCurrentBitmap();
			}
		}

		/// <summary>
		/// Needs at least 2 vertices. With exactly 2, it is refused while the cursor sits on either
		/// of them; with the cursor elsewhere, the snapshot gains a third point from the cursor.
		/// </summary>
		void Accept()
		{
			var count = points.Count;
			if (count > 1)
			{
				if (count == 2)
				{
					var p0 = points[0];
					var p1 = points[1];
					if (mobilePoint.Equals(p0) || mobilePoint.Equals(p1))
					{
						return;
					}
				}

				Finish();
				OnEnded();
			}
		}

		/// <summary>
		/// Snapping is done in viewer pixels first, and only then is the point converted to vector
		/// coordinates.
		/// </summary>
		void SetMobilePoint(int x, int y)
		{
			// Convertir de viewer a vector
			var viewerPoint = new IntPoint(x, y);
			AdjustPoint(viewerPoint);
			mobilePoint = Trf.ViewerToVector(viewerPoint.X, viewerPoint.Y);
		}

		/// <summary>
		/// Moves p onto the last vertex, or else the first, when it lies within a 4-pixel box
		/// around that vertex. For example, a last vertex shown at (100,50) and a click at (103,47)
		/// give (100,50). When both vertices are in reach, the last wins, so SetPoint finishes
		/// without appending the first.
		/// </summary>
		void AdjustPoint(IntPoint p)
		{
			// Ajusta a un vértice cercano
			var count = points.Count;
			if (count < 1)
			{
				return;
			}
			var last = Trf.VectorToViewer(points[count - 1], Trf.SRID);
			if (new IntBox(last.X - 4, last.Y - 4, last.X + 4, last.Y + 4).Contains(p))
			{
				p.X = last.X;
				p.Y = last.Y;
				return;
			}

			var first = Trf.VectorToViewer(points[0], Trf.SRID);
			if (new IntBox(first.X - 4, first.Y - 4, first.X + 4, first.Y + 4).Contains(p))
			{
				p.X = first.X;
				p.Y = first.Y;
				return;
			}
		}

		protected void Paint()
		{
			CommandManager.RedrawCurrentBitmap();
		}

        protected virtual String CursorTip
        {
            get { return String.Empty; }
        }

        public override void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e)
		{
			base.OnVisualizationExtensionChanged(e);
			// Repaints on pan or zoom while the command is not inactive, so the sketch follows the
			// map.
			if (this.State != CommandState.Inactive)
			{
				Paint();
			}
		}

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            base.OnVisualizationEndPaint(e);
			// Draws only on the selected visualization and only while the command is not inactive.
			if (e.Visualization != Document.SelectedVisualization || State == CommandState.Inactive)
			{
				return;
			}

            var g = (Graphics) e.Graphics;
			g.SmoothingMode = SmoothingMode.HighQuality;      
            using (var p = new Pen(LineColor, LineWidth))
            {
				using (var fillBrush = new SolidBrush(FillColor))
				{
					using (var pointBrush = new SolidBrush(LineColor))
					{
						// While drawing this includes the cursor point; after Finish it is the
						// stored snapshot.
						var viewPoints = CurrentPoints;
						var pts = new Point[viewPoints.Count];
						for (int i = 0; i < viewPoints.Count; ++i)
						{
							var p2 = Trf.VectorToViewer(viewPoints[i], Trf.SRID);
							pts[i] = new Point(p2.X, p2.Y);
						}

						if (Closed)
						{
							// An outline needs at least 2 points and a fill at least 3.
							if (pts.Length > 1)
							{
								g.DrawPolygon(p, pts);
							}
							if (pts.Length > 2)
							{
								g.FillPolygon(fillBrush, pts);
							}
						}
						else if (pts.Length > 1)
						{
							g.DrawLines(p, pts);
						}

						// Dots are drawn only for committed vertices; their indexes match pts
						// because GetPoints starts with a copy of points. After Finish points is
						// empty, so no dots are drawn.
						for (int i = 0; i < points.Count; ++i)
						{							
							g.FillEllipse(pointBrush, pts[i].X - PointRadius, pts[i].Y - PointRadius,  2 * PointRadius, 2 * PointRadius);
						}

                        var tip = CursorTip;
                        if (!String.IsNullOrEmpty(tip) && pts.Length > 0)
						{
							// The tooltip box starts at the last point, is moved 16 pixels right
							// and 22 down, and is widened by 4 on each side. If it passes the
							// right edge it flips to the left of the point. If it passes the
							// bottom it moves up by twice its height and 10 pixels left.
							var tr = new RectangleF(pts[pts.Length - 1], g.MeasureString(tip, FontToolTip));
							tr.Offset(16, 22);
							tr.Inflate(4, 0);

							if (tr.Left + tr.Width > g.VisibleClipBounds.Width)
							{
								tr.Offset(-tr.Width, 0);
							}
							if (tr.Top + tr.Height > g.VisibleClipBounds.Height)
							{
								tr.Offset(-10, -2 * tr.Height);
							}

							g.FillRectangle(SystemBrushes.Info, tr);
							g.DrawRectangle(Pens.Gray, Rectangle.Truncate(tr));
							g.DrawString(tip, FontToolTip, SystemBrushes.InfoText, tr, sfToolTip);
						}
					}
				}
            }
        }

        protected override void SubscribePointProviders()
        {
            // The cast gives the NewVectorPoint method group an explicit delegate type for the
            // call.
            PointProvidersService.SubscribeAll((Action<IPointProvider, DoublePoint>)NewVectorPoint, NewViewPoint);
        }

        protected override void UnsubscribePointProviders()
        {
            PointProvidersService.UnsubscribeAll((Action<IPointProvider, DoublePoint>)NewVectorPoint, NewViewPoint);
        }

        /// <summary>
        /// Converts the provider's point to viewer pixels using the point's own SRID. It then goes
        /// through SetPoint, so snapping and the finishing rules apply as for clicks.
        /// </summary>
        protected override void NewVectorPoint(IPointProvider provider, DoublePoint point)
        {
			var p = Trf.VectorToViewer(point, point.SRID);
	        SetPoint(p.X, p.Y);
        }

	    void NewViewPoint(IPointProvider provider, int x, int y)
        {
			SetPoint(x, y);
        }
	}
}
