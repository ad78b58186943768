namespace ZenlaVo.Common.DinaMap.WinForms.Viewer {
    public partial class GeometryDrawing {
        /// <summary>
        /// One "[Attribute] Operator Value" part of a thematic condition.
        /// </summary>
        private class Expression {
            public string Attribute { get; set; }
            public string Operator { get; set; }
            public string Value { get; set; }
        }
    }
}
