// Stand-in for the NineRays basics library's type converter base (the library is not served).
using System.ComponentModel;

namespace NineRays.Basics.Utils
{
    /// <summary>
    /// Base of converters for small value objects: they expand into their properties in a property
    /// grid and are rebuilt through CreateInstance when one of those properties changes.
    /// </summary>
    public class UniTypeConverter : ExpandableObjectConverter
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
