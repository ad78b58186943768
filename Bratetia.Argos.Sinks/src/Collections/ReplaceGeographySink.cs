/*
 * Replaces the child at one position of a streamed geography collection by chaining two sinks.
 * Calls enter a RemoveGeographySink built for replaceAt, whose target is an InsertGeographySink
 * that adds the new geography at replaceAt before the final target. Every IGeographySink method
 * just forwards to the head of that chain.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Collections
{
    public class ReplaceGeographySink: IGeographySink
    {
        private IGeographySink targetSink;

        public ReplaceGeographySink(SqlGeography newGeography, int replaceAt, IGeographySink target)
        {
            InsertGeographySink insertSink = new InsertGeographySink(newGeography, replaceAt, target);
            // Removal sits first in the chain, so the insert stage counts children after the
            // removal and its replaceAt lands in the freed slot.
            targetSink = new RemoveGeographySink(replaceAt, insertSink);
        }
        #region IGeographySink Members

        public void AddLine(double latitude, double longitude, double? z, double? m)
        {
            targetSink.AddLine(latitude, longitude, z, m);
        }

        public void BeginFigure(double latitude, double longitude, double? z, double? m)
        {
            targetSink.BeginFigure(latitude, longitude, z, m);
        }

        public void BeginGeography(OpenGisGeographyType type)
        {
            targetSink.BeginGeography(type);
        }

        public void EndFigure()
        {
            targetSink.EndFigure();
        }

        public void EndGeography()
        {
            targetSink.EndGeography();
        }

        public void SetSrid(int srid)
        {
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
