//------------------------------------------------------------------------------
//     User-scoped settings of the plug-in (settings dialog, room tags and tables, proxy login),
//     written in the form of a generated settings class, with a Save of its own.
//------------------------------------------------------------------------------

namespace acad_bimtools.Properties {
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase {

        /// <summary>
        /// The single shared instance, wrapped by ApplicationSettingsBase.Synchronized so that
        /// access to its values is locked across threads; RoomManager reads every setting it uses
        /// through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Save is overridden so that every property value reaches the provider when the base Save
        /// runs, not only the values assigned in this session.
        /// </summary>
        public override void Save() {
            // Mono's provider writes a value left unchanged in this session as empty: mark each one changed first.
            foreach (SettingsPropertyValue value in this.PropertyValues) {
                // The self-assignment goes through the PropertyValue setter, and the setter's
                // marking of the value is the only effect needed; the stored value stays the same.
                value.PropertyValue = value.PropertyValue;
            }
            base.Save();
        }

        /// <summary>
        /// Font name that RoomManager passes to the style manager when it creates the text styles
        /// for room tags and room tables.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Tahoma")]
        public string Font {
            get { return ((string)(this["Font"])); }
            set { this["Font"] = value; }
        }

        /// <summary>
        /// Width factor of those text styles and of the number, name and area attributes of a new
        /// tag block; the hidden extra attributes use a fixed 1.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("1")]
        public double WidthFactor {
            get { return ((double)(this["WidthFactor"])); }
            set { this["WidthFactor"] = value; }
        }

        /// <summary>
        /// Multiplies text heights, row heights, column widths and attribute offsets in RoomManager
        /// and is appended to block and style names, so the default 100 gives a tag block with the
        /// suffix _100 and each new scale gets a block of its own.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("100")]
        public double Scale {
            get { return ((double)(this["Scale"])); }
            set { this["Scale"] = value; }
        }

        /// <summary>
        /// When false, the name attribute of a newly defined tag block is hidden; blocks defined
        /// earlier keep their state.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RName {
            get { return ((bool)(this["RName"])); }
            set { this["RName"] = value; }
        }

        /// <summary>
        /// The same rule applies to the area attribute.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RArea {
            get { return ((bool)(this["RArea"])); }
            set { this["RArea"] = value; }
        }

        /// <summary>
        /// RFloor, RWall, RCeiling and RNote each add one optional column to the room table, in
        /// this order, after the number, name and area columns.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RFloor {
            get { return ((bool)(this["RFloor"])); }
            set { this["RFloor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RWall {
            get { return ((bool)(this["RWall"])); }
            set { this["RWall"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RCeiling {
            get { return ((bool)(this["RCeiling"])); }
            set { this["RCeiling"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool RNote {
            get { return ((bool)(this["RNote"])); }
            set { this["RNote"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyAddress {
            get { return ((string)(this["ProxyAddress"])); }
            set { this["ProxyAddress"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyUsername {
            get { return ((string)(this["ProxyUsername"])); }
            set { this["ProxyUsername"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string ProxyPassword {
            get { return ((string)(this["ProxyPassword"])); }
            set { this["ProxyPassword"] = value; }
        }
    }
}
