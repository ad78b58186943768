namespace Bratetia.Argos.Sinks.Transformations.Dock {
    partial class ReplaceVertexSink {
        /// <summary>
        /// Each ring starts over: its first vertex is only held, and the first one emitted (when
        /// the second arrives) begins the builder's figure.
        /// </summary>
        public void BeginFigure(double x, double y, double? z, double? m) {
            nr = 0;
            ReplacePoint(x, y, z, m, builder.BeginFigure);
        }

        public void AddLine(double x, double y, double? z, double? m) {
            if (nr == 1) ReplacePoint(x, y, z, m, builder.BeginFigure);
            else ReplacePoint(x, y, z, m, builder.AddLine);
        }
    }
}
