/*
 * Exposes the button images of the editor forms from the assembly's embedded resources. It creates
 * the resource manager once, on first use, and fetches an image by key each time one of the
 * properties is read.
 */
using System.Drawing;
using System.Resources;

namespace ZenlaVo.Common.ComponentModel.Properties
{
    /// <summary>
    /// Button images of the editor forms, read from Resources.resx (the PNG files of src/Resources).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's name; if it does not, every
                // lookup throws.
                if (resourceManager == null)
                    resourceManager = new ResourceManager("ZenlaVo.Common.ComponentModel.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        internal static Bitmap clone { get { return Image("clone"); } }
        internal static Bitmap arrow_up { get { return Image("arrow_up"); } }
        internal static Bitmap arrow_down { get { return Image("arrow_down"); } }
        internal static Bitmap arrow_top { get { return Image("arrow_top"); } }
        internal static Bitmap arrow_button { get { return Image("arrow_button"); } }
        /// <summary>
        /// Keys that start with a digit get a leading underscore in the property name only; the key
        /// looked up, such as "095", has none.
        /// </summary>
        internal static Bitmap _095 { get { return Image("095"); } }
        internal static Bitmap _101 { get { return Image("101"); } }
        internal static Bitmap _1rightarrow { get { return Image("1rightarrow"); } }
        internal static Bitmap _2rightarrow { get { return Image("2rightarrow"); } }
        internal static Bitmap _1leftarrow { get { return Image("1leftarrow"); } }
        internal static Bitmap _2leftarrow { get { return Image("2leftarrow"); } }

        private static Bitmap Image(string name)
        {
            // A missing key gives null, and an entry that is not a Bitmap makes the cast throw.
            return (Bitmap)ResourceManager.GetObject(name);
        }
    }
}
