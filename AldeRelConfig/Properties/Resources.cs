// Stands in for the generated Properties/Resources.Designer.cs: strongly typed access to Properties/Resources.resx.
namespace AldeRelConfig.Properties
{
    /// <summary>
    /// Exposes images from the embedded AldeRelConfig.Properties.Resources set through one shared
    /// ResourceManager, and each property looks its bitmap up by name on every read.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read and reused after that, and every bitmap
                // property below goes through it.
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("AldeRelConfig.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap bullet_square_glass_red
        {
            // The cast needs the stored object to be a Bitmap, and a name that the resources lack
            // gives null.
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("bullet_square_glass_red"); }
        }

        internal static System.Drawing.Bitmap Gravar
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Gravar"); }
        }

        internal static System.Drawing.Bitmap Close
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Close"); }
        }
    }
}
