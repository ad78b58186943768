/*
 * Forwards a geometry stream to another sink but drops whole kinds of calls, chosen by bits of an
 * option value; a set bit stops that call from reaching the target.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    public class PartialGeometrySink : IGeometrySink
    {
        private readonly bool _keepSrid;
        private readonly bool _keepGeometryCollection;
        private readonly bool _keepMultiCollection;
        private readonly bool _keepInterior;
        private readonly bool _keepExterior;
        private readonly bool _keepLines;

        private readonly IGeometrySink _target;

        public PartialGeometrySink(EPartialSinkOption options, IGeometrySink target)
            : this((int)options, target)
        { }

        public PartialGeometrySink(int options, IGeometrySink target)
        {
            // Bit 0x01 drops SetSrid, 0x02 BeginGeometry, 0x04 EndGeometry, 0x08 BeginFigure, 0x10
            // EndFigure and 0x20 AddLine; bits above 0x20 are ignored. Example: options 0x09 (0x01
            // | 0x08) forwards everything except SetSrid and BeginFigure.
            _keepSrid               = (options & 0x000001) > 0;
            _keepGeometryCollection = (options & 0x000002) > 0;
            _keepMultiCollection    = (options & 0x000004) > 0;
            _keepInterior           = (options & 0x000008) > 0;
            _keepExterior           = (options & 0x000010) > 0;
            _keepLines              = (options & 0x000020) > 0;

            _target = target;
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // Each method tests one flag only, so dropping a begin call without its matching end
            // call leaves the target receiving unbalanced calls.
            if (!_keepLines)
                _target.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (!_keepInterior)
                _target.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            if (!_keepGeometryCollection)
                _target.BeginGeometry(type);
        }

        public void EndFigure()
        {
            if (!_keepExterior)
                _target.EndFigure();
        }

        public void EndGeometry()
        {
            if (!_keepMultiCollection)
                _target.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            if (!_keepSrid)
                _target.SetSrid(srid);
        }

        #endregion
    }
}
