// Stand-in for SharpMap's coordinate system classes: the GeoAPI interfaces over ProjNET's
// objects (the ProjNET object stays inside, for the transformation factory).
using GeoAPI.CoordinateSystems;
using Pn = ProjNet.CoordinateSystems;

namespace SharpMap.CoordinateSystems
{
    public class CoordinateSystem : ICoordinateSystem
    {
        internal readonly Pn.CoordinateSystem Cs;

        internal CoordinateSystem(Pn.CoordinateSystem cs) { Cs = cs; }

        public long AuthorityCode => Cs.AuthorityCode;

        public override string ToString() => Cs.WKT;

        internal static CoordinateSystem Wrap(Pn.CoordinateSystem cs)
        {
            if (cs is Pn.ProjectedCoordinateSystem p) return new ProjectedCoordinateSystem(p);
            if (cs is Pn.GeographicCoordinateSystem g) return new GeographicCoordinateSystem(g);
            return new CoordinateSystem(cs);
        }
    }

    public class GeographicCoordinateSystem : CoordinateSystem, IGeographicCoordinateSystem
    {
        private readonly Pn.GeographicCoordinateSystem gcs;

        internal GeographicCoordinateSystem(Pn.GeographicCoordinateSystem gcs) : base(gcs) { this.gcs = gcs; }

        /// <summary>
        /// Each read wraps ProjNET's object in a new instance, so two reads give different
        /// references, whereas SharpMap's class returns the one object it holds; the other wrapping
        /// properties below do the same.
        /// </summary>
        public IHorizontalDatum HorizontalDatum => new HorizontalDatum(gcs.HorizontalDatum);
        public IAngularUnit AngularUnit => new AngularUnit(gcs.AngularUnit);
        public IPrimeMeridian PrimeMeridian => new PrimeMeridian(gcs.PrimeMeridian);
    }

    public class ProjectedCoordinateSystem : CoordinateSystem, IProjectedCoordinateSystem
    {
        private readonly Pn.ProjectedCoordinateSystem pcs;

        internal ProjectedCoordinateSystem(Pn.ProjectedCoordinateSystem pcs) : base(pcs) { this.pcs = pcs; }

        public IGeographicCoordinateSystem GeographicCoordinateSystem =>
            pcs.GeographicCoordinateSystem == null ? null : new GeographicCoordinateSystem(pcs.GeographicCoordinateSystem);
        public ILinearUnit LinearUnit => new LinearUnit(pcs.LinearUnit);
        public IProjection Projection => new Projection(pcs.Projection);
    }

    public class Projection : IProjection
    {
        internal readonly Pn.IProjection P;

        internal Projection(Pn.IProjection p) { P = p; }

        public bool EqualParams(object obj) =>
            obj is Projection other && P.EqualParams(other.P);
    }

    public class HorizontalDatum : IHorizontalDatum
    {
        private readonly Pn.HorizontalDatum datum;

        internal HorizontalDatum(Pn.HorizontalDatum datum) { this.datum = datum; }

        public IEllipsoid Ellipsoid => new Ellipsoid(datum.Ellipsoid);
    }

    public class Ellipsoid : IEllipsoid
    {
        private readonly Pn.Ellipsoid e;

        internal Ellipsoid(Pn.Ellipsoid e) { this.e = e; }

        public ILinearUnit AxisUnit => new LinearUnit(e.AxisUnit);
        public double SemiMajorAxis => e.SemiMajorAxis;
        public double SemiMinorAxis => e.SemiMinorAxis;
        public double InverseFlattening => e.InverseFlattening;
        public bool IsIvfDefinitive => e.IsIvfDefinitive;
    }

    public class LinearUnit : ILinearUnit
    {
        private readonly Pn.LinearUnit u;

        internal LinearUnit(Pn.LinearUnit u) { this.u = u; }

        public double MetersPerUnit => u.MetersPerUnit;
    }

    public class AngularUnit : IAngularUnit
    {
        private readonly Pn.AngularUnit u;

        internal AngularUnit(Pn.AngularUnit u) { this.u = u; }

        public double RadiansPerUnit => u.RadiansPerUnit;
    }

    public class PrimeMeridian : IPrimeMeridian
    {
        private readonly Pn.PrimeMeridian pm;

        internal PrimeMeridian(Pn.PrimeMeridian pm) { this.pm = pm; }

        public IAngularUnit AngularUnit => new AngularUnit(pm.AngularUnit);
        public double Longitude => pm.Longitude;
    }
}
