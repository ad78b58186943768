// Stand-in for SharpMap's CoordinateTransformationFactory: builds ProjNET's transformation
// between two systems made by the CoordinateSystemFactory stand-in.
using System;
using GeoAPI.CoordinateSystems;
using GeoAPI.CoordinateSystems.Transformations;
using Pn = ProjNet.CoordinateSystems.Transformations;

namespace SharpMap.CoordinateSystems.Transformations
{
    public class CoordinateTransformationFactory
    {
        private readonly Pn.CoordinateTransformationFactory factory = new Pn.CoordinateTransformationFactory();

        public ICoordinateTransformation CreateFromCoordinateSystems(ICoordinateSystem sourceCS, ICoordinateSystem targetCS)
        {
            return new CoordinateTransformation(factory.CreateFromCoordinateSystems(Unwrap(sourceCS), Unwrap(targetCS)));
        }

        private static ProjNet.CoordinateSystems.CoordinateSystem Unwrap(ICoordinateSystem cs)
        {
            // Only systems made by this stub's CoordinateSystemFactory are accepted and any other
            // ICoordinateSystem throws ArgumentException, whereas SharpMap's factory works from
            // the interface.
            if (cs is CoordinateSystem own) return own.Cs;
            throw new ArgumentException("Coordinate system not made by CoordinateSystemFactory");
        }
    }

    public class CoordinateTransformation : ICoordinateTransformation
    {
        private readonly Pn.ICoordinateTransformation ct;

        internal CoordinateTransformation(Pn.ICoordinateTransformation ct) { this.ct = ct; }

        public IMathTransform MathTransform => new MathTransform(ct.MathTransform);
    }

    public class MathTransform : IMathTransform
    {
        private readonly Pn.MathTransform mt;

        internal MathTransform(Pn.MathTransform mt) { this.mt = mt; }

        public double[] Transform(double[] point) => mt.Transform(point);
    }
}
