using System.Drawing;
using System.Resources;

namespace SolriNor.Properties
{
    /// <summary>
    /// The menu images, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The manager looks resources up under this class's full name,
        /// SolriNor.Properties.Resources.
        /// </summary>
        private static ResourceManager _ResourceManager = new ResourceManager(typeof(Resources));

        internal static Bitmap Scanners___Cameras_256
        {
            // A name missing from the resource set yields null rather than an exception.
            get { return (Bitmap)_ResourceManager.GetObject("Scanners___Cameras_256"); }
        }

        internal static Bitmap Service
        {
            get { return (Bitmap)_ResourceManager.GetObject("Service"); }
        }

        internal static Bitmap save_128
        {
            get { return (Bitmap)_ResourceManager.GetObject("save_128"); }
        }
    }
}
