/*
 * Hands out the part's button images by name from the compiled Resources set, creating the
 * ResourceManager on first use and casting each object to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties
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
                    resourceManager = new ResourceManager("ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static Bitmap _095 { get { return Image("095"); } }
        internal static Bitmap find { get { return Image("find"); } }
        internal static Bitmap page_copy { get { return Image("page_copy"); } }

        /// <summary>
        /// Each call asks the ResourceManager again; a name missing from the resources gives null,
        /// and an entry that is not an image fails the cast.
        /// </summary>
        private static Bitmap Image(string name)
        {
            return (Bitmap)ResourceManager.GetObject(name);
        }
    }
}
