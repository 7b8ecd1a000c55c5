using System.Drawing;
using System.Resources;

namespace GenericSaveForm.Properties
{
    /// <summary>
    /// The library's images, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The manager reads the resource set named after this type's full name,
        /// GenericSaveForm.Properties.Resources.
        /// </summary>
        private static ResourceManager _ResourceManager = new ResourceManager(typeof(Resources));

        internal static Bitmap GrayButton
        {
            get { return (Bitmap)_ResourceManager.GetObject("GrayButton"); }
        }
    }
}
