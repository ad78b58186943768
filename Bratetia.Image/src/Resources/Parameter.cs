namespace Bratetia.Image.Resources
{
    /// <summary>
    /// Texts of the image configuration shown as captions of the property grid editors.
    /// </summary>
    internal static class Parameter
    {
        internal static string Caption { get { return "Imagen"; } }
        internal static string ImageCollection { get { return "Imágenes Locales"; } }
    }
}
