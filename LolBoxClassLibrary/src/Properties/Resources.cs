/*
 * Exposes the LOL_logo bitmap, fetched on each access from this assembly's
 * AutoUpgrade.Properties.Resources set through one shared ResourceManager.
 */
using System.Drawing;
using System.Resources;

namespace AutoUpgrade.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("AutoUpgrade.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap LOL_logo
        {
            get { return (Bitmap)resourceMan.GetObject("LOL_logo"); }
        }
    }
}
