// Stand-in for the NineRays report engine's property attributes (the engine is not served).
using System;

namespace NineRays.Reporting.DOM
{
    /// <summary>How a report property is kept. This stand-in writes every property that converts
    /// to text into the template; copying into the produced controls is done by PopulateProperties.</summary>
    public enum StoredModes
    {
        Never,
        AutomaticStored,
        OverrideStored,
        POR
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StoredAttribute : Attribute
    {
        public StoredAttribute(StoredModes mode)
        {
            Mode = mode;
        }

        public StoredModes Mode { get; private set; }
    }

    /// <summary>Whether a property may be bound to a data expression.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReportBindableAttribute : Attribute
    {
        public ReportBindableAttribute(bool bindable)
        {
            Bindable = bindable;
        }

        public bool Bindable { get; private set; }
    }
}
