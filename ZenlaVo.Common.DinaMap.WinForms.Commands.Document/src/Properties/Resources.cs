/*
 * Loads the button images from this assembly's embedded Resources table through a single
 * ResourceManager, created on first use, with each image exposed as a property that looks it up by
 * name.
 */
using System.Drawing;
using System.Resources;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties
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
                if (resourceManager == null)
                    resourceManager = new ResourceManager("ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static Bitmap arrow_up { get { return Image("arrow_up"); } }
        internal static Bitmap arrow_down { get { return Image("arrow_down"); } }
        internal static Bitmap Delete { get { return Image("Delete"); } }
        internal static Bitmap EditVertices { get { return Image("EditVertices"); } }

        private static Bitmap Image(string name)
        {
            // Each read performs a new lookup; a name missing from the table yields null.
            return (Bitmap)ResourceManager.GetObject(name);
        }
    }
}
