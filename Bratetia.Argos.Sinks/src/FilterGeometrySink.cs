/*
 * Forwards to a target sink only the figures of point, line and polygon parts whose type is in a
 * chosen set, and wraps all it writes in a GeometryCollection that SetSrid opens. BeginGeometry
 * records whether the current part passes. The first passing figure opens a matching geometry on
 * the target, and EndGeometry closes it only if a figure was written, so rejected or empty parts
 * leave no trace. Without KeepOpen the collection closes when the top-level input ends. With
 * KeepOpen several inputs share one collection, their SRIDs must equal the first, and Finish must
 * be called to close it.
 */
using System;
using Microsoft.SqlServer.Types;
using System.Collections.Generic;

namespace Bratetia.Argos.Sinks
{
    public class FilterGeometrySink:IGeometrySink
    {
        /// <summary>
        /// Type of the input part being read when it is one of the filtered types, otherwise null;
        /// Allow only tests whether this has a value.
        /// </summary>
        private OpenGisGeometryType? filteredType;
        private IGeometrySink target;
        private List<OpenGisGeometryType> geometryTypes;
        /// <summary>
        /// Nesting depth of the input; returning to 0 marks the end of one top-level input
        /// geometry.
        /// </summary>
        private int level;
        private bool isEmpty;
        private bool keepOpen;
        /// <summary>
        /// True while no geometry is open on the target, so the next passing figure must open one
        /// first.
        /// </summary>
        private bool endgeometry = true;
        /// <summary>
        /// -1 until the first SRID arrives in KeepOpen mode.
        /// </summary>
        private int firstSrid = -1;
        private int num = 0;
        public FilterGeometrySink(IEnumerable<OpenGisGeometryType> FilterGeometryTypes, IGeometrySink Target):this(FilterGeometryTypes,Target,false) { }
        public FilterGeometrySink(IEnumerable<OpenGisGeometryType> FilterGeometryTypes, IGeometrySink Target,bool KeepOpen) {
            this.keepOpen = KeepOpen;
            this.target = Target;
            this.geometryTypes = new List<OpenGisGeometryType>();
            foreach (OpenGisGeometryType type in FilterGeometryTypes) {
                switch (type) {
                    case OpenGisGeometryType.Point:
                    case OpenGisGeometryType.LineString:
                    case OpenGisGeometryType.Polygon:
                        break;
                    default:
                        // Only the three basic types are accepted; multi types are read through
                        // their children, which arrive as these basic types.
                        throw new Exception(string.Format("Tipo de geometría no soportado {0}. Solo se soportan tipos básicos (puntos, líneas y áreas)", type));
                }
                if (!geometryTypes.Contains(type)) geometryTypes.Add(type);
            }
            level = 0;
        }


        public FilterGeometrySink(OpenGisGeometryType FilterGeometryType, IGeometrySink Target,bool KeepOpen) : this(new OpenGisGeometryType[] { FilterGeometryType }, Target,KeepOpen) { }
        public FilterGeometrySink(OpenGisGeometryType FilterGeometryType, IGeometrySink Target) : this(FilterGeometryType,Target,false) { }




        public void AddLine(double x, double y, double? z, double? m) {
            if(Allow(filteredType))
                target.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m) {
            if (Allow(filteredType)) {
                if (endgeometry) {
                    this.target.BeginGeometry(filteredType.Value);
                    endgeometry = false;
                }
                target.BeginFigure(x, y, z, m);
                isEmpty = false;
                num++;
            }
        }

        public void BeginGeometry(OpenGisGeometryType type) {
            this.level++;
            // Each nested part replaces its parent's value: a MultiPolygon gives null, then each
            // Polygon child inside it gives Polygon when Polygon is filtered.
            this.filteredType = (this.geometryTypes.Contains(type) ? (OpenGisGeometryType?)type : (OpenGisGeometryType?)null);
            isEmpty = true;
        }

        public void EndFigure() {
            if (Allow(filteredType))
                target.EndFigure();
        }

        public void EndGeometry() {
            this.level--;
            // A passing part with no figures opened nothing on the target, so there is nothing to
            // close.
            if (Allow(filteredType)&&!isEmpty) {
                endgeometry = true;
                target.EndGeometry();
            }
            // Closes the GeometryCollection opened by SetSrid once a top-level input has been
            // read.
            if (level == 0 && !keepOpen) {
                target.EndGeometry();
            }
            this.filteredType = null;
        }

        public void Finish() {
            target.EndGeometry();
        }
        public void SetSrid(int srid) {
            if (keepOpen) {
                // The collection is opened only for the first SRID; later inputs are written into
                // it.
                if (firstSrid == -1) {
                    firstSrid = srid;
                    target.SetSrid(srid);
                    target.BeginGeometry(OpenGisGeometryType.GeometryCollection);
                }
                if (srid != firstSrid)
                    throw new Exception("Se ha encontrado una geometría con un SRID diferente.\nTodas las geometrias deben de tener el mismo SRID");
            } else {
                target.SetSrid(srid);
                target.BeginGeometry(OpenGisGeometryType.GeometryCollection);
            }
        }

        private bool Allow(OpenGisGeometryType? type) {
            return type.HasValue;
        }
    }
        
}
