/*
 * Reprojects coordinates streamed through an IGeometrySink between ED50 and ETRS89 and forwards
 * every call to a wrapped sink. Each instance takes a grid transformation from a process-wide
 * cache keyed by grid, plus one shared Molodensky transformer, and binds forward and fallback
 * delegates for the requested direction. BeginFigure and AddLine try the grid delegate first and
 * fall back to Molodensky when it returns false. Geometry and figure boundaries pass straight
 * through, and SetSrid substitutes the SRID given at construction.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.SqlServer.Types;
using Bratetia.IGNTransformation;

namespace Bratetia.Geometry.Sinks.IGN
{
    /// <summary>
    /// This class is a perfect example om yield of the Adaptor pattern.
    /// This class implements Gained Interfaces as a fittness between transformations systems and
    /// other transformations systems like SqlGeometry populators (IGeometrySinks)
    /// </summary>
    public class IGNSink:IGeometrySink
    {


        /// <summary>
        /// Matches the (lon, lat, out lon, out lat) shape of both the grid and Molodensky methods;
        /// sink x is passed as lon and y as lat.
        /// </summary>
        private delegate bool CoordinateTransform(
            double lon,
            double lat,
            out double lonf,
            out double latf);

        /// <summary>
        /// Shared by all instances and guarded by threadSyncer, so each grid is built at most once
        /// per process.
        /// </summary>
        private static IDictionary<TransformationGrid, TrIGN> precachedTransformations;
        private CoordinateTransform transformation, backTransformation;
        private IGeometrySink target;
        private int srid;
		private TrIGN gridTransformation;
		private TrDatumMolodensky molodensky;
		private static TrDatumMolodensky _molodensky = null;


		public IGNSink(EIGNTransformation trType, int newSrid, IGeometrySink target)
			: this(trType, newSrid, target, TransformationGrid.PeninsulaBalearesCanaryIs)
        {

        }

		/// <summary>
		/// Creates a new Adaptor using the IGN IGN2005 transformations
		/// </summary>
		/// <param name="trType">Transformation to be applied</param>
		/// <param name="newSrid">SRID set on the target</param>
		/// <param name="target">Sink receiving the transformed geometry</param>
		/// <param name="transformationGrid">Target grid to be created</param>
		public IGNSink(EIGNTransformation trType, int newSrid, IGeometrySink target, TransformationGrid transformationGrid)
        {
            this.target = target;
            this.srid = newSrid;
			this.gridTransformation = Solve(transformationGrid);
			this.molodensky = DatumMolodensky;
			
			//The IGN Transformation will be ported with precission of 5th decimal.
			if (trType == EIGNTransformation.ED50_ETRS89)
			{
				transformation = new CoordinateTransform(gridTransformation.ED50_2_ETRS89);
				backTransformation = new CoordinateTransform(molodensky.ED50_2_WGS84);
			}
			else
			{
				transformation = new CoordinateTransform(gridTransformation.ETRS89_2_ED50);
				backTransformation = new CoordinateTransform(molodensky.WGS84_2_ED50);
			}
        }

		private static readonly object threadSyncer = new object();
		private static readonly object threadSyncer2 = new object();

		/// <summary>
		/// Lazily creates one TrDatumMolodensky for the process; the null check and the creation
		/// both run under threadSyncer2, so concurrent first callers cannot build two.
		/// </summary>
		internal static TrDatumMolodensky DatumMolodensky
		{
			get
			{
				// The Monitor.Enter overload with lockTaken sets the flag even if an exception is
				// thrown, so Exit runs only when the lock was really acquired.
				bool lockTaken = false; object o1 = null;
				try
				{
					Monitor.Enter(o1 = threadSyncer2, ref lockTaken);
					if (_molodensky == null)
						_molodensky = new TrDatumMolodensky();
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(o1);
				}

				return _molodensky;
			}
		}

		private TrIGN Solve(TransformationGrid transformationGrid)
		{
		
			TrIGN solvedTransformation;
			bool lockTaken = false; object o1 = null;
			try
			{
				Monitor.Enter(o1 = threadSyncer, ref lockTaken);
				if (precachedTransformations == null)
					precachedTransformations = new Dictionary<TransformationGrid, TrIGN>();

				// On a cache miss the grid is built while the lock is held, so threads asking for
				// any grid wait until construction finishes.
				if (!precachedTransformations.ContainsKey(transformationGrid))
				{
					solvedTransformation = new TrIGN(transformationGrid, 5);
					precachedTransformations.Add(transformationGrid, solvedTransformation);
				}
				solvedTransformation = precachedTransformations[transformationGrid];
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(o1);
			}
			return solvedTransformation;
		}


        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            double xx, yy;
            // A successful grid result is kept; otherwise the Molodensky fallback overwrites xx
            // and yy, and its return value (always true for the methods bound here) is ignored. z
            // and m pass through untransformed.
            if (!this.transformation(x, y, out xx, out yy))
                this.backTransformation(x, y, out xx, out yy);

            this.target.AddLine(xx, yy, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            double xx, yy;
            if (!this.transformation(x, y, out xx, out yy))
                this.backTransformation(x, y, out xx, out yy);

            this.target.BeginFigure(xx, yy, z, m);
        }

        public void BeginGeometry(Microsoft.SqlServer.Types.OpenGisGeometryType type)
        {
            this.target.BeginGeometry(type);
        }

        public void EndFigure()
        {
            this.target.EndFigure();
        }

        public void EndGeometry()
        {
            this.target.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            // The incoming srid argument is ignored; the target always receives the SRID passed to
            // the constructor.
            this.target.SetSrid(this.srid);
        }

        #endregion
    }
}
