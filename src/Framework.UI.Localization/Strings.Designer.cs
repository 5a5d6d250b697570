namespace Framework.UI.Localization {
    public partial class Strings {
        
        public static string ZipDialog_Window_Label {
            get {
                return ResourceManager.GetString("ZipDialog_Window_Label", resourceCulture);
            }
        }
        
        public static string ZipItEmark {
            get {
                return ResourceManager.GetString("ZipItEmark", resourceCulture);
            }
        }
        
        public static string ZippingEllipsis {
            get {
                return ResourceManager.GetString("ZippingEllipsis", resourceCulture);
            }
        }
        
        public static string Zoom {
            get {
                return ResourceManager.GetString("Zoom", resourceCulture);
            }
        }
        
        public static string ZoomAllCaps {
            get {
                return ResourceManager.GetString("ZoomAllCaps", resourceCulture);
            }
        }
    }
}
