namespace Quadalin.Properties
{
    using System.Configuration;
    using Quadalin.Attributes;

    /// <summary>
    /// The user's preferences, in the forms the dock stores them, and the update service's
    /// address, which App.config may point elsewhere.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        #region User settings

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowIndicators
        {
            get { return (bool)this["ShowIndicators"]; }
            set { this["ShowIndicators"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LockItems
        {
            get { return (bool)this["LockItems"]; }
            set { this["LockItems"] = value; }
        }

        /// <summary>
        /// The name of a RevealMode value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("AlwaysOnTop")]
        public string RevealMode
        {
            get { return (string)this["RevealMode"]; }
            set { this["RevealMode"] = value; }
        }

        /// <summary>
        /// True for DragAndDropBehavior.MoveOrSwitchToCopy.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ReverseDnDBehavior
        {
            get { return (bool)this["ReverseDnDBehavior"]; }
            set { this["ReverseDnDBehavior"] = value; }
        }

        /// <summary>
        /// The name of an Edge value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Bottom")]
        public string Position
        {
            get { return (string)this["Position"]; }
            set { this["Position"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DragEnabled
        {
            get { return (bool)this["DragEnabled"]; }
            set { this["DragEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("48")]
        public double IconSize
        {
            get { return (double)this["IconSize"]; }
            set { this["IconSize"] = value; }
        }

        /// <summary>
        /// A style key such as "TileStyle".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("SquareStyle")]
        public string Theme
        {
            get { return (string)this["Theme"]; }
            set { this["Theme"] = value; }
        }

        /// <summary>
        /// "#AARRGGBB".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF1BA1E2")]
        public string Color
        {
            get { return (string)this["Color"]; }
            set { this["Color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double Opacity
        {
            get { return (double)this["Opacity"]; }
            set { this["Opacity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Magnify")]
        public string HoverEffect
        {
            get { return (string)this["HoverEffect"]; }
            set { this["HoverEffect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Jump")]
        public string ClickEffect
        {
            get { return (string)this["ClickEffect"]; }
            set { this["ClickEffect"] = value; }
        }

        /// <summary>
        /// A display name without its spaces, such as "DropShadow".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public string IconEffect
        {
            get { return (string)this["IconEffect"]; }
            set { this["IconEffect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowShadows
        {
            get { return (bool)this["ShowShadows"]; }
            set { this["ShowShadows"] = value; }
        }

        #endregion

        #region Application settings

        /// <summary>
        /// The update service's base address; UpdatePackage reads it when it sends a request. It
        /// is HTTPS because the answer carries XAML that the update dialog parses.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://updates.example/api/updates/")]
        public string UpdateServiceUri
        {
            get { return (string)this["UpdateServiceUri"]; }
        }

        #endregion
    }
}
