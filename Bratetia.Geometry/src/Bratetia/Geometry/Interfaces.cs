/*
 * Declares the contracts the geometry code is written against. IIndexable gives the extent that
 * the indexes read, and IGeometry adds identity, data-row binding, boxes, distances, packing and
 * text conversions. The remaining interfaces cover area boolean operations, coordinate
 * transformations, manipulation of data rows and binary stream round-trips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Any type that exposes these four extents can be held by the spatial indexes;
    /// WideAreaOperations casts what the indexes return back to GArea.
    /// </summary>
    public interface IIndexable
    {
        double X1 { get; }
        double X2 { get; }
        double Y1 { get; }
        double Y2 { get; }
    }

    public interface IGeometry : IIndexable
    {
        long Oid { get; set; }
        long PK { get; set; }
        DataRow Row { get; set; }
        GType Type { get; }
        XBox Box { get; }
        long LyrId { get; set; }
        XPoint Centroid { get; }
        void AssertValid();
        void AssertValid(XBox xb);
        bool Equals(IGeometry p);
        byte[] Pack();
        bool Overlaps(IGeometry g);
        bool Overlaps(XBox gb);
        IGeometry Clone();
        void SetShape(IGeometry ig);
        double Distance(XPoint gp);
        double Distance2(XPoint gp);
        string AsTextED50FromDatabaseSRID(short zone);
        IGeometry AsStandardGeo();
        IGeometry AsDinanetGeo();
        void FromTextED50ToDatabaseSRID(string str, short zone);
        string AsWkt();
    }

    public interface IIsPoint
    {
        XPoint CenterPoint { get; }
    }

    public interface IManipulacionTermino
    {
        List<DataRow> SeleccionarGeometrias(DataTable dtDatos);
        string NombreAlgoritmo { get; }
        void Manimulacion(DataRow row);
    }

    public interface ISpatialOperations
    {
        GAreaCollection Union(GAreaCollection gac, bool roundCoordinates, double toleranciaAjusteANodosOriginales);
        GAreaCollection Intersection(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates, double toleranciaAjusteANodosOriginales);
        GAreaCollection Intersection(GAreaCollection gac1, GArea ga, bool roundCoordinates, double toleranciaAjusteANodosOriginales);
        GAreaCollection Difference(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates, double toleranciaAjusteANodosOriginales);
    }

    public interface ITransformation
    {
        string Code { get; }
        /// <summary>
        /// Both transformed coordinates come back through out parameters from a single call.
        /// </summary>
        void Transform(double x, double y, out double transformatedX, out double transformatedY);
    }

    public interface IWritableToStream<T>
    {
        /// <summary>
        /// Returns the value it reads as a T, apart from the instance the method is called on.
        /// </summary>
        T FromBinaryStream(BinaryReader br);
        void ToBinaryStream(BinaryWriter bw);
    }
}
