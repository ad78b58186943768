/*
 * Property metadata holder whose Type starts as string; every other member starts at its default
 * value.
 */
using System;

namespace ZenlaVo.Common.Types.Providers {
    public class AttributeVisualizationInfo : IPropertyDataInfo {
        public AttributeVisualizationInfo() {
            Type = Type.GetType("System.String");
        }

		public string Name {get;set;}
		public string DisplayName {get;set;}
		public Type Type {get;set;}
		public bool ReadOnly { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
    }
}
