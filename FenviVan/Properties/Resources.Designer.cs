namespace FenviVan.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("FenviVan.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to No docks found.
        /// </summary>
        internal static string FenviVan_Eth_Dock_Search_No_Docks_Found__
        {
            get { return ResourceManager.GetString("FenviVan_Eth_Dock_Search_No_Docks_Found__", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select location to save log files to
        /// </summary>
        internal static string FenviVanForm_GetLocalLogDest_Select_Location_to_Save_Log_Files_To
        {
            get { return ResourceManager.GetString("FenviVanForm_GetLocalLogDest_Select_Location_to_Save_Log_Files_To", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select location to save log files to
        /// </summary>
        internal static string FenviVanForm_GetLocalReportDest_Select_Location_to_Save_Log_Files_To
        {
            get { return ResourceManager.GetString("FenviVanForm_GetLocalReportDest_Select_Location_to_Save_Log_Files_To", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Config file(s) not found.
        /// </summary>
        internal static string FenviVanForm_ReadUsbConfigFiles_config_file_s__not_found
        {
            get { return ResourceManager.GetString("FenviVanForm_ReadUsbConfigFiles_config_file_s__not_found", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Log file not found.
        /// </summary>
        internal static string FenviVanForm_ReadUsbConfigFiles_Log_file_not_found
        {
            get { return ResourceManager.GetString("FenviVanForm_ReadUsbConfigFiles_Log_file_not_found", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to USB flash drive not found.
        /// </summary>
        internal static string FenviVanForm_ReadUsbConfigFiles_USB_Flash_Drive_not_found
        {
            get { return ResourceManager.GetString("FenviVanForm_ReadUsbConfigFiles_USB_Flash_Drive_not_found", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Successful.
        /// </summary>
        internal static string FenviVanForm_Successful_
        {
            get { return ResourceManager.GetString("FenviVanForm_Successful_", Culture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error writing to disk.
        /// </summary>
        internal static string FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk
        {
            get { return ResourceManager.GetString("FenviVanForm_WriteUsbConfigFiles_Error_writing_to_disk", Culture); }
        }
    }
}
