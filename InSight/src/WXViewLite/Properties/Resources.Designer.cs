namespace WXViewLite.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance",
            "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {}
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    var temp = new global::System.Resources.ResourceManager(
                        "WXViewLite.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static global::System.Drawing.Icon APPICON {
            get {
                object obj = ResourceManager.GetObject("APPICON", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Ci4400_titleLogo {
            get {
                object obj = ResourceManager.GetObject("Ci4400_titleLogo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static global::System.Drawing.Icon FILE_16X16_TRU {
            get {
                object obj = ResourceManager.GetObject("FILE_16X16_TRU", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static global::System.Drawing.Icon FOLDER_CLOSED_16X16_TRU {
            get {
                object obj = ResourceManager.GetObject("FOLDER_CLOSED_16X16_TRU", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static global::System.Drawing.Icon FOLDER_OPEN_16X16_TRU {
            get {
                object obj = ResourceManager.GetObject("FOLDER_OPEN_16X16_TRU", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Language_Enabled {
            get {
                object obj = ResourceManager.GetObject("Language_Enabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap OpenFile_Enabled {
            get {
                object obj = ResourceManager.GetObject("OpenFile_Enabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Print_Disabled {
            get {
                object obj = ResourceManager.GetObject("Print_Disabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Print_Enabled {
            get {
                object obj = ResourceManager.GetObject("Print_Enabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Print_Logo_TopLeft {
            get {
                object obj = ResourceManager.GetObject("Print_Logo_TopLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Print_Logo_TopRight {
            get {
                object obj = ResourceManager.GetObject("Print_Logo_TopRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SaveFile_Disabled {
            get {
                object obj = ResourceManager.GetObject("SaveFile_Disabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SaveFile_Enabled {
            get {
                object obj = ResourceManager.GetObject("SaveFile_Enabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SaveImage_Disabled {
            get {
                object obj = ResourceManager.GetObject("SaveImage_Disabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap SaveImage_Enabled {
            get {
                object obj = ResourceManager.GetObject("SaveImage_Enabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap TITLE_TitleImage_LORES {
            get {
                object obj = ResourceManager.GetObject("TITLE_TitleImage_LORES", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap TITLE_TitleLogo {
            get {
                object obj = ResourceManager.GetObject("TITLE_TitleLogo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap ViewOpt_DetailFunnel {
            get {
                object obj = ResourceManager.GetObject("ViewOpt_DetailFunnel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap ViewOpt_RefreshFolderList {
            get {
                object obj = ResourceManager.GetObject("ViewOpt_RefreshFolderList", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap ViewOpt_SelectPalatte_DISABLED {
            get {
                object obj = ResourceManager.GetObject("ViewOpt_SelectPalatte_DISABLED", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap ViewOpt_SelectPalatte_ENABLED {
            get {
                object obj = ResourceManager.GetObject("ViewOpt_SelectPalatte_ENABLED", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
