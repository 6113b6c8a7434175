namespace GrafTrac
{
    // Project API
    // - Public interface entry points
    // - Subset of Library public interface entry points

    public static class API
    {
        // ****************************************************************************
        //                          VERSION INFORMATION
        // ****************************************************************************
        private const string _GrafTrac_VersionMajor = "1";
        /// <summary>
        /// Each version part must parse as a whole number from 0 to 255, because
        /// GrafTrac_GetGrafTracVersionInfo converts it to a byte. A non-numeric part throws a
        /// FormatException and a larger one throws an OverflowException on every call.
        /// </summary>
        private const string _GrafTrac_VersionMinor = "36";
        private const string _GrafTrac_VersionRevision = "00";
        private const string _GrafTrac_VersionStage = "B";

        /// <summary>
        /// Returns the version both as bytes and as one string. With the constants above, the bytes
        /// are 1, 36 and 0, and the string is "1.36.00B".
        /// </summary>
        public static void GrafTrac_GetGrafTracVersionInfo(
            out byte GTGGTVI_VersionMajor,
            out byte GTGGTVI_VersionMinor,
            out byte GTGGTVI_VersionRevision,
            out string GTGGTVI_VersionStage,
            out string GTGGTVI_VersionString)
        {
            GTGGTVI_VersionMajor = System.Convert.ToByte(_GrafTrac_VersionMajor);
            GTGGTVI_VersionMinor = System.Convert.ToByte(_GrafTrac_VersionMinor);
            // "00" becomes the byte 0, so the numeric revision drops the leading zero that the
            // string form keeps.
            GTGGTVI_VersionRevision = System.Convert.ToByte(_GrafTrac_VersionRevision);
            GTGGTVI_VersionStage = _GrafTrac_VersionStage;
            // There is no separator before the stage letter, so it follows the revision directly,
            // as in "00B".
            GTGGTVI_VersionString = _GrafTrac_VersionMajor + "." + _GrafTrac_VersionMinor + "."
                + _GrafTrac_VersionRevision + _GrafTrac_VersionStage;
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_CreateGrafContext(
            // *** NEW CONTEXT BOUNDARY AND COMPONENT LAYOUT PARAMETERS ***
            // NOTE: ONE CONTEXT = ONE GRAFNAV + ONE GRAFVIEW + ONE GRAPHPANEL.
            // to construct:
            //   create graphpanel = GRAFVIEW = GRAPHCTL + GRAFNAV
            //   create graphctl = channel legend + valve legend + main graphview
            //   create maingraphview = XHATCHBGND
            System.Windows.Forms.Control GCTCGC_GrafContextParentControl, // required
            System.Drawing.Rectangle GCTCGC_GrafContextBoundsRectPixels, // required
            int GCTCGC_GrafContextComponentInsetFromBoundsPixels, // required

            // NOTE: GRAFPANEL (GRAFCTL + GRAFNAV) + GRAFVIEWS
            System.Drawing.Color GCTCGC_GrafPanelBackColor, // required

            // NOTE: GRAFCTL + GRAFNAV + GRAFVIEWS
            uint GCTCGC_GrafNavPercentOfGrafPanelHeight, // required
            int GCTCGC_GrafNavToGrafViewSepPixels, // required

            // NOTE: GRAFNAV PARAMTERS
            byte GCTCGC_GrafNavWinTransparency, // required
            System.Drawing.Color GCTCGC_GrafNavWinTint, // required
            uint GCTCGC_GrafNavWinInitialPositionPercentOfStrip, // required
            uint GCTCGC_GrafNavWinInitialScopePercentOfStrip, // required

            //                   *** HANDLE FOR NEW GRAFCONTEXT REGISTRY ENTRY ***
            out int GCTCGC_NewGrafContextHandle,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GCTCGC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        // NOTE: THIS REFRESHES GRAFPANEL DISPLAY FOR THE AFFECTED CONTEXT.
        {
            // This simple overload fixes the alpha at 255 and the X-axis label and tick fonts at
            // Arial, with 10-point and 8-point sizes. It also fixes the default titles and
            // colours. Use GrafTrac_CreateGrafContext2 to choose any of these.
            return (LIB_GrafContextTools.GrafContextTools_CreateGrafContext(
                GCTCGC_GrafContextParentControl, // required
                GCTCGC_GrafContextBoundsRectPixels, // required
                GCTCGC_GrafContextComponentInsetFromBoundsPixels, // required
                // NOTE: GRAFPANEL (GRAFCTL + GRAFNAV) + GRAFVIEWS
                255, // alpha factor of 1.0 - required
                GCTCGC_GrafPanelBackColor, // required
                // NOTE: GRAFCTL + GRAFNAV + GRAFVIEWS
                15u,
                GCTCGC_GrafNavToGrafViewSepPixels,
                GCTCGC_GrafNavPercentOfGrafPanelHeight, // required
                GCTCGC_GrafNavToGrafViewSepPixels, // required
                // NOTE: GRAFNAV PARAMTERS
                GCTCGC_GrafNavWinTransparency, // required
                GCTCGC_GrafNavWinTint, // required
                GCTCGC_GrafNavWinInitialPositionPercentOfStrip, // required
                GCTCGC_GrafNavWinInitialScopePercentOfStrip, // required
                // NOTE: GRAFCTL CHECKBOXES - ALL CHECKBOX INFO SETUP INITIALIZE='NO'
                // NOTE: MAIN GRAFVIEW TEXT OBJECTS
                "Arial",
                10f,
                "Test Time",
                System.Drawing.Color.Black,
                "Arial",
                10f,
                "Temperature [°C] & Humidity [%]",
                System.Drawing.Color.FromArgb(254, 196, 35),
                "Irradiance [W/m²]",
                System.Drawing.Color.Gray,
                "Arial",
                8f,
                System.Drawing.Color.DarkGray,
                // HANDLE FOR NEW GRAFCONTEXT REGISTRY ENTRY
                out GCTCGC_NewGrafContextHandle,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GCTCGC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_CreateGrafContext2(
            // *** NEW CONTEXT BOUNDARY AND COMPONENT LAYOUT PARAMETERS ***
            // NOTE: ONE CONTEXT = ONE GRAFNAV + ONE GRAFVIEW + ONE GRAPHPANEL.
            // to construct:
            //   create graphpanel = GRAFVIEW = GRAPHCTL + GRAFNAV
            //   create graphctl = channel legend + valve legend + main graphview
            //   create maingraphview = XHATCHBGND
            System.Windows.Forms.Control GCTCGC2_GrafContextParentControl, // required
            System.Drawing.Rectangle GCTCGC2_GrafContextBoundsRectPixels, // required
            int GCTCGC2_GrafContextComponentInsetFromBoundsPixels, // required

            // NOTE: GRAFPANEL (GRAFCTL + GRAFNAV) + GRAFVIEWS
            System.Drawing.Color GCTCGC2_GrafPanelBackColor, // required

            // NOTE: GRAFCTL + GRAFNAV + GRAFVIEWS
            uint GCTCGC2_GrafCtlPcntOfGraphPanelHeight, // required
            int GCTCGC2_GrafCtlToGrafNavSepPixels, // required
            uint GCTCGC2_GrafNavPercentOfGrafPanelHeight, // required
            int GCTCGC2_GrafNavToGrafViewSepPixels, // required

            // NOTE: GRAFNAV PARAMTERS
            byte GCTCGC2_GrafNavWinTransparency, // required
            System.Drawing.Color GCTCGC2_GrafNavWinTint, // required
            double GCTCGC2_GrafNavWinInitialPositionPercentOfStrip, // required
            double GCTCGC2_GrafNavWinInitialScopePercentOfStrip, // required

            // NOTE: MAIN GRAFVIEW TEXT OBJECTS
            string GCTCGC2_GrafViewFontName_AxisLabel_X,
            float GCTCGC2_GrafViewFontPointSize_AxisLabel_X,
            string GCTCGC2_GrafViewTestTimeAxisTitleText,
            System.Drawing.Color GCTCGC2_GrafViewTestTimeAxisTitleColor,
            string GCTCGC2_GrafViewFontName_AxisLabels_Y,
            float GCTCGC2_GrafViewFontPointSize_AxisLabels_Y,
            string GCTCGC2_GrafViewTempHumidAxisTitleText,
            System.Drawing.Color GCTCGC2_GrafViewTempHumidAxisTitleColor,
            string GCTCGC2_GrafViewIrradianceAxisTitleText,
            System.Drawing.Color GCTCGC2_GrafViewIrradianceAxisTitleColor,
            string GCTCGC2_GrafViewFontName_AxisTicks,
            float GCTCGC2_GrafViewFontPointSize_AxisTicks,
            System.Drawing.Color GCTCGC2_GrafViewAxisTickColor,

            //                   *** HANDLE FOR NEW GRAFCONTEXT REGISTRY ENTRY ***
            out int GCTCGC2_NewGrafContextHandle,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GCTCGC2_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        // NOTE: THIS REFRESHES GRAFPANEL DISPLAY FOR THE AFFECTED CONTEXT.
        {
            // Every layout and text value comes from the caller. Only the panel alpha stays fixed
            // at 255.
            return (LIB_GrafContextTools.GrafContextTools_CreateGrafContext(
                GCTCGC2_GrafContextParentControl, // required
                GCTCGC2_GrafContextBoundsRectPixels, // required
                GCTCGC2_GrafContextComponentInsetFromBoundsPixels, // required
                // NOTE: GRAFPANEL (GRAFCTL + GRAFNAV) + GRAFVIEWS
                255, // alpha factor of 1.0 - required
                GCTCGC2_GrafPanelBackColor, // required
                // NOTE: GRAFCTL + GRAFNAV + GRAFVIEWS
                GCTCGC2_GrafCtlPcntOfGraphPanelHeight, // required
                GCTCGC2_GrafCtlToGrafNavSepPixels,
                GCTCGC2_GrafNavPercentOfGrafPanelHeight, // required
                GCTCGC2_GrafNavToGrafViewSepPixels, // required
                // NOTE: GRAFNAV PARAMTERS
                GCTCGC2_GrafNavWinTransparency, // required
                GCTCGC2_GrafNavWinTint, // required
                GCTCGC2_GrafNavWinInitialPositionPercentOfStrip, // required
                GCTCGC2_GrafNavWinInitialScopePercentOfStrip, // required
                // NOTE: GRAFCTL CHECKBOXES - ALL CHECKBOX INFO SETUP INITIALIZE='NO'
                // NOTE: MAIN GRAFVIEW TEXT OBJECTS
                GCTCGC2_GrafViewFontName_AxisLabel_X,
                GCTCGC2_GrafViewFontPointSize_AxisLabel_X,
                GCTCGC2_GrafViewTestTimeAxisTitleText,
                GCTCGC2_GrafViewTestTimeAxisTitleColor,
                GCTCGC2_GrafViewFontName_AxisLabels_Y,
                GCTCGC2_GrafViewFontPointSize_AxisLabels_Y,
                GCTCGC2_GrafViewTempHumidAxisTitleText,
                GCTCGC2_GrafViewTempHumidAxisTitleColor,
                GCTCGC2_GrafViewIrradianceAxisTitleText,
                GCTCGC2_GrafViewIrradianceAxisTitleColor,
                GCTCGC2_GrafViewFontName_AxisTicks,
                GCTCGC2_GrafViewFontPointSize_AxisTicks,
                GCTCGC2_GrafViewAxisTickColor,
                // HANDLE FOR NEW GRAFCONTEXT REGISTRY ENTRY
                out GCTCGC2_NewGrafContextHandle,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GCTCGC2_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_DisposeGrafContext(
            int GCTDGC_GrafContextHandle,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GCTDGC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The handle comes from one of the create calls. Success or failure and the reason
            // come back through the return value and the error text.
            return (LIB_GrafContextTools.GrafContextTools_DisposeGrafContext(
                GCTDGC_GrafContextHandle,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GCTDGC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************

        public enum DBToolsDataSourceTechnologyType
        {
            /// <summary>
            /// The numeric values are 0, 1 and 2 in this order. Keep new kinds before
            /// DataSrc_Unknown only if no stored or compared value depends on those numbers.
            /// </summary>
            DataSrc_DelimTextFile = 0,
            DataSrc_FixedTextFile,
            DataSrc_Unknown
        }

        /// <summary>
        /// This struct holds the data source address passed to
        /// GrafTrac_ConnectDataSourceToGrafContext. Fill it with one of the
        /// GrafTrac_BuildDataSourceAddressInfo_ helpers rather than by hand.
        /// </summary>
        public struct DBToolsDataSourceAddressInfoType
        {
            // ****************************************************************************
            public DBToolsDataSourceTechnologyType DataSourceTechnology;
            public string DataSourceEngineConnector;
            public string DataSourceLocation;
            public string DataSourceTable;
            // ****************************************************************************
            public string DataSourceSchemaInfo;
            public int DataSourcePlatformInfo1;
            public int DataSourcePlatformInfo2;
        }

        // ****************************************************************************
        public static bool GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(
            string GTBDSAIDT_DelimTextFileFQP,
            string GTBDSAIDT_DelimTextFileSchemaInfo,
            int GTBDSAIDT_RESERVED_1,
            int GTBDSAIDT_RESERVED_2,
            out DBToolsDataSourceAddressInfoType GTBDSAIDT_DelimTextFileDataSourceAddress,
            out string GTBDSAIDT_ErrorText)
        {
            // The two reserved integers are passed through unchanged to the library builder.
            return LIB_DBTools.DBTools_BuildDataSourceAddress_DELIMTEXTFILE(GTBDSAIDT_DelimTextFileFQP,
                GTBDSAIDT_DelimTextFileSchemaInfo, GTBDSAIDT_RESERVED_1, GTBDSAIDT_RESERVED_2,
                out GTBDSAIDT_DelimTextFileDataSourceAddress, out GTBDSAIDT_ErrorText);
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_BuildDataSourceAddressInfo_FIXEDTEXT(
            string GTBDSAIFT_FixedTextFileFQP,
            string GTBDSAIFT_FixedTextSchemaInfo,
            int GTBDSAIFT_FixedTextRecordSizeByteCount,
            int GTBDSAIFT_FixedTextNonRecordByteCount,
            out DBToolsDataSourceAddressInfoType GTBDSAIFT_FixedTextFileDataSourceAddress,
            out string GTBDSAIFT_ErrorText)
        {
            // The record size and non-record byte count take the same argument slots that hold the
            // reserved values in the delimited-text builder.
            return LIB_DBTools.DBTools_BuildDataSourceAddress_FIXEDTEXTFILE(GTBDSAIFT_FixedTextFileFQP,
                GTBDSAIFT_FixedTextSchemaInfo, GTBDSAIFT_FixedTextRecordSizeByteCount, GTBDSAIFT_FixedTextNonRecordByteCount,
                out GTBDSAIFT_FixedTextFileDataSourceAddress, out GTBDSAIFT_ErrorText);
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_ConnectDataSourceToGrafContext(
            int GTCDSTGC_GrafContextHandle,
            // *** NEW DATA SOURCE ADDRESSS INFO ***
            DBToolsDataSourceAddressInfoType GTCDSTGC_DataSourceAddressInfo,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTCDSTGC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // Connecting a source is a separate step from creating a context, so a context can
            // exist before any data is attached.
            return (LIB_GrafContextTools.GrafContextTools_ConnectDataSourceToGrafContext(
                GTCDSTGC_GrafContextHandle,
                GTCDSTGC_DataSourceAddressInfo,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTCDSTGC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************

        public enum GraphAxisIDType
        {
            /// <summary>
            /// Axis_X_Time is 0 here, so the two Y axes are 1 and 2.
            /// </summary>
            Axis_X_Time = 0,
            Axis_Y_TemperatureHumidity,
            Axis_Y_Irradiance
        }

        /// <summary>
        /// These values are one less than the matching members of GraphAxisIDType.
        /// YAxis_TemperatureHumidity is 0 here but 1 there, so a plain cast between the two enums
        /// picks the wrong axis.
        /// </summary>
        public enum GraphYAxisIDType
        {
            YAxis_TemperatureHumidity = 0,
            YAxis_Irradiance,
            GraphYAxisID_PRIMARY = YAxis_TemperatureHumidity,
            GraphYAxisID_AUX = YAxis_Irradiance
        }

        /// <summary>
        /// This struct describes one selectable group of fields drawn on a single Y axis.
        /// GroupFieldNameSet and GroupFieldColorSet are read index by index, so they must be the
        /// same length.
        /// </summary>
        public struct GraphFieldGroupInfoType
        {
            public string GroupDscr;
            /// <summary>
            /// These arrays are reference fields. Copying the struct shares them rather than
            /// duplicating them.
            /// </summary>
            public string[] GroupFieldNameSet;
            public System.Drawing.Color[] GroupFieldColorSet;
            public GraphYAxisIDType GroupYAxisID;
            public bool GroupActive;
            public System.Drawing.Drawing2D.DashStyle GroupLineStyle;
            public int GroupLineWidth;
            public System.Drawing.Color GroupMrkrColor;
        }

        // ****************************************************************************
        public static bool GrafTrac_AddDataSourceFieldGroupToGrafTracContext(
            int GTADSFGTGTC_GrafContextHandle,
            // *** NEW DATA SET INFO ***
            GraphFieldGroupInfoType GTADSFGTGTC_DataSourceFieldGroupInfo,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTADSFGTGTC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            return (LIB_GrafContextTools.GrafContextTools_AddDataSourceFieldGroupToGrafContext(
                GTADSFGTGTC_GrafContextHandle,
                GTADSFGTGTC_DataSourceFieldGroupInfo,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTADSFGTGTC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_UpdateGrafContext(
            int GTUGC_GrafContextHandle,
            // *** WHAT TYPE OF PLOTTING SHOULD BE PERFORMED ***
            bool GTUGC_UpdateGrafNav,
            bool GTUGC_UpdateGrafView,
            bool GTUGC_MakeGrafPanelVisible,
            //                  *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTUGC_ErrorText)
        // NOTE: THIS UPDATES THE INDICATED BY PARAMETER VALUES GRAPH CONTROL(S).
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            return (LIB_GrafContextTools.GrafContextTools_UpdateGrafContext(
                GTUGC_GrafContextHandle,
                GTUGC_UpdateGrafNav,
                GTUGC_UpdateGrafView,
                GTUGC_MakeGrafPanelVisible,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTUGC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafNavPosition(
            int GTSGNP_GrafContextHandle,
            // *** NEW GRAFNAV WINDOW POSITION PERCENTAGE ***
            uint GTSGNP_GrafNavPositionPercentOfStrip,
            //              *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGNP_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The whole-percent value is widened to double and sent to the same library call as
            // the fine version, so the two setters differ only in precision.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafNavPosition(
                GTSGNP_GrafContextHandle,
                GTSGNP_GrafNavPositionPercentOfStrip,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTSGNP_ErrorText, 0.0));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafNavPositionFine(
            int GTSGNPF_GrafContextHandle,
            // *** NEW GRAFNAV WINDOW POSITION PERCENTAGE ***
            double GTSGNPF_GrafNavPositionPercentOfStripFine,
            //              *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGNPF_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // This takes a fractional percentage, so the window can be placed between
            // whole-percent steps.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafNavPosition(
                GTSGNPF_GrafContextHandle,
                GTSGNPF_GrafNavPositionPercentOfStripFine,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTSGNPF_ErrorText, 0.0));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafNavScope(
            int GTSGNS_GrafContextHandle,
            // *** NEW GRAFNAV WINDOW SCOPE PERCENTAGE ***
            uint GTSGNS_GrafNavScopePercentOfStrip,
            //              *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGNS_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // This is the scope counterpart of GrafTrac_SetGrafNavPosition. The whole percent is
            // widened to double.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafNavScope(
                GTSGNS_GrafContextHandle,
                GTSGNS_GrafNavScopePercentOfStrip,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTSGNS_ErrorText, 0.0));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafNavScopeFine(
            int GTSGNSF_GrafContextHandle,
            // *** NEW GRAFNAV WINDOW SCOPE PERCENTAGE ***
            double GTSGNSF_GrafNavScopePercentOfStripFine,
            //              *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGNSF_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // This sets the scope to a fractional percentage through the same library call as
            // GrafTrac_SetGrafNavScope.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafNavScope(
                GTSGNSF_GrafContextHandle,
                GTSGNSF_GrafNavScopePercentOfStripFine,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTSGNSF_ErrorText, 0.0));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static void GrafTrac_UpdateDataSourceFieldGroupNames(
            int GrafContextHandle,
            string[] NewNamesInOrder
            )
        {
            // This passes through to the library with no error text or return value, so the caller
            // cannot see a failure here.
            LIB_GrafContextTools.UpdateDataSourceFieldGroupNames(GrafContextHandle, NewNamesInOrder);
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_PopulateDataSourceFieldGroup(
            string GTPDSFG_DataSouceFieldGroupName,
            string GTPDSFG_DataSourceFieldList,
            System.Drawing.Color GTPDSFG_DataSourceFieldColor,
            GraphYAxisIDType GTPDSFG_DataSourceYAxisID,
            bool GTPDSFG_DashedLine,
            out GraphFieldGroupInfoType GTPDSFG_DataSourceFieldGroup,
            out string GTPDSFG_ErrorText)
        {
            // The error text is set first so the out parameter is assigned before any later step.
            // It is then cleared only after every member is filled.
            GTPDSFG_ErrorText = "<Undefined>";

            // This builds a field group in memory only. It touches no context, so it is usually
            // followed by GrafTrac_AddDataSourceFieldGroupToGrafTracContext.
            GTPDSFG_DataSourceFieldGroup.GroupDscr = GTPDSFG_DataSouceFieldGroupName;

            // NOTE: PARSE DELIMITED STRING INTO THE MEMBER ARRAY
            // GROUPFIELDNAMESET, SO NUMBER IS DEFINED BY INPUT
            int FieldIndex = 0;
            // The field list is split on "|", so "T1|T2|T3" gives three names. The number of names
            // fixes the size of the colour array that follows.
            var ParsedFieldListCount =
                LIB_GenTools.ParseString(GTPDSFG_DataSourceFieldList, "|",
                out GTPDSFG_DataSourceFieldGroup.GroupFieldNameSet);

            // NOTE: FILL THE FIELD COLORSET WITH THE INPUT VALUE
            GTPDSFG_DataSourceFieldGroup.GroupFieldColorSet = new
                System.Drawing.Color[ParsedFieldListCount];

            // Every field in the group gets the single input colour. Per-field colours need the
            // struct to be edited after this call.
            for (; FieldIndex < ParsedFieldListCount; FieldIndex++)
            {
                GTPDSFG_DataSourceFieldGroup.GroupFieldColorSet[FieldIndex] =
                    GTPDSFG_DataSourceFieldColor;
            }

            // FILL OUT THE REMAINING MEMBERS OF THE STRUCTURE
            GTPDSFG_DataSourceFieldGroup.GroupYAxisID =
                GTPDSFG_DataSourceYAxisID;

            // New groups always start active, so they show as soon as they are added.
            GTPDSFG_DataSourceFieldGroup.GroupActive = true;

            // Only two styles are produced here: Dash when the flag is true and Solid otherwise.
            if (GTPDSFG_DashedLine)
            {
                GTPDSFG_DataSourceFieldGroup.GroupLineStyle =
                    System.Drawing.Drawing2D.DashStyle.Dash;
            }
            else
            {
                GTPDSFG_DataSourceFieldGroup.GroupLineStyle =
                    System.Drawing.Drawing2D.DashStyle.Solid;
            }

            // The line width is always 2 for groups built here.
            GTPDSFG_DataSourceFieldGroup.GroupLineWidth = 2;

            // Markers use the same colour as the lines.
            GTPDSFG_DataSourceFieldGroup.GroupMrkrColor =
                GTPDSFG_DataSourceFieldColor;

            GTPDSFG_ErrorText = "";

            // Once this line is reached, this always returns true. A failure inside ParseString
            // would appear as an exception, not as false.
            return (GTPDSFG_ErrorText == "");
        }

        // ****************************************************************************
        public static bool GrafTrac_SetupDataSourceFieldGroupCheckboxes(
            int GTSDSFGC_GrafContextHandle,
            int GTSDSFGC_GrafContextCheckBoxesPerRow,
            string GTSDSFGC_GrafContextCheckBoxesFontName,
            float GTSDSFGC_GrafContextCheckBoxesFontPointSize,
            out string GTSDSFGC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // This lays out one checkbox per field group, wrapped at the given count per row. Add
            // the groups before calling it so each has a box.
            return (LIB_GrafContextTools.GrafContextTools_SetupDataSourceFieldGroupCheckboxes(GTSDSFGC_GrafContextHandle,
                    GTSDSFGC_GrafContextCheckBoxesPerRow,
                    GTSDSFGC_GrafContextCheckBoxesFontName,
                    GTSDSFGC_GrafContextCheckBoxesFontPointSize,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSDSFGC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafNavScopeLimits(
            int GTSGNSL_GrafContextHandle,
            double GTSGNSL_GrafNavScopePcntMin,
            double GTSGNSL_GrafNavScopePcntMax,
            // *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGNSL_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The limits are percentages of the navigator strip and bound the scope values
            // accepted later.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafNavScopeLimits(GTSGNSL_GrafContextHandle,
                    GTSGNSL_GrafNavScopePcntMin, GTSGNSL_GrafNavScopePcntMax,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSGNSL_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafContextAxisLimits(
            int GTSGCAL_GrafContextHandle,
            GraphYAxisIDType GTSGCAL_AxisToLimit,
            bool GTSGCAL_AxisLimitActive,
            double GTSGCAL_AxisLimitLO,
            double GTSGCAL_AxisLimitHI,
            out string GTSGCAL_ErrorText)
        {
            // Only the two Y axes can be limited. When the active flag is false, the LO and HI
            // values are passed on but the limit is switched off.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafContextAxisLimits(GTSGCAL_GrafContextHandle,
                    GTSGCAL_AxisToLimit, GTSGCAL_AxisLimitActive, GTSGCAL_AxisLimitLO, GTSGCAL_AxisLimitHI,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSGCAL_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafContextTimeAxisModifiers(
            int GTSGCTAM_GrafContextHandle,
            double GTSGCTAM_NewTimeAxisOffset,
            double GTSGCTAM_NewTimeAxisDivisor,
            string GTSGCTAM_NewTimeAxisFormat,
            // *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTSGCTAM_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The offset, divisor and format string are passed through together to change how test
            // time is shown on the X axis.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafContextTimeAxisModifiers(GTSGCTAM_GrafContextHandle,
                    GTSGCTAM_NewTimeAxisOffset, GTSGCTAM_NewTimeAxisDivisor, GTSGCTAM_NewTimeAxisFormat,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSGCTAM_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafContextAxisTitleText(
            int GTSGCATT_GrafContextHandle,
            GraphAxisIDType GTSGCATT_AxisToTitle,
            string GTSGCATT_AxisTitleText,
            out string GTSGCATT_ErrorText)
        {
            // This takes GraphAxisIDType, not GraphYAxisIDType, so the time axis can also be
            // titled here.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafContextAxisTitleText(GTSGCATT_GrafContextHandle,
                    GTSGCATT_AxisToTitle, GTSGCATT_AxisTitleText,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSGCATT_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(
            int GTCDSFGIAC_GrafContextHandle,
            // *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTCDSFGIAC_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // This removes the groups and their checkboxes together, so the checkbox set and the
            // group list stay in step.
            return (LIB_GrafContextTools.GrafContextTools_ClearDataSourceFieldGroupInfoAndCheckboxes(
                GTCDSFGIAC_GrafContextHandle,
                // NOTE: EMPTY IF NO ERROR TO REPORT.
                out GTCDSFGIAC_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************

        public enum ImageType
        {
            /// <summary>
            /// The values are ordered from the narrowest capture, the main chart alone, to the
            /// widest, everything including the legend.
            /// </summary>
            MainChart,
            NavChart,
            AllExceptLegend,
            All,
            ExportImage = All
        }

        // ****************************************************************************
        public static bool GrafTrac_GetGrafContextImage(
            int GTGGCI_GrafContextHandle,
            // *** WHICH GRAFCONTEXT IMAGE WANTED ***
            ImageType GTGGCI_ImageType,
            // *** TARGET IMAGE ***
            out System.Drawing.Image GTGGCI_TargetImage,
            //              *** CONNECTDATASOURCE ERROR STRING OBJECT ***
            out string GTGGCI_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The image comes back through the out parameter.
            return (LIB_GrafContextTools.GrafContextTools_GetGrafContextImage(GTGGCI_GrafContextHandle,
                    GTGGCI_ImageType, out GTGGCI_TargetImage,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTGGCI_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_SetGrafContextComponentDimensions(
            int GTSGCCD_GrafContextHandle,
            bool GTSGCCD_IsGrafView,
            int GTSGCCD_GrafContextComponentWidth,
            int GTSGCCD_GrafContextComponentHeight,
            bool GTSGCCD_RefreshGraph,
            bool GTSGCCD_OptimizeTextForPrinter,
            // *** ERROR STRING OBJECT
            out string GTSGCCD_ErrorText)
        // NOTE: ErrorText IS EMPTY IF NO ERROR TO REPORT.
        {
            // The refresh flag allows several resizes before one redraw, and the printer flag
            // changes how text is prepared for that size.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafContextComponentDimensions(GTSGCCD_GrafContextHandle,
                    GTSGCCD_IsGrafView, GTSGCCD_GrafContextComponentWidth, GTSGCCD_GrafContextComponentHeight,
                    GTSGCCD_RefreshGraph, GTSGCCD_OptimizeTextForPrinter,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTSGCCD_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_CopyGrafContextState(
                int GTCGCS_SourceGrafContextHandle,
                int GTCGCS_TargetGrafContextHandle,
                bool GTCGCS_CopyFieldNameCheckboxInfoAndStates,
                bool GTCGCS_CopyGrafNavPositionAndScope,
                // *** ERROR STRING OBJECT
                out string GTCGCS_ErrorText)
        {
            // The two flags choose which parts of the state go from source to target. Both handles
            // must refer to existing contexts.
            return (LIB_GrafContextTools.GrafContextTools_CopyGrafContextState(GTCGCS_SourceGrafContextHandle,
                    GTCGCS_TargetGrafContextHandle, GTCGCS_CopyFieldNameCheckboxInfoAndStates, GTCGCS_CopyGrafNavPositionAndScope,
                    // NOTE: EMPTY IF NO ERROR TO REPORT.
                    out GTCGCS_ErrorText));
        } // END OF PUBLIC ENTRY POINT

        // ****************************************************************************

        public static bool GrafTrac_SetGrafContextFullLegendTitleInfo(
            int GCTSGCFLTI_GrafContextHandle,
            string GCTSGCFLTI_GrafViewFullContextTitleText,
            string GCTSGCFLTI_GrafViewFullContextTitleFontName,
            float GCTSGCFLTI_GrafViewFullContextTitleFontSize,
            // *** ERROR STRING ***
            out string GCTSGCFLTI_ErrorText)
        {
            // This sets the title used in the full legend view together with its font name and
            // size.
            return (LIB_GrafContextTools.GrafContextTools_SetGrafContextFullLegendTitleInfo(GCTSGCFLTI_GrafContextHandle,
            GCTSGCFLTI_GrafViewFullContextTitleText,
            GCTSGCFLTI_GrafViewFullContextTitleFontName,
            GCTSGCFLTI_GrafViewFullContextTitleFontSize,
            // NOTE: EMPTY IF NO ERROR TO REPORT.
            out GCTSGCFLTI_ErrorText));
        }
        // END OF PUBLIC ENTRY POINT      

        // ****************************************************************************

        public static bool GrafTrac_GetGrafContextGrafNavViewInfo(
            int GCTGGCGNVI_GrafContextHandle,
            out double GCTGGCGNVI_GrafNavViewPositionPercentage,
            out double GCTGGCGNVI_GrafNavViewScopePercentage,
            // NOTE: ERROR STRING
            out string GCTGGCGNVI_ErrorText)
        // RETURNS: TRUE => THE GRAFNAV VIEW INFO WAS ACQUIRED
        //          FALSE => MAJOR GRAPHCONTEXT INFO EVENT
        {
            // Position and scope come back as fractional percentages, the same units the fine
            // setters take.
            return (LIB_GrafContextTools.GrafContextTools_GetGrafContextGrafNavViewInfo(
                GCTGGCGNVI_GrafContextHandle,
                out GCTGGCGNVI_GrafNavViewPositionPercentage,
                out GCTGGCGNVI_GrafNavViewScopePercentage,
                // NOTE: EMPTY IF NO ERROR TO REPORT
                out GCTGGCGNVI_ErrorText));
        }
        // END OF PUBLIC ENTRY POINT

        // ****************************************************************************
        public static bool GrafTrac_CopyGrafNavPositionAndScope(
            int SourceContextHandle,
            int DestinationContextHandle,
            // NOTE: ERROR STRING
            out string ErrorText)
        {
            // This copies only the navigator window, a narrower call than
            // GrafTrac_CopyGrafContextState with just its position flag set.
            return (LIB_GrafContextTools.GrafContextTools_CopyGrafNavPositionAndScope(SourceContextHandle,
                DestinationContextHandle,
                // NOTE: EMPTY IF NO ERROR TO REPORT
                out ErrorText));
        }
        // ***************************************************************************       
    }
    // END OF CLASS
}
// END OF NAMESPACE
