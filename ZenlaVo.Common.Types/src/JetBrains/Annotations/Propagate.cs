// ReSharper disable CheckNamespace
namespace JetBrains.Annotations
// ReSharper restore CheckNamespace
{
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default and Itself share the value 1, so Default covers only the annotated element.
        /// </summary>
        Default = 1,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is declared before its parts, which C# permits; it combines Access, Assign and
        /// fixed-signature instantiation into the value 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
