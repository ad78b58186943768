/*
 * Sink decorator: each coordinate passed to BeginFigure or AddLine goes through the
 * ITransformation before reaching the target sink, while BeginGeometry, EndFigure, EndGeometry and
 * SetSrid pass straight through. Z and M are forwarded as given, so only X and Y change. Handing
 * one to WellKnownBinaryPopulator.Populate transforms a WKB stream while it is parsed.
 */
namespace Bratetia.Geometry.Transformations.Types
{
	public class TransformationSink : Microsoft.SqlServer.Types.IGeometrySink
	{
		private ITransformation _transformation;
		private Microsoft.SqlServer.Types.IGeometrySink _target;

		public TransformationSink(ITransformation transformation, Microsoft.SqlServer.Types.IGeometrySink target)
		{
			_transformation = transformation;
			_target = target;
		}

		public void AddLine(double x, double y, double? z, double? m)
		{
			double newX, newY;
			_transformation.Transform(x, y, out newX, out newY);
			_target.AddLine(newX, newY, z, m);

		}

		public void BeginFigure(double x, double y, double? z, double? m)
		{
			double newX, newY;
			_transformation.Transform(x, y, out newX, out newY);
			_target.BeginFigure(newX, newY, z, m);
		}

		public void BeginGeometry(Microsoft.SqlServer.Types.OpenGisGeometryType type)
		{
			_target.BeginGeometry(type);
		}

		public void EndFigure()
		{
			_target.EndFigure();
		}

		public void EndGeometry()
		{
			_target.EndGeometry();
		}

		public void SetSrid(int srid)
		{
			_target.SetSrid(srid);
		}
	}
}
