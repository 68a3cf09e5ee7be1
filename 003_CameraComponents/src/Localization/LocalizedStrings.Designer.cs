namespace Localization {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class LocalizedStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LocalizedStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager StringResources {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DyTyUwYa4g3J1enBuA.rPgoIyTg15XH3eyoaN", typeof(LocalizedStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string LocalizedText388() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(388), resourceCulture);
        }
        
        internal static string LocalizedText436() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(436), resourceCulture);
        }
        
        internal static string LocalizedText484() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(484), resourceCulture);
        }
        
        internal static string LocalizedText530() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(530), resourceCulture);
        }
        
        internal static string LocalizedText596() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(596), resourceCulture);
        }

        internal static string LocalizedText658()
        {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(658), resourceCulture);
        }
        
        internal static string LocalizedText686() {
            return StringResources.GetString(ResourceStrings.StringTable.wPxwHYFOg1(686), resourceCulture);
        }
    }
}
