/*
 * Exposes named bitmaps from the assembly's embedded resources: the ResourceManager is created on
 * first access and reused, and each property fetches its image by name through Image.
 */
using System.Drawing;
using System.Resources;

namespace ZenlaVo.Common.DinaMap.WinForms.Properties
{
    /// <summary>
    /// Button images of the part's forms, read from Resources.resx (the PNG files of src/Resources).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Created lazily; the base name must match the embedded resources name, or lookups
                // throw MissingManifestResourceException.
                if (resourceManager == null)
                    resourceManager = new ResourceManager("ZenlaVo.Common.DinaMap.WinForms.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static Bitmap _095 { get { return Image("095"); } }
        internal static Bitmap _101 { get { return Image("101"); } }
        internal static Bitmap arrow_up { get { return Image("arrow_up"); } }
        internal static Bitmap arrow_down { get { return Image("arrow_down"); } }
        internal static Bitmap OpenView { get { return Image("OpenView"); } }
        internal static Bitmap Save { get { return Image("Save"); } }
        internal static Bitmap exclamation { get { return Image("exclamation"); } }
        internal static Bitmap page_copy { get { return Image("page_copy"); } }
        internal static Bitmap pencil { get { return Image("pencil"); } }

        private static Bitmap Image(string name)
        {
            // GetObject returns null for an unknown name, and the cast then gives null rather than
            // throwing; a resource of another type makes the cast throw.
            return (Bitmap)ResourceManager.GetObject(name);
        }
    }
}
