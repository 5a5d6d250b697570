/*
 * Keeps one ResourceManager for the strings embedded in this assembly, made on first use, and a
 * Culture that callers can set and read. Both are static, so every use of Strings shares them.
 */
namespace Framework.UI.Localization {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The head of the Strings resource class: it reads the strings embedded from Strings.resx.
    /// </summary>
    public partial class Strings {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;
        
        public static ResourceManager ResourceManager {
            get {
                // The resource manager is made on the first read and reused after that. Its base
                // name must match the name under which Strings.resx is embedded, namespace plus
                // class.
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Framework.UI.Localization.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
