/*
 * Replaces one child of a streamed geometry collection. Calls pass through a RemoveGeometrySink
 * that drops the child at replaceAt, then an InsertGeometrySink that puts the new geometry at that
 * same index, then the target.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Collections
{
    public class ReplaceGeometrySink:IGeometrySink
    {
        private IGeometrySink targetSink;

        public ReplaceGeometrySink(SqlGeometry newGeometry, int replaceAt, IGeometrySink target)
        {
            InsertGeometrySink insertSink = new InsertGeometrySink(newGeometry, replaceAt, target);
            // Removal comes first, so the insert stage sees the shortened list: children A,B,C
            // with replaceAt 1 reach it as A,C, and it writes new before C, giving A,new,C.
            targetSink = new RemoveGeometrySink(replaceAt, insertSink);
        }
        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            targetSink.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            targetSink.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            targetSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
            targetSink.EndFigure();
        }

        public void EndGeometry()
        {
            targetSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
