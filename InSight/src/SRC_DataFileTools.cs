/*
 * Recognizes several kinds of instrument data file from their opening text. It rewrites each
 * supported kind into a flat semicolon-delimited file with a matching schema INI, then hands that
 * file to the GrafTrac API to build graph field groups. GetDataFileContentType picks a content
 * type from the stream's encoding preamble and first lines; the caller then uses the matching
 * GraphDataFile_* routine. That routine clears the target graph context, calls a Build* routine
 * that writes the flat file, a .LOG diagnostics file and SCHEMA_INI.SRC into the temp folder,
 * connects that file as a delimited-text data source, and then either creates field groups with
 * palette colors or copies the state of a template context. Most routines start an out error text
 * at "<Undefined>", set it to "" only on success, and return the test of that text.
 * SetupDataFileContentDescriptors must run before descriptors are read or translated.
 */
using InSight;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using System.Text.RegularExpressions;

using GrafTrac;
using static GrafTrac.API;

/// <summary>
/// Holds only static members. The descriptor dictionaries are its only mutable shared state. Every
/// graph routine writes its flat file and SCHEMA_INI.SRC to the same fixed names in the temp
/// folder, so a later graph call rewrites the schema file an earlier one connected to.
/// </summary>
static class SRC_DataFileTools
{
    //  Constants and Enumerations for internal use

    //  Data File Content Types handled by this package
    public enum DataFileContentType
    {
        //  *all must be in same order as "D_DS_DataFileContentTypeShortLabelSet" in file 9920.SGN_Display.cs
        FileContent_S3TDataFileTempRDG,
        FileContent_S3TDataFileTempRAW,
        FileContent_CISeries_PanelPC,
        FileContent_CISeries_Legacy,
        FileContent_Xenotest,
        /// <summary>
        /// GetDataFileContentType returns FileContent_ERROR only when opening or reading the file
        /// throws. It returns FileContent_UNKNOWN when the file was read but no recognizer accepted
        /// it.
        /// </summary>
        FileContent_ERROR,
        FileContent_UNKNOWN
    };
    /// <summary>
    /// Result of GetDataFileEncodingType. Only the UTF-16 LE and UTF-8 results lead
    /// GetDataFileContentType to any recognizer; all the other values end as an unknown file.
    /// </summary>
    public enum DataFileEncodingType
    {
        FileEncoding_UTF8,
        FileEncoding_UTF16_LE,
        FileEncoding_UTF16_BE,
        FileEncoding_UTF32_LE,
        FileEncoding_UTF32_BE,
        FileEncoding_UNKNOWN
    };
    public enum DataFileHeaderColumnSetType
    {
        //  *this list *must* be in same order as _DataFileTools_FileHeaderColumnSet
        FileColumnSet_S3TDataFileTempRDG,
        /// <summary>
        /// Cast to int, a member of this enum indexes _DataFileTools_FileHeaderColumnSet. For
        /// example, FileColumnSet_S3TDataFileTempRAW is 1 and selects the header with "Raw
        /// Temperature" as its fourth column.
        /// </summary>
        FileColumnSet_S3TDataFileTempRAW,
    };
    /// <summary>
    /// Member names are written verbatim as column headers of the CI-Series and Xenotest flat
    /// files, and they are passed as GrafTrac field lists. Renaming a member therefore changes the
    /// flat-file header and the column a field group binds to. The trailing comments give the
    /// source header texts that map to each member.
    /// </summary>
    private enum DisplayFields
    {
        TestTime,               //      # Test Time                                 <== "Time [h]";"Test Time [h]"

        Irr,                    //      # Irr                                       <== "Irr";"Irradiance"

        Irr_340nm,              //      # Irr 340nm                                 <== "340 nm";"340nm"
        Irr_420nm,              //      # Irr 420nm                                 <== "420 nm";"420nm"
        Irr_300_400nm,          //      # Irr 300-400nm                             <== "300-400 nm";"300-400nm"
        Irr_300_800nm,			//      # Irr 300-800nm                             <== "300-800 nm"
        Irr_Lux,                //      # Irr lx                                    <== "Lux"
        Irr_kLux,               //      # Irr klx

        CHT,                    //      # ChT                                       <== "CHT";"ChT"
        BPT,                    //      # BPT                                       <== "BPT"
        BST,                    //      # BST                                       <== "BST"
        WPT,                    //      # WPT                                       <== "WPT"
        WST,                    //      # WST                                       <== "WST"

        RH,                     //      # RH                                        <== "RH";"Rh"

        LampPower,              //      # Lamp Power                                <== "Lamp power"

        Damper,                 //      # Damper                                    <== "Damper"
        Flap,                   //      # Flap                                      <== "Flap"

        DamperControl,          //      # Damper Ctrl                               <== "Damper %";"Damper ctrl"
        HeaterControl,          //      # Heater Ctrl                               <== "Heater %";"Heater ctrl"
        RHControl,              //      # RH Ctrl                                   <== "Humidifier %";"Rh ctrl"
        LampControl,            //      # Lamp Crtl                                 <== "Lamp ctrl"
        FanControl,             //      # Fan Crtl                                  <== "Fan ctrl";"Fan control"

        FanSpeed,               //      # Fan Speed                                 <== "Fanspeed"

        WaterTemp,              //      # Water Temp                                <== "Water temp.";"Water °C" !WARNING! BEWARE REAL/PHONY '°' SYMBOLS
        BSTStatic,              //      # BST Static                                <== "BST static"
        CoolingUnit,            //      # Cooling                                   <== "Cooling unit"

        Irr34Left,              //      # Irr 34 L                                  <== "34 Left"
        Irr34Center,            //      # Irr 34 C                                  <== "34 Center"
        Irr34Right,             //      # Irr 34 R                                  <== "34 Right"
        Irr42Left,              //      # Irr 42 L                                  <== "42 Left"

        Irradiance1,			//      # Irradiance1 (Panel-PC only)               <== "Irradiance1"
        Irradiance2,			//      # Irradiance2 (Panel-PC only)               <== "Irradiance2"
        AmbientTemp,			//      # Ambient Temp (Panel-PC only)              <== "Ambient °C"
        Lamp_kW,				//      # Lamp kW   (Panel-PC only)                 <== "Lamp kW"
        Power,					//      # Power (Panel-PC only)                     <== "Power %"
        WaterResistivity,		//      # Water MΩ (Panel-PC only)                  <== "Water MΩ"
        Blower,					//      # Blower (Panel-PC only)                    <== "Blower %"
        HUB_C_BPT,              //      # HUB_C_BPT                                 <== "Rack1-BPT"
        HUB_M_BPT,              //      # HUB_M_BPT                                 <== "Rack2-BPT"
        HUB_A_BPT,              //      # HUB_A_BPT                                 <== "Rack3-BPT"
        HUB_C_BST,              //      # HUB_C_BST                                 <== "Rack1-BST"
        HUB_M_BST,              //      # HUB_M_BST                                 <== "Rack2-BST"
        HUB_A_BST,              //      # HUB_A_BST                                 <== "Rack3-BST"
        HUB_C_WPT,              //      # HUB_C_WPT                                 <== "Rack1-WPT"
        HUB_M_WPT,              //      # HUB_M_WPT                                 <== "Rack2-WPT"
        HUB_A_WPT,              //      # HUB_A_WPT                                 <== "Rack3-WPT"
        HUB_C_WST,              //      # HUB_C_WST                                 <== "Rack1-WST"
        HUB_M_WST,              //      # HUB_M_WST                                 <== "Rack2-WST"
        HUB_A_WST,              //      # HUB_A_WST                                 <== "Rack3-WST"

        Irr1_340nm,             //      # Irr1 340nm                                <== "Irr1 340 nm"
        Irr1_420nm,             //      # Irr1 420nm                                <== "Irr1 420 nm"
        Irr1_300_400nm,         //      # Irr1 300-400nm                            <== "Irr1 300-400 nm"
        Irr1_Lux,               //      # Irr1 lx                                   <== "Irr1 Lux"
        Irr2_340nm,             //      # Irr2 340nm                                <== "Irr2 340 nm"
        Irr2_420nm,             //      # Irr2 420nm                                <== "Irr2 420 nm"
        Irr2_300_400nm,         //      # Irr2 300-400nm                            <== "Irr2 300-400 nm"
        Irr2_Lux,               //      # Irr2 lx                                   <== "Irr2 Lux"

        /// <summary>
        /// GetCIFieldToForwardInfo and GetXenotestFieldToForwardInfo return this for any header
        /// they do not map. Their Add* callers then drop that header, so this value is not written
        /// to a flat file by the code shown.
        /// </summary>
        Unknown
    };
    /// <summary>
    /// Per-tag counters kept by BuildPhaseAlignedDataFile_S3T. There is one element for each entry
    /// of the frame tag set, at the same index, and the counters feed the per-tag section of the
    /// .LOG summary.
    /// </summary>
    private struct TagStatInfoType
    {
        /// <summary>
        /// Counts every line carrying this tag, including those later rejected as duplicates within
        /// a frame.
        /// </summary>
        public int TagStatTagCount;         //  # Tag readings
        /// <summary>
        /// Counts frames closed by a REFTAG line while this tag had no reading in that frame.
        /// </summary>
        public int TagStatMissingCount;     //  # Tag readings missing
        /// <summary>
        /// Counts readings of this tag that arrived while the tag already held a reading in the
        /// current frame.
        /// </summary>
        public int TagStatDuplicateCount;   //  # Tag readings duplicated
    }
    /// <summary>
    /// DoHeaderColumnMatch splits these on ';' and compares them field by field with the file's
    /// first line, ignoring case and surrounding spaces. A file matches only if it has exactly five
    /// columns in this order.
    /// </summary>
    private static string[] _DataFileTools_FileHeaderColumnSet = new string[]
    {
        "Date;Time;Test Time [h];Temperature;Tag Name",
        "Date;Time;Test Time [h];Raw Temperature;Tag Name"
    };
    /// <summary>
    /// In S3T data this tag marks a reference reading. In BuildPhaseAlignedDataFile_S3T a REFTAG
    /// line closes and writes a frame, and GraphDataFile_S3TRDG draws the REFTAG group in black.
    /// </summary>
    private static string _DataFileTools_ReferenceTagName = "REFTAG";
    /// <summary>
    /// Lines tagged with this name are logged as unrecognized and left out of the tag sets. In the
    /// RAW output, their tag and tag-temperature columns are written empty.
    /// </summary>
    private static string _DataFileTools_UnrecognizedTagName = "BADTAG";
    /// <summary>
    /// Written next to the flat file in the temp folder and passed with it to
    /// GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT. Every builder uses this same name.
    /// </summary>
    private static string _DataFileTools_SchemaINIFileName = "SCHEMA_INI.SRC";
    private static string _DataFileTools_SchemaINIFileDelim = ";";      //  "Format=Delimited(;)" !WARNING! Must be in sync with "_DataFileTools_CISeries_FieldDelim"
    /// <summary>
    /// Shared opening of the schema written by the RAW and RDG builders. Its three Col lines
    /// declare the S3T_DATE, S3T_TIME and TESTTIME columns that both builders write first, and the
    /// CI and Xenotest builders write their own schema lines instead.
    /// </summary>
    private static string[] _DataFileTools_SchemaINIFileBaseLineSet = new string[]
    {
        //  !WARNING! Make sure this is in sync with "BuildTimeRelativeDataFile_S3TRAW()"
        "Format=Delimited(" + _DataFileTools_SchemaINIFileDelim + ")",
        "CharacterSet=ANSI",
        "ColNameHeader=True",
        "MaxScanRows=0",
        "DecimalSymbol=.",
        "",
        "Col1=S3T_DATE     DateTime",
        "Col2=S3T_TIME     DateTime",
        "Col3=TESTTIME  Single"
    };
    private static string _DataFileTools_S3T_DATE_Tag = "S3T_DATE";             //  *"too hardwired!"
    private static string _DataFileTools_S3T_TIME_Tag = "S3T_TIME";             //  *"too hardwired!"
    private static string _DataFileTools_CI_TESTTIME = "TESTTIME";              //  *"too hardwired!"
    /// <summary>
    /// Numbering of builder-added columns continues from here, one past the Col3 line of the base
    /// set. Adding a Col line to the base set needs this raised by one, or two columns would share
    /// a number.
    /// </summary>
    private static int _DataFileTools_SchemaINIFileStartColNum = 4;             //  *"too hardwired!" Must be in sync with "_DataFileTools_SchemaINIFileBaseLineSet"
    /// <summary>
    /// Column types used in the generated schema lines. Time and readings are declared Single; the
    /// RAW tag name column is declared Text.
    /// </summary>
    private static string _DataFileTools_SchemaINIFile_ALL_TimeDataType = "Single";
    private static string _DataFileTools_SchemaINIFile_ALL_ReadingDataType = "Single";
    private static string _DateFileTools_SchemaINIFile_ALL_TagNameDataType = "Text";
    /// <summary>
    /// Joins a column name to its type in a schema line; for example, "Col4=S3T_ORGTIME   Single".
    /// </summary>
    private static string _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep = "   ";        //  *"too hardwired!" "Col<#>=<FieldName><_DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep><FieldType>"
    /// <summary>
    /// Column names of the RAW flat file after the three base columns, in written order. The
    /// RAWTEMP and TAGTEMP names are also translated to name the two RAW field groups.
    /// </summary>
    private static string _DataFileTools_SchemaINIFile_RAW_OrgTimeFieldName = "S3T_ORGTIME";
    private static string _DataFileTools_SchemaINIFile_RAW_RAWTempFieldName = "S3T_RAWTEMP";
    private static string _DataFileTools_SchemaINIFile_RAW_TagNameFieldName = "S3T_TAGNAME";
    private static string _DataFileTools_SchemaINIFile_RAW_TagTempFieldName = "S3T_TAGTEMP";

    /// <summary>
    /// INI section holding one key per DataFileContentType name, such as "FileContent_Xenotest".
    /// Each key's value is a palette file name relative to the application folder.
    /// </summary>
    private const string _DataFileTools_INIFile_SEC_ColorPalatteFiles = "ColorPalatteFiles";
    /// <summary>
    /// Separates fields both when CI-Series source lines are parsed and when the CI flat file is
    /// written.
    /// </summary>
    private const string _DataFileTools_CISeries_FieldDelim = ";";     //  Note: must match _DataFileTools_SchemaINIFileDelim
    /// <summary>
    /// Describes one output column of a flat file. FieldOffsInDataCompSet is the position of the
    /// source value in a split CI data line. FieldRequiresNumericFilter makes the CI builder turn
    /// decimal commas into points and makes the Xenotest schema declare the column Single rather
    /// than Text.
    /// </summary>
    private struct FieldToForwardInfoType
    {
        public string FieldOrigHeaderID;
        public int FieldOffsInDataCompSet;
        public Boolean FieldRequiresNumericFilter;
    }

    //  Data File Content Descriptors Package Variables
    static Dictionary<DataFileContentType, string> DefaultDataFileContentDescriptors;
    /// <summary>
    /// Translated copy of the defaults, keyed the same way. It is what GetDataFileContentDescriptor
    /// reads.
    /// </summary>
    static Dictionary<DataFileContentType, string> DataFileContentDescriptors;

    //  Data File Content Descriptors Package routines
    public static void SetupDataFileContentDescriptors()
    {
        //  Update this code with any modifications to "DataFileContentType" enum type
        DefaultDataFileContentDescriptors = new Dictionary<DataFileContentType, string>();
        // Every DataFileContentType member needs an entry here, because
        // GetDataFileContentDescriptor indexes the dictionary directly and a missing key throws
        // KeyNotFoundException.
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_S3TDataFileTempRDG, "S3T Temperature Data");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_S3TDataFileTempRAW, "S3T RAW Data");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_CISeries_PanelPC, "Panel-PC Ci-Series Data");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_CISeries_Legacy, "Legacy Ci-Series Data");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_Xenotest, "Xenotest Data");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_ERROR, "Error Content Type");
        DefaultDataFileContentDescriptors.Add(DataFileContentType.FileContent_UNKNOWN, "Unknown Content Type");

        // The copy keeps the untranslated defaults intact, so SetupTranslations can always
        // translate from the original text.
        DataFileContentDescriptors = new Dictionary<DataFileContentType, string>(DefaultDataFileContentDescriptors);
    }
    public static string GetDataFileContentDescriptor(DataFileContentType TheDataFileContentType)
    {
        // Throws NullReferenceException if SetupDataFileContentDescriptors has not run yet,
        // because the dictionary is still null.
        return DataFileContentDescriptors[TheDataFileContentType];
    }
    public static void SetupTranslations()
    {
        // Each descriptor is translated from its default, not from its current value, so calling
        // this again after a language change does not translate already-translated text.
        foreach (DataFileContentType TheDataFileContentType in DefaultDataFileContentDescriptors.Keys)
        {
            DataFileContentDescriptors[TheDataFileContentType] = Translation.GetTranslation(DefaultDataFileContentDescriptors[TheDataFileContentType]);
        }
    }

    //  Private support routines for Package routines below
    private static void InitTagStatInfo(out TagStatInfoType ITSI_TagStatInfo)
    {
        // All three counters must be assigned because the parameter is out.
        // BuildPhaseAlignedDataFile_S3T calls this for each per-tag element before its second
        // pass.
        ITSI_TagStatInfo.TagStatTagCount = 0;
        ITSI_TagStatInfo.TagStatMissingCount = 0;
        ITSI_TagStatInfo.TagStatDuplicateCount = 0;
    }
    /// <summary>
    /// Maps the byte-order-mark preamble reported by the reader's detected encoding to an encoding
    /// value. It chooses first by preamble length and then by exact bytes. An empty preamble, any
    /// other length, or unmatched bytes gives FileEncoding_UNKNOWN.
    /// </summary>
    private static DataFileEncodingType GetDataFileEncodingType(byte[] GDFET_DataFilePreambleBytes)
    {
        DataFileEncodingType GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UNKNOWN;

        DebugOutput.WriteIndented($".GetDataEncodingType()...Preamble Length={GDFET_DataFilePreambleBytes.Length}...");

        switch (GDFET_DataFilePreambleBytes.Length)
        {
            case 2:
                if ((GDFET_DataFilePreambleBytes[0] == 255) && (GDFET_DataFilePreambleBytes[1] == 254))
                {
                    GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UTF16_LE;
                }
                else if ((GDFET_DataFilePreambleBytes[0] == 254) && (GDFET_DataFilePreambleBytes[1] == 255))
                {
                    GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UTF16_BE;
                }
                break;
            case 3:
                if ((GDFET_DataFilePreambleBytes[0] == 239) && (GDFET_DataFilePreambleBytes[1] == 187) && (GDFET_DataFilePreambleBytes[2] == 191))
                {
                    GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UTF8;
                }
                break;
            case 4:
                // The UTF-32 LE preamble begins with the same two bytes as UTF-16 LE; only the
                // four-byte length keeps the two apart.
                if ((GDFET_DataFilePreambleBytes[0] == 255) && (GDFET_DataFilePreambleBytes[1] == 254) && (GDFET_DataFilePreambleBytes[2] == 0) && (GDFET_DataFilePreambleBytes[3] == 0))
                {
                    GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UTF32_LE;
                }
                else if ((GDFET_DataFilePreambleBytes[0] == 0) && (GDFET_DataFilePreambleBytes[1] == 0) && (GDFET_DataFilePreambleBytes[2] == 254) && (GDFET_DataFilePreambleBytes[3] == 255))
                {
                    GDFET_ReturnValue = DataFileEncodingType.FileEncoding_UTF32_BE;
                }
                break;
        }

        DebugOutput.ODSN($"{Enum.GetName(typeof(DataFileEncodingType), GDFET_ReturnValue)}");

        return GDFET_ReturnValue;
    }
    /// <summary>
    /// Tests whether a header line matches one of the fixed S3T header sets. For example, " date
    /// ;TIME;test time [h];Raw Temperature;tag name" matches the RAW set, but the same line with a
    /// sixth column does not.
    /// </summary>
    public static bool DoHeaderColumnMatch(DataFileHeaderColumnSetType DHCM_FileHeaderColumnSetID, string DHCM_FileHeaderColumnStrToMatch)
    {
        bool DHCM_ReturnValue = false;

        string[] DataFileHeaderColumnSetID_SplitSubStrs;
        string[] DataFileHeaderColumnStrToMatch_SplitSubStrs;

        // The field counts must be equal before any field is compared. This also keeps the index
        // loop inside both split arrays.
        if (LIB_GenTools.ParseString(_DataFileTools_FileHeaderColumnSet[(int)DHCM_FileHeaderColumnSetID], ";", out DataFileHeaderColumnSetID_SplitSubStrs, false) == LIB_GenTools.ParseString(DHCM_FileHeaderColumnStrToMatch, ";", out DataFileHeaderColumnStrToMatch_SplitSubStrs, false))
        {
            int HeaderColumnCheckIndx = 0;
            int HeaderColumnCheckIndxLimit = DataFileHeaderColumnSetID_SplitSubStrs.Length;
            bool HeaderColumnsMatched = true;
            // Stops at the first mismatching field, leaving HeaderColumnsMatched false so the
            // result stays false.
            while ((HeaderColumnCheckIndx < HeaderColumnCheckIndxLimit) && (HeaderColumnsMatched != false))
            {
                DebugOutput.WriteLineIndented(".[" + DataFileHeaderColumnSetID_SplitSubStrs[HeaderColumnCheckIndx] + "] =?= [" + DataFileHeaderColumnStrToMatch_SplitSubStrs[HeaderColumnCheckIndx] + "]");
                if (DataFileHeaderColumnSetID_SplitSubStrs[HeaderColumnCheckIndx].Trim().ToUpper() != DataFileHeaderColumnStrToMatch_SplitSubStrs[HeaderColumnCheckIndx].Trim().ToUpper())
                {
                    HeaderColumnsMatched = false;
                }
                else
                {
                    HeaderColumnCheckIndx++;
                }
            }
            if (HeaderColumnsMatched != false)
            {
                DHCM_ReturnValue = true;
            }
        }

        return DHCM_ReturnValue;
    }
    /// <summary>
    /// Finds the first line that starts with the CI-Series field header prefix and ends with
    /// ";Message;". It returns the line's index, or -1 and false when none is found within the
    /// limit.
    /// </summary>
    private static bool FindCISeriesDataFieldHeaderLine(string[] FCISDFHL_CISeriesDataFileLineSet, out int FCISDFHL_CISeriesDataFieldHeaderLineIndex, int FCISDFHL_CISeriesDataFileLineSetMaxCheckIndex = int.MaxValue)
    {
        int FCISDFHL_CISeriesDataFileLineIndex = 0;
        // Only lines before the smaller of the array length and the caller's limit are scanned;
        // for example, a limit of 500 on a 20-line array checks all 20 lines.
        int FCISDFHL_CISeriesDataFileLineIndexLimit = Math.Min(FCISDFHL_CISeriesDataFileLineSet.Length, FCISDFHL_CISeriesDataFileLineSetMaxCheckIndex);
        Boolean AFieldInfoLineFound = false;
        while ((FCISDFHL_CISeriesDataFileLineIndex < FCISDFHL_CISeriesDataFileLineIndexLimit) && (!AFieldInfoLineFound))
        {
            DebugOutput.WriteLineIndented(" > " + FCISDFHL_CISeriesDataFileLineSet[FCISDFHL_CISeriesDataFileLineIndex]);

            //  Check if the current line is the CI Series data field header line
            if ((FCISDFHL_CISeriesDataFileLineSet[FCISDFHL_CISeriesDataFileLineIndex].StartsWith("Date;Time;Test Time (h);Test Dose"))
                && (FCISDFHL_CISeriesDataFileLineSet[FCISDFHL_CISeriesDataFileLineIndex].EndsWith(";Message;")))
            {
                AFieldInfoLineFound = true;
            }

            if (!AFieldInfoLineFound)
            {
                FCISDFHL_CISeriesDataFileLineIndex++;
            }
        }
        if (AFieldInfoLineFound)
        {
            FCISDFHL_CISeriesDataFieldHeaderLineIndex = FCISDFHL_CISeriesDataFileLineIndex;
            return true;
        }
        else
        {
            FCISDFHL_CISeriesDataFieldHeaderLineIndex = -1;
            return false;
        }
    }
    /// <summary>
    /// Accepts text as a CI-Series leader when it has more than one CRLF-separated line, its first
    /// line names a supported machine, and a field header line is present.
    /// </summary>
    private static bool IsCISeriesDataFileLeader(string ICISDFL_LeaderToCheck)
    {
        bool ICISDFL_ReturnValue = false;

        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"IsCISeriesDataFileLeader() BEGIN");
        DebugOutput.ODIndentPlus(2);
        DebugOutput.WriteIndented($".Slice leader into discrete lines and validate component count...");

        // Only CRLF separates lines here, so LF-only text yields one element and is rejected as an
        // invalid structure.
        string[] LeaderLineCheckSet = ICISDFL_LeaderToCheck.Split(new[] { "\r\n" }, StringSplitOptions.None);

        if (LeaderLineCheckSet.Length == 1)
        {
            DebugOutput.ODSN("Invalid leader structure");
        }
        else
        {
            DebugOutput.ODSN("OK");
            DebugOutput.WriteIndented($".Validate machine type in first line...");

            //  Look up the supported CI Series machine IDs
            string[] MachineIdSupportedSet = new string[] {
                "Ci3000",
                "Ci4000",
                "Ci5000"
            };
            // Matching is a case-sensitive substring test on the first line, so any first line
            // containing "Ci5000" anywhere qualifies.
            int MachineIdSupportedSetIndx = 0;
            int MachineIdSupportedSetIndxLimit = MachineIdSupportedSet.Length;
            bool MachineIdFound = false;
            while ((MachineIdSupportedSetIndx < MachineIdSupportedSetIndxLimit) && (MachineIdFound != true))
            {
                if (LeaderLineCheckSet[0].Contains(MachineIdSupportedSet[MachineIdSupportedSetIndx]))
                {
                    MachineIdFound = true;
                }
                else
                {
                    MachineIdSupportedSetIndx++;
                }
            }
            if (!MachineIdFound)
            {
                DebugOutput.ODSN($"No valid machine ID found");
            }
            else
            {
                DebugOutput.ODSN($"{MachineIdSupportedSet[MachineIdSupportedSetIndx]}");
                DebugOutput.WriteLineIndented($".Check for data field header line...");

                int DataFieldHeaderLineIndx;
                // The header line must lie wholly within the text passed in. If the caller's read
                // stopped partway through that line, it no longer ends with ";Message;" and is not
                // found.
                if (!FindCISeriesDataFieldHeaderLine(LeaderLineCheckSet, out DataFieldHeaderLineIndx, int.MaxValue))
                {
                    DebugOutput.ODSN($"No data field header line found");
                }
                else
                {
                    DebugOutput.WriteLineIndented($".Check for data field header line...OK");
                    ICISDFL_ReturnValue = true;
                }
            }
        }

        DebugOutput.ODIndentMinus(2);
        DebugOutput.WriteLineIndented($"IsCISeriesDataFileLeader() END..." + ICISDFL_ReturnValue.ToString());
        DebugOutput.ODSN($"");

        return ICISDFL_ReturnValue;
    }
    /// <summary>
    /// Accepts text as a Xenotest leader when it splits into more than one CRLF line and the first
    /// line matches the Xenotest column header pattern.
    /// </summary>
    private static bool IsXenotestDataFileLeader(string LeaderToCheck)
    {
        bool LeaderMatched = false;

        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"IsXenotestDataFileLeader() BEGIN");
        DebugOutput.ODIndentPlus(2);
        DebugOutput.WriteIndented($".Slice leader into discrete lines and validate component count...");

        string[] LeaderLineCheckSet;
        // A part count of one means no CRLF was found, so there is no complete first line to test.
        if (LIB_GenTools.ParseString(LeaderToCheck, "\r\n", out LeaderLineCheckSet, true) == 1)
        {
            DebugOutput.ODSN("Invalid leader structure");
        }
        else
        {
            DebugOutput.ODSN("OK");

            // Fixed columns must appear in this order. The panel temperature may be BPT or BST,
            // the irradiance column may be one of six names, and the optional columns may appear
            // only in the order written. IsMatch is not anchored, so the pattern may match
            // anywhere within the first line.
            var FileTypeCheckRegExMatcher =
                new Regex(
                    @"Date;Time;Phase nr;Water;Phase value;Phase type;CHT;(BPT|BST);r\.H\.;(Irr|340 nm|420 nm|300-400 nm|300-800 nm|Lux);Flap;Heater;Humidifier;Lamp;Fanspeed;Fan control(?:;34 Left)?(?:;34 Center)?(?:;34 Right)?(?:;42 Left)?(?:;(BST static|Cooling unit|Water temp\.))?(?:;Messages)?,*"
                );

            if (FileTypeCheckRegExMatcher.IsMatch(LeaderLineCheckSet[0]))
            {
                LeaderMatched = true;
            }
        }

        DebugOutput.ODIndentMinus(2);
        DebugOutput.WriteLineIndented($"IsXenotestDataFileLeader() END..." + LeaderMatched.ToString());
        DebugOutput.ODSN($"");

        return LeaderMatched;
    }

    //  Package routines
    public static DataFileContentType GetDataFileContentType(string GDFCT_DataFileFQP, out string GDFCT_ErrorText)
    {
        // Starts at FileContent_ERROR and keeps it when an exception is caught. The "<Undefined>"
        // error text tells the end of the method whether any branch recognized the file.
        DataFileContentType GDFCT_ReturnValue = DataFileContentType.FileContent_ERROR;

        StreamReader SR_DataFileSource = null;

        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GetDataFileContentType() BEGIN");
        DebugOutput.ODSN($"");
        DebugOutput.ODIndentPlus(2);

        GDFCT_ErrorText = "<Undefined>";

        try
        {
            //  Read first n chars of file to recognize if this is a file we handle
            char[] FileStartChars = new char[2048];
            DebugOutput.WriteIndented($".Open file stream reader...");
            // The reader is told to detect the encoding from a byte order mark. Its
            // CurrentEncoding reflects that detection only after the first Read, which is why the
            // preamble is taken after reading.
            SR_DataFileSource = new StreamReader(GDFCT_DataFileFQP, true);
            DebugOutput.ODSN($"OK");
            DebugOutput.WriteIndented($".Read first " + FileStartChars.Length.ToString() + " chars of file...");
            // Reads at most 2048 characters; a shorter file just gives fewer. Only the count
            // actually read is turned into the string.
            int FileStartCharsRead = SR_DataFileSource.Read(FileStartChars, 0, FileStartChars.Length);
            string FileStartStr = LIB_GenTools.GetStringFromCharArray(FileStartChars, FileStartCharsRead);

            // The header line runs up to the first CRLF. Without a CRLF in the first 2048
            // characters, nothing is recognized and the file ends as unknown.
            int HeaderLineEndIndx = FileStartStr.IndexOf("\r\n");
            if (HeaderLineEndIndx > -1)
            {
                string HeaderLineStr = FileStartStr.Substring(0, HeaderLineEndIndx);
                DebugOutput.ODSN("Header Line Found..." + HeaderLineStr);

                // UTF-16 LE files may be S3T RDG, S3T RAW or Panel-PC CI-Series files, tested in
                // that order. UTF-8 files may be legacy CI-Series or Xenotest files. Any other
                // encoding falls through with the error text untouched.
                switch (GetDataFileEncodingType(SR_DataFileSource.CurrentEncoding.GetPreamble()))
                {
                    case DataFileEncodingType.FileEncoding_UTF16_LE:
                        if (DoHeaderColumnMatch(DataFileHeaderColumnSetType.FileColumnSet_S3TDataFileTempRDG, HeaderLineStr))
                        {
                            GDFCT_ReturnValue = DataFileContentType.FileContent_S3TDataFileTempRDG;
                            GDFCT_ErrorText = "";
                        }
                        else if (DoHeaderColumnMatch(DataFileHeaderColumnSetType.FileColumnSet_S3TDataFileTempRAW, HeaderLineStr))
                        {
                            GDFCT_ReturnValue = DataFileContentType.FileContent_S3TDataFileTempRAW;
                            GDFCT_ErrorText = "";
                        }
                        else if (IsCISeriesDataFileLeader(FileStartStr))
                        {
                            GDFCT_ReturnValue = DataFileContentType.FileContent_CISeries_PanelPC;
                            GDFCT_ErrorText = "";
                        }
                        break;
                    case DataFileEncodingType.FileEncoding_UTF8:
                        if (IsCISeriesDataFileLeader(FileStartStr))
                        {
                            GDFCT_ReturnValue = DataFileContentType.FileContent_CISeries_Legacy;
                            GDFCT_ErrorText = "";
                        }
                        else if (IsXenotestDataFileLeader(FileStartStr))
                        {
                            GDFCT_ReturnValue = DataFileContentType.FileContent_Xenotest;
                            GDFCT_ErrorText = "";
                        }
                        break;
                }
            }
            else
            {
                DebugOutput.ODSN("No Header Line Found");
            }
        }
        catch (Exception TheException)
        {
            // The return value is still FileContent_ERROR here, and the error text now holds the
            // exception message for the caller.
            GDFCT_ErrorText = TheException.Message;
        }

        // The error text is unchanged only when nothing threw and no recognizer matched, so this
        // case becomes FileContent_UNKNOWN with an empty error text.
        if (GDFCT_ErrorText == "<Undefined>")
        {
            //  FILE TYPE UNKNOWN/NOT HANDLED
            GDFCT_ReturnValue = DataFileContentType.FileContent_UNKNOWN;
            GDFCT_ErrorText = "";
        }

        //  Finish

        if (SR_DataFileSource != null)
        {
            // Reached on the success, unknown and exception paths alike. The check covers a
            // constructor that threw before the reader existed.
            SR_DataFileSource.Close();
        }

        DebugOutput.ODIndentMinus(2);
        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GetDataFileContentType() END..." + Enum.GetName(typeof(DataFileContentType), GDFCT_ReturnValue));
        DebugOutput.ODSN($"");

        return GDFCT_ReturnValue;
    }
    /// <summary>
    /// Creates one field group from a name, a field list, a color and an axis, then adds it to the
    /// context. It succeeds only when both GrafTrac calls succeed. The name is passed through
    /// Translation.GetTranslation before use.
    /// </summary>
    private static bool DoPopulateAndAddDataSourceFieldGroup(int DPAADSFG_GrafContextHandle, string DPAADSFG_DataSourceFieldGroupName, string DPAADSFG_DataSourceFieldList, Color DPAADSFG_DataSourceFieldColor, GraphYAxisIDType DPAADSFG_DataSourceYAxisID, out string DPAADSFG_ErrorText)
    {
        DPAADSFG_ErrorText = "<Undefined>";

        string GTPDSFG_ErrorText;
        GraphFieldGroupInfoType DPAADSFG_TheGraphFieldGroupInfo;
        if (!GrafTrac.API.GrafTrac_PopulateDataSourceFieldGroup(Translation.GetTranslation(DPAADSFG_DataSourceFieldGroupName), DPAADSFG_DataSourceFieldList, DPAADSFG_DataSourceFieldColor, DPAADSFG_DataSourceYAxisID, false, out DPAADSFG_TheGraphFieldGroupInfo, out GTPDSFG_ErrorText))
        {
            DPAADSFG_ErrorText = GTPDSFG_ErrorText;
        }
        else
        {
            if (!GrafTrac.API.GrafTrac_AddDataSourceFieldGroupToGrafTracContext(DPAADSFG_GrafContextHandle, DPAADSFG_TheGraphFieldGroupInfo, out GTPDSFG_ErrorText))
            {
                DPAADSFG_ErrorText = GTPDSFG_ErrorText;
            }
            else
            {
                DPAADSFG_ErrorText = "";
            }
        }

        return (DPAADSFG_ErrorText == "");
    }
    /// <summary>
    /// Graphs an S3T RAW temperature log. It clears the target context, rewrites the source into a
    /// time-relative flat file with BuildTimeRelativeDataFile_S3TRAW, and connects that file as a
    /// data source. Without a template it adds the RAW and tag temperature groups and sets the
    /// navigation scope; with a template it copies the template's state, sets the legend title and
    /// renames the groups. Checkboxes and the final update run only when preparation succeeded.
    /// </summary>
    public static bool GraphDataFile_S3TRAW(int GDFS3TRaw_TargetGrafContextHandle, string GDFS3TRaw_S3TDataFileFQP, out string GDFS3TRaw_ErrorText, int GDFS3TRaw_TemplateGrafContextHandle = -1, string GDFS3TRaw_FullLegendTitleText = "", Boolean GDFS3TRaw_UpdateTargetGrafContextGrafNav = true, Boolean GDFS3TRaw_RevealTargetGrafContext = true)
    {
        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GraphDataFile_S3TRAW() BEGIN");
        DebugOutput.ODSN($"");
        DebugOutput.ODIndentPlus(2);

        GDFS3TRaw_ErrorText = "<Undefined>";

        string GTPDS_ErrorText;

        // Clearing first keeps field groups and checkboxes from a previously graphed file out of
        // the new graph.
        if (!GrafTrac.API.GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(GDFS3TRaw_TargetGrafContextHandle, out GTPDS_ErrorText))
        {
            GDFS3TRaw_ErrorText = GTPDS_ErrorText;
        }
        else
        {
            // The flat file is named "f" plus the source extension in the temp folder; for
            // example, "run.raw" gives "f.raw". The builder derives "f.LOG" and "f.TAG" from this
            // same name.
            string FrameAlignedRawDataFileFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, "f" + Path.GetExtension(GDFS3TRaw_S3TDataFileFQP));
            string FrameAlignedRawDataSchemaINIFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, _DataFileTools_SchemaINIFileName);
            string[] FrameTagNameSet;

            #region Create Time-Relative RAW Temperature Log Data File
            //  Build caller-specified "Frame Aligned" data file
            if (!BuildTimeRelativeDataFile_S3TRAW(GDFS3TRaw_S3TDataFileFQP, FrameAlignedRawDataFileFQP, FrameAlignedRawDataSchemaINIFQP, out FrameTagNameSet, out GTPDS_ErrorText))
            {
                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
            }
            else
            {
                // Reached only after the flat file and its schema have been written; GrafTrac is
                // given both paths.
                GrafTrac.API.DBToolsDataSourceAddressInfoType FrameAlignedRawDataSourceInfo;
                if (!GrafTrac.API.GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(FrameAlignedRawDataFileFQP, FrameAlignedRawDataSchemaINIFQP, int.MaxValue, int.MaxValue, out FrameAlignedRawDataSourceInfo, out GTPDS_ErrorText))
                {
                    GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                }
                else
                {
                    if (!GrafTrac.API.GrafTrac_ConnectDataSourceToGrafContext(GDFS3TRaw_TargetGrafContextHandle, FrameAlignedRawDataSourceInfo, out GTPDS_ErrorText))
                    {
                        GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        // Stays false on every failure branch below, and each of those branches
                        // has already set the error text. That is why nothing else is done when it
                        // is false.
                        bool GrafContextPrepared = false;

                        //  *no template!
                        if (GDFS3TRaw_TemplateGrafContextHandle == -1)
                        {
                            //  Define default data source field groups for graph context
                            if (!DoPopulateAndAddDataSourceFieldGroup(GDFS3TRaw_TargetGrafContextHandle, Translation.GetTranslation(_DataFileTools_SchemaINIFile_RAW_RAWTempFieldName), _DataFileTools_SchemaINIFile_RAW_RAWTempFieldName + @"%", Color.Black, GraphYAxisIDType.GraphYAxisID_PRIMARY, out GTPDS_ErrorText))
                            {
                                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                            }
                            else
                            {
                                // Added only after the RAW group succeeded. The template branch
                                // below renames groups in this same order: RAW temperature first,
                                // tag temperature second.
                                if (!DoPopulateAndAddDataSourceFieldGroup(GDFS3TRaw_TargetGrafContextHandle, Translation.GetTranslation(_DataFileTools_SchemaINIFile_RAW_TagTempFieldName), _DataFileTools_SchemaINIFile_RAW_TagTempFieldName + @"*", Color.Red, GraphYAxisIDType.GraphYAxisID_PRIMARY, out GTPDS_ErrorText))
                                {
                                    GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                                }
                                else
                                {
                                    //  Setup scopelevel options    *This effects both initial display and reset state
                                    if (!GrafTrac.API.GrafTrac_SetGrafNavScopeLimits(GDFS3TRaw_TargetGrafContextHandle, 0.001f, 100.0, out GTPDS_ErrorText))
                                    {
                                        GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                                    }
                                    else
                                    {
                                        if (!GrafTrac.API.GrafTrac_SetGrafNavScopeFine(GDFS3TRaw_TargetGrafContextHandle, 3.0, out GTPDS_ErrorText))
                                        {
                                            GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                                        }
                                        else
                                        {
                                            if (!GrafTrac.API.GrafTrac_SetGrafNavPositionFine(GDFS3TRaw_TargetGrafContextHandle, 100.0, out GTPDS_ErrorText))
                                            {
                                                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                                            }
                                            else
                                            {
                                                GrafContextPrepared = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With a template, the template context's state is copied onto the
                            // target instead of building groups, so the copied groups must line up
                            // with the two names set below.
                            if (!GrafTrac.API.GrafTrac_CopyGrafContextState(GDFS3TRaw_TemplateGrafContextHandle, GDFS3TRaw_TargetGrafContextHandle, true, true, out GTPDS_ErrorText))
                            {
                                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                            }
                            else
                            {
                                //  Add/change FullLegend/Title description
                                if (!GrafTrac.API.GrafTrac_SetGrafContextFullLegendTitleInfo(GDFS3TRaw_TargetGrafContextHandle, GDFS3TRaw_FullLegendTitleText, "", 0.0f, out GTPDS_ErrorText))
                                {
                                    GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                                }
                                else
                                {
                                    // Same order in which the no-template branch creates the
                                    // groups.
                                    string[] GrafContext1_DataSourceFieldGroupNameSet = new string[]
                                    {
                                        Translation.GetTranslation(_DataFileTools_SchemaINIFile_RAW_RAWTempFieldName),
                                        Translation.GetTranslation(_DataFileTools_SchemaINIFile_RAW_TagTempFieldName)
                                    };
                                    GrafTrac.API.GrafTrac_UpdateDataSourceFieldGroupNames(GDFS3TRaw_TargetGrafContextHandle, GrafContext1_DataSourceFieldGroupNameSet);
                                    GrafContextPrepared = true;
                                }
                            }
                        }

                        //  Finalize once the graph context is prepared
                        if (GrafContextPrepared)
                        {
                            // Checkboxes are set up only after the group set is final, from either
                            // branch, and the context is updated last.
                            if (!GrafTrac.API.GrafTrac_SetupDataSourceFieldGroupCheckboxes(GDFS3TRaw_TargetGrafContextHandle, 6, "Arial", 10, out GTPDS_ErrorText))
                            {
                                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                            }
                            else if (!GrafTrac.API.GrafTrac_UpdateGrafContext(GDFS3TRaw_TargetGrafContextHandle, GDFS3TRaw_UpdateTargetGrafContextGrafNav, true, GDFS3TRaw_RevealTargetGrafContext, out GTPDS_ErrorText))
                            {
                                GDFS3TRaw_ErrorText = GTPDS_ErrorText;
                            }
                            else
                            {
                                GDFS3TRaw_ErrorText = "";
                            }
                        }
                    }
                }
            }
            #endregion
        }

        // Success is judged only by the error text, which is "" only when the final update
        // succeeded.
        Boolean ReturnValue = (GDFS3TRaw_ErrorText == "");

        DebugOutput.ODIndentMinus(2);
        DebugOutput.ODSN($"");
        DebugOutput.ODSiOpt($"GraphDataFile_S3TRAW() END", ReturnValue, "", "..." + GDFS3TRaw_ErrorText);
        DebugOutput.ODSN($"");
        DebugOutput.ODSN($"");

        return ReturnValue;
    }
    /// <summary>
    /// Loads the palette for a content type into the caller's array. The palette file name is read
    /// from the INI key named after the content type, and the fallback name is used when the key
    /// cannot be read. The result of SRC_ColorPalatteTools.LoadColorSet is returned, but the
    /// callers here ignore it and use whatever the array then holds.
    /// </summary>
    private static SRC_ColorPalatteTools.CPToolsBoolWithErrType LoadPreferredColorPalatte(DataFileContentType LPCP_DataFileContent, string LPCP_FallbackColorPalatteFileName, ref Color[] LPCP_TargetColorSet)
    {
        SRC_ColorPalatteTools.CPToolsBoolWithErrType LPCP_ReturnValue;

        //  What color palatte is to be used?
        string ErrorText;
        string DataFileContentPreferredColorPalatteFileName = "";
        string LPCP_DataFileContentAsName;

        // The key is the enum member name; for example, FileContent_S3TDataFileTempRDG. This is
        // the same key that SetDataFileContentPreferredColorPalatte writes.
        LPCP_DataFileContentAsName = Enum.GetName(typeof(DataFileContentType), LPCP_DataFileContent);

        DebugOutput.WriteIndented($".Read " + LPCP_DataFileContentAsName + " color palatte file name...");
        // A missing key or a failed read does not stop the load; the caller's fallback file name
        // is used instead.
        if (!LIB_INITools.ReadINIKeyInfo(_InSight_Globals.InSight_AppINIFileFQP, _DataFileTools_INIFile_SEC_ColorPalatteFiles, LPCP_DataFileContentAsName, out DataFileContentPreferredColorPalatteFileName, out ErrorText))
        {
            DebugOutput.ODSN(ErrorText);
            DebugOutput.WriteIndented($".Using default " + LPCP_DataFileContentAsName + " color palatte...");
            DataFileContentPreferredColorPalatteFileName = LPCP_FallbackColorPalatteFileName;
        }
        DebugOutput.ODSN(DataFileContentPreferredColorPalatteFileName);

        //  Load the preferred color palatte        
        string ColorPalatteFileFQP = Path.Combine(_InSight_Globals.InSight_AppPath, DataFileContentPreferredColorPalatteFileName);
        // The palette file is resolved against the application folder, so the INI value is a file
        // name relative to that folder.
        LPCP_ReturnValue = SRC_ColorPalatteTools.LoadColorSet(ColorPalatteFileFQP, true, ref LPCP_TargetColorSet, out ErrorText);
        DebugOutput.WriteIndented($".Load color set from '" + DataFileContentPreferredColorPalatteFileName + "'...");
        if (LPCP_ReturnValue != SRC_ColorPalatteTools.CPToolsBoolWithErrType.CPBoolWErr_TRUE)
        {
            DebugOutput.ODSN($"DEFAULT..." + ErrorText);
        }
        else
        {
            DebugOutput.ODSN($"OK");
        }

        //  Check color palatte entry count
        DebugOutput.WriteLineIndented($".Color palette entry count..." + LPCP_TargetColorSet.Length.ToString());

        return LPCP_ReturnValue;
    }
    /// <summary>
    /// Graphs an S3T reading file as one column per tag, one row per REFTAG-closed frame. It
    /// follows the same flow as the RAW routine but builds its flat file with
    /// BuildPhaseAlignedDataFile_S3T. Without a template it creates one group per tag, colored from
    /// the preferred palette.
    /// </summary>
    public static bool GraphDataFile_S3TRDG(int GDFS3TRdg_TargetGrafContextHandle, string GDFS3TRdg_S3TDataFileFQP, out string GDFS3TRdg_ErrorText, int GDFS3TRdg_TemplateGrafContextHandle = -1, string GDFS3TRdg_FullLegendTitleText = "", Boolean GDFS3TRdg_UpdateTargetGrafContextGrafNav = true, Boolean GDFS3TRdg_RevealTargetGrafContext = true)
    {
        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GraphDataFile_S3TRDG() BEGIN");
        DebugOutput.ODSN($"");
        DebugOutput.ODIndentPlus(2);

        GDFS3TRdg_ErrorText = "<Undefined>";

        GrafTrac.API.DBToolsDataSourceAddressInfoType FrameAlignedDataSourceInfo;
        string[] FrameTagNameSet;

        //  Load preferred color palatte
        Color[] ColorPalatteColorSet = Array.CreateInstance(typeof(Color), 0) as Color[];
        // Loaded before the context is cleared. A failed load does not stop graphing; colors then
        // come from whatever the array holds, and Gray is used past its end.
        LoadPreferredColorPalatte(DataFileContentType.FileContent_S3TDataFileTempRDG, "WXView_S3TTempData.COL", ref ColorPalatteColorSet);

        string GTPDS_ErrorText;

        if (!GrafTrac.API.GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(GDFS3TRdg_TargetGrafContextHandle, out GTPDS_ErrorText))
        {
            GDFS3TRdg_ErrorText = GTPDS_ErrorText;
        }
        else
        {
            string FrameAlignedDataFileFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, "f" + Path.GetExtension(GDFS3TRdg_S3TDataFileFQP));
            string FrameAlignedDataSchemaINIFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, _DataFileTools_SchemaINIFileName);
            // Gives the frame tag names in header order. Both branches below walk that order to
            // create or rename groups.
            if (!BuildPhaseAlignedDataFile_S3T(GDFS3TRdg_S3TDataFileFQP, FrameAlignedDataFileFQP, FrameAlignedDataSchemaINIFQP, out FrameTagNameSet, out GTPDS_ErrorText))
            {
                GDFS3TRdg_ErrorText = GTPDS_ErrorText;
            }
            else if (!GrafTrac.API.GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(FrameAlignedDataFileFQP, FrameAlignedDataSchemaINIFQP, int.MaxValue, int.MaxValue, out FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
            {
                GDFS3TRdg_ErrorText = GTPDS_ErrorText;
            }
            else if (!GrafTrac.API.GrafTrac_ConnectDataSourceToGrafContext(GDFS3TRdg_TargetGrafContextHandle, FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
            {
                GDFS3TRdg_ErrorText = GTPDS_ErrorText;
            }
            else
            {
                // Stays false on every failure branch below, and each of those branches has
                // already set the error text. That is why nothing else is done when it is false.
                bool GrafContextPrepared = false;

                //  *no template!
                if (GDFS3TRdg_TemplateGrafContextHandle == -1)
                {
                    //  Define default data source field groups for graph context
                    GraphFieldGroupInfoType FieldGroup = new GraphFieldGroupInfoType();
                    // Advances only for non-reference tags, so REFTAG never uses up a palette
                    // slot.
                    int ColorPalatteIndxToBeUsed = 0;
                    foreach (string TagName in FrameTagNameSet)
                    {
                        Color DataSourceFieldColor;
                        // For example, tags [REFTAG, T1, T2] with a one-color palette give REFTAG
                        // black, T1 the palette's first color, and T2 gray.
                        if (TagName == _DataFileTools_ReferenceTagName)
                        {
                            DataSourceFieldColor = Color.Black;
                        }
                        else
                        {
                            if (ColorPalatteIndxToBeUsed < ColorPalatteColorSet.Length)
                            {
                                DataSourceFieldColor = ColorPalatteColorSet[ColorPalatteIndxToBeUsed];
                            }
                            else
                            {
                                DataSourceFieldColor = Color.Gray;
                            }
                            ColorPalatteIndxToBeUsed++;
                        }

                        // The group name and the field list are both the raw tag name. That name
                        // is the column header the builder wrote, and the schema declares it
                        // quoted.
                        if (!GrafTrac.API.GrafTrac_PopulateDataSourceFieldGroup(TagName, TagName, DataSourceFieldColor, GraphYAxisIDType.GraphYAxisID_PRIMARY, false, out FieldGroup, out GTPDS_ErrorText))
                        {
                            GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                            // Jumps straight to the end, skipping scope setup, checkboxes and the
                            // update, with the error text already set.
                            goto DONE;
                        }
                        else if (!GrafTrac.API.GrafTrac_AddDataSourceFieldGroupToGrafTracContext(GDFS3TRdg_TargetGrafContextHandle, FieldGroup, out GTPDS_ErrorText))
                        {
                            GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                            goto DONE;
                        }
                    }

                    //  Setup scopelevel options    *This effects both initial display and reset state
                    if (!GrafTrac.API.GrafTrac_SetGrafNavScopeLimits(GDFS3TRdg_TargetGrafContextHandle, 1.0, 100.0, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_SetGrafNavScopeFine(GDFS3TRdg_TargetGrafContextHandle, 10.0, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_SetGrafNavPositionFine(GDFS3TRdg_TargetGrafContextHandle, 100.0, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        GrafContextPrepared = true;
                    }
                }
                else
                {
                    if (!GrafTrac.API.GrafTrac_CopyGrafContextState(GDFS3TRdg_TemplateGrafContextHandle, GDFS3TRdg_TargetGrafContextHandle, true, true, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        //  Add/change FullLegend/Title description
                        if (!GrafTrac.API.GrafTrac_SetGrafContextFullLegendTitleInfo(GDFS3TRdg_TargetGrafContextHandle, GDFS3TRdg_FullLegendTitleText, "", 0.0f, out GTPDS_ErrorText))
                        {
                            GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                        }
                        else
                        {
                            //  Update field names
                            string[] GrafContext1_DataSourceFieldGroupNameSet = new string[0];
                            // The names are collected in FrameTagNameSet order, the same order the
                            // no-template branch uses when creating groups.
                            foreach (string TagName in FrameTagNameSet)
                            {
                                Array.Resize<string>(ref GrafContext1_DataSourceFieldGroupNameSet, GrafContext1_DataSourceFieldGroupNameSet.Length + 1);
                                GrafContext1_DataSourceFieldGroupNameSet[GrafContext1_DataSourceFieldGroupNameSet.Length - 1] = Translation.GetTranslation(TagName);
                            }
                            GrafTrac.API.GrafTrac_UpdateDataSourceFieldGroupNames(GDFS3TRdg_TargetGrafContextHandle, GrafContext1_DataSourceFieldGroupNameSet);
                            GrafContextPrepared = true;
                        }
                    }
                }

                //  Finalize once the graph context is prepared
                if (GrafContextPrepared)
                {
                    if (!GrafTrac.API.GrafTrac_SetupDataSourceFieldGroupCheckboxes(GDFS3TRdg_TargetGrafContextHandle, 6, "Arial", 10, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_UpdateGrafContext(GDFS3TRdg_TargetGrafContextHandle, GDFS3TRdg_UpdateTargetGrafContextGrafNav, true, GDFS3TRdg_RevealTargetGrafContext, out GTPDS_ErrorText))
                    {
                        GDFS3TRdg_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        GDFS3TRdg_ErrorText = "";
                    }
                }
            }
        }

    //  Finish

    DONE:

        bool ReturnValue = GDFS3TRdg_ErrorText == "";

        DebugOutput.ODIndentMinus(2);
        DebugOutput.ODSN($"");
        DebugOutput.ODSiOpt($"GraphDataFile_S3TRDG() END", ReturnValue, "", "..." + GDFS3TRdg_ErrorText);
        DebugOutput.ODSN($"");
        DebugOutput.ODSN($"");

        return ReturnValue;
    }

    /// <summary>
    /// Writes one line to the diagnostics log, echoing it to debug output by default. Any write
    /// exception is turned into the out error text, so callers abort with a message instead of a
    /// throw.
    /// </summary>
    private static bool WriteDiagInfoLine(StreamWriter WDIL_DiagInfoLogFileRef, string WDIL_DiagInfoLine, out string WDIL_ErrorText, bool WDIL_WriteToDebugString = true)
    {
        try
        {
            if (WDIL_WriteToDebugString)
            {
                DebugOutput.WriteLineIndented(WDIL_DiagInfoLine);
            }
            WDIL_DiagInfoLogFileRef.WriteLine(WDIL_DiagInfoLine);
            WDIL_ErrorText = "";
        }
        catch (Exception TheException)
        {
            WDIL_ErrorText = TheException.Message;
        }

        return WDIL_ErrorText == "";
    }
    /// <summary>
    /// Rewrites an S3T RAW log into a flat file with seven columns: date, time, a generated
    /// TESTTIME, the original time, the raw temperature, the tag name, and the tag temperature.
    /// Each valid source line gives one output line. Consecutive lines that share their third field
    /// form a clump, and each clump is checked for five readings and one tagged reading. Anomalies,
    /// totals and the distinct tag names go to a .LOG file, the tag names also go to a .TAG file,
    /// and a schema describing the seven columns is written last.
    /// </summary>
    public static bool BuildTimeRelativeDataFile_S3TRAW(string BTRDFS3T_SourceRawFileFQP, string BTRDFS3T_TargetTimeRelativeRawFileFQP, string BTRDFS3T_TargetSchemaINIFQP, out string[] BTRDFS3T_AccumTagNameSet, out string BTRDFS3T_ErrorText, Boolean BTRDFS3T_ShowUnexpectedClumpTagCountAnomalyDetail = false)
    {
        string ErrorText;
        string[] LineSet = new string[0];
        StreamWriter DiagInfoLogFileRef = null;
        StreamWriter StrWriterRef = null;

        // The .LOG and .TAG files sit next to the target and share its root name; for example,
        // "f.raw" gives "f.LOG" and "f.TAG".
        string RelTimeRawDataFileDirName = Path.GetDirectoryName(BTRDFS3T_TargetTimeRelativeRawFileFQP);
        string RelTimeRawDataFileRootName = Path.GetFileNameWithoutExtension(BTRDFS3T_TargetTimeRelativeRawFileFQP);
        string BDCTF_DiagInfoLogFileFQP = Path.Combine(RelTimeRawDataFileDirName, RelTimeRawDataFileRootName) + @".LOG";
        string BDCTF_TagInfoFileFQP = Path.Combine(RelTimeRawDataFileDirName, RelTimeRawDataFileRootName) + @".TAG";

        BTRDFS3T_ErrorText = "<Undefined>";
        // Stays an empty array unless tagged readings are found. An empty array is also what gets
        // written to the .TAG file in that case.
        BTRDFS3T_AccumTagNameSet = Array.CreateInstance(typeof(string), 0) as string[];
        if (!LIB_FileTools.ReadTextFileLines(BTRDFS3T_SourceRawFileFQP, ref LineSet, out ErrorText))
        {
            BTRDFS3T_ErrorText = ErrorText;
        }
        else
        {
            try
            {
                // Passing false overwrites any earlier target file rather than appending to it.
                StrWriterRef = new StreamWriter(BTRDFS3T_TargetTimeRelativeRawFileFQP, false);
            }
            catch (Exception TheException)
            {
                BTRDFS3T_ErrorText = TheException.Message;
                goto DoneFile;
            }

            try
            {
                DiagInfoLogFileRef = new StreamWriter(BDCTF_DiagInfoLogFileFQP, false);
            }
            catch (Exception TheException)
            {
                BTRDFS3T_ErrorText = TheException.Message;
                goto DoneFile;
            }

            // Starts at 1, so the source header line is never converted.
            int SourceLineIndex = 1;
            int SourceLineCount = LineSet.Length;

            // Empty until the first line with a valid structure sets it. The clump boundary check
            // then compares each line's third field against it.
            string ClumpKey = "";
            int ClumpReadingCount = 0;
            int ClumpTaggedReadingCount = 0;
            string[] SourceLineSpl;
            string SourceLine;
            string SourceLineField1;
            string SourceLineField2;
            string SourceLineField3;
            string SourceLineField4;
            string SourceLineField5;
            bool SourceLineHasTag;
            string NewFileLine;

            // Holds distinct tag names in order of first appearance, each enclosed by '|'; for
            // example, "|REFTAG|T1|". The pipes make the duplicate search match whole names only.
            string AccumTagNameSet = "|";
            int   InvalidSourceLineStructureCount      = 0;
            int   UnexpectedClumpReadingCountCount     = 0;
            int   UnexpectedClumpTagCountCount         = 0;
            int   NoTagReadingCount                    = 0;
            int   UnrecognizedTagReadingCount          = 0;
            int   AccumTagNameSetReadingCount          = 0;
            int   AccumRefTagNameSetReadingCount       = 0;
            int   TimeRelativeFrameCount               = 0;
            float TestTimeValue                        = 0.0f;

            #region Write new file header record
            // Column order here must match the schema Col lines: the three base columns, then Col4
            // to Col7 in the order written below.
            string NewFileHeaderLineStr =
                _DataFileTools_S3T_DATE_Tag +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_S3T_TIME_Tag +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_CI_TESTTIME +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_SchemaINIFile_RAW_OrgTimeFieldName +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_SchemaINIFile_RAW_RAWTempFieldName +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_SchemaINIFile_RAW_TagNameFieldName +
                _DataFileTools_SchemaINIFileDelim +
                _DataFileTools_SchemaINIFile_RAW_TagTempFieldName;

            try
            {
                StrWriterRef.WriteLine(NewFileHeaderLineStr);
            }
            catch (Exception TheException)
            {
                BTRDFS3T_ErrorText = TheException.Message;
                goto DoneFile;
            }
            #endregion

            #region Write new file data records
            // TestTimeValue advances on every source line, skipped ones included, so TESTTIME is the
            // line's position less one, in steps of 1.0 (line 2 gives 0.0, line 5 gives 3.0).
            for (; SourceLineIndex < SourceLineCount; TestTimeValue++, SourceLineIndex++)
            {
                SourceLine = LineSet[SourceLineIndex];

                // Five fields means a tagged reading and four means an untagged one; any other
                // count is logged and skipped.
                int SourceLineFieldCount = LIB_GenTools.ParseString(SourceLine, ";", out SourceLineSpl, false);
                if (SourceLineFieldCount == 5)
                {
                    SourceLineField5 = SourceLineSpl[4];
                }
                else if (SourceLineFieldCount == 4)
                {
                    SourceLineField5 = "";
                }
                else
                {
                    if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (SourceLineIndex + 1).ToString("0000") + "...INVALID SOURCE RECORD STRUCTURE..." + SourceLine, out ErrorText))
                    {
                        BTRDFS3T_ErrorText = ErrorText;
                        goto DoneFile;
                    }
                    InvalidSourceLineStructureCount++;
                    // Skipping still runs the loop increment, so TESTTIME keeps counting source
                    // lines, skipped lines included.
                    continue;
                }

                SourceLineField1 = SourceLineSpl[0];
                SourceLineField2 = SourceLineSpl[1];
                SourceLineField3 = SourceLineSpl[2];
                SourceLineField4 = SourceLineSpl[3];

                if (ClumpKey == "")
                {
                    ClumpKey = SourceLineField3;
                }

                SourceLineHasTag = false;
                // Each line falls into exactly one class: untagged, BADTAG, REFTAG or another tag.
                // Only the last two count as tagged for the clump check.
                if (SourceLineField5 == "")
                {
                    NoTagReadingCount++;
                }
                else if (SourceLineField5 == _DataFileTools_UnrecognizedTagName)
                {
                    UnrecognizedTagReadingCount++;
                    if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + ((SourceLineIndex + 1).ToString("0000")) + "...UNRECOGNIZED TAG -> " + SourceLineField5 + "..." + SourceLine, out ErrorText))
                    {
                        BTRDFS3T_ErrorText = ErrorText;
                        goto DoneFile;
                    }
                    // Cleared so the output's tag and tag-temperature columns come out empty, as
                    // for an untagged line.
                    SourceLineField5 = "";
                }
                else if (SourceLineField5 == _DataFileTools_ReferenceTagName)
                {
                    AccumRefTagNameSetReadingCount++;
                    SourceLineHasTag = true;
                }
                else
                {
                    AccumTagNameSetReadingCount++;
                    SourceLineHasTag = true;
                }

                // Tags are appended once each, in order of first appearance, with REFTAG included.
                if (SourceLineHasTag && (AccumTagNameSet.IndexOf(@"|" + SourceLineField5 + @"|", 0) == -1))
                {
                    AccumTagNameSet = AccumTagNameSet + SourceLineField5 + @"|";
                }

                // A change of the third field closes the previous clump. The counts checked here
                // do not yet include the current line, which becomes the first reading of the new
                // clump. Checks run only when the key changes, so the final clump in the file is
                // not checked.
                if (SourceLineField3 != ClumpKey)
                {
                    if (ClumpReadingCount != 5)
                    {
                        if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (SourceLineIndex + 1).ToString("0000") + "...UNEXPECTED CLUMP READING COUNT...(Expected=" + (5).ToString() + "/Actual=" + ClumpReadingCount.ToString() + $")..." + SourceLine, out ErrorText))
                        {
                            BTRDFS3T_ErrorText = ErrorText;
                            goto DoneFile;
                        }
                        UnexpectedClumpReadingCountCount++;
                    }

                    if (ClumpTaggedReadingCount != 1)
                    {
                        // The clump tag-count anomaly is always counted, but it is logged per line
                        // only when the caller asks for that detail.
                        if (BTRDFS3T_ShowUnexpectedClumpTagCountAnomalyDetail)
                        {
                            if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (SourceLineIndex + 1).ToString("0000") + "...UNEXPECTED CLUMP TAG COUNT...(Expected=" + (1).ToString() + "/Actual=" + ClumpTaggedReadingCount.ToString() + $")..." + SourceLine, out ErrorText))
                            {
                                BTRDFS3T_ErrorText = ErrorText;
                                goto DoneFile;
                            }
                        }
                        UnexpectedClumpTagCountCount++;
                    }

                    ClumpReadingCount = 0;
                    ClumpTaggedReadingCount = 0;
                    ClumpKey = SourceLineField3;
                    TimeRelativeFrameCount++;
                }

                // Filled only for tagged lines, giving a separate column that holds just the
                // tagged temperatures.
                string TagTempFieldStr;
                if (SourceLineField5 == "")
                {
                    TagTempFieldStr = "";
                }
                else
                {
                    TagTempFieldStr = SourceLineField4;
                }

                // For example, a fifth source line "D;T;12.5;23.1;T1" becomes
                // "D;T;3.0;12.5;23.1;T1;23.1". TESTTIME is written with invariant culture, so it
                // always has a decimal point.
                NewFileLine =
                    SourceLineField1 +
                    _DataFileTools_SchemaINIFileDelim +
                    SourceLineField2 +
                    _DataFileTools_SchemaINIFileDelim +
                    TestTimeValue.ToString("0.0", CultureInfo.InvariantCulture) +
                    _DataFileTools_SchemaINIFileDelim +
                    SourceLineField3 +
                    _DataFileTools_SchemaINIFileDelim +
                    SourceLineField4 +
                    _DataFileTools_SchemaINIFileDelim +
                    SourceLineField5 +
                    _DataFileTools_SchemaINIFileDelim +
                    TagTempFieldStr;

                try
                {
                    StrWriterRef.WriteLine(NewFileLine);
                }
                catch (Exception TheException)
                {
                    BTRDFS3T_ErrorText = TheException.Message;
                    goto DoneFile;
                }

                // Counted after the clump check, so the line that opened a new clump is its first
                // reading.
                ClumpReadingCount++;
                if (SourceLineHasTag)
                {
                    ClumpTaggedReadingCount++;
                }
            }
            #endregion

            #region File Processing Summary Info
            // Excludes the header line, so the percentages are taken over data lines only.
            int SourceReadingCount = SourceLineCount - 1;
            string[] SummaryInfoSet = new string[]
            {
                "",
                $".Results summary for '" + BTRDFS3T_SourceRawFileFQP + $"'..." + DateTime.Now.ToString(),
                "",
                " > Total 'Invalid Source Record Structure' anomalies..." + InvalidSourceLineStructureCount.ToString() + "..." + ((float)InvalidSourceLineStructureCount / (float)TimeRelativeFrameCount * 100f).ToString() + "% of clumps..." + ((float)InvalidSourceLineStructureCount / (float)SourceReadingCount * 100f).ToString() + "% of readings",
                " > Total 'Unexpected Clump Reading Count' anomalies...." + UnexpectedClumpReadingCountCount.ToString() + "..." + ((float)UnexpectedClumpReadingCountCount / (float)TimeRelativeFrameCount * 100f).ToString() + "% of clumps",
                " > Total 'Unexpected Clump Tag Count' anomalies........" + UnexpectedClumpTagCountCount.ToString() + "..." + ((float)UnexpectedClumpTagCountCount / (float)TimeRelativeFrameCount * 100f).ToString() + "% of clumps",
                "",
                " > Total 'No Tag' readings............................." + NoTagReadingCount.ToString() + "..." + ((float)NoTagReadingCount / (float)SourceReadingCount * 100f).ToString() + "% of readings",
                " > Total 'Unrecognized Tag [BADTAG]' readings.........." + UnrecognizedTagReadingCount.ToString() + "..." + ((float)UnrecognizedTagReadingCount / (float)SourceReadingCount * 100f).ToString() + "% of readings",
                " > Total 'With Tag' readings (excludes ref tags)......." + AccumTagNameSetReadingCount.ToString() + "..." + ((float)AccumTagNameSetReadingCount / (float)SourceReadingCount * 100f).ToString() + "% of readings",
                " > Total 'Reference Tag' readings......................" + AccumRefTagNameSetReadingCount.ToString() + "..." + ((float)AccumRefTagNameSetReadingCount / (float)SourceReadingCount * 100f).ToString() + "% of readings",
                "",
                ".Tag Name List"
            };
            foreach (string SummaryLineItem in SummaryInfoSet)
            {
                if (!WriteDiagInfoLine(DiagInfoLogFileRef, SummaryLineItem, out ErrorText))
                {
                    BTRDFS3T_ErrorText = ErrorText;
                    goto DoneFile;
                }
            }
            // A set of just "|" means no tagged line was seen; the out tag array then stays empty.
            if (AccumTagNameSet != @"|")
            {
                // Strips the outer pipes before splitting; for example, "|REFTAG|T1|" becomes
                // "REFTAG|T1" and then [REFTAG, T1].
                AccumTagNameSet = AccumTagNameSet.Substring(1, AccumTagNameSet.Length - 2);
                int TagNameIndxLimit = LIB_GenTools.ParseString(AccumTagNameSet, "|", out BTRDFS3T_AccumTagNameSet, false);
                for (int TagNameIndx = 0; TagNameIndx < TagNameIndxLimit; TagNameIndx++)
                {
                    if (!WriteDiagInfoLine(DiagInfoLogFileRef, " > " + BTRDFS3T_AccumTagNameSet[TagNameIndx], out ErrorText))
                    {
                        BTRDFS3T_ErrorText = ErrorText;
                        goto DoneFile;
                    }
                }
            }

            DebugOutput.WriteIndented(@".Write frame tag name set to .TAG file...");
            // The .TAG file lists the names unquoted, one per line, in the order first seen.
            if (!LIB_FileTools.WriteTextFileLines(BDCTF_TagInfoFileFQP, BTRDFS3T_AccumTagNameSet, out ErrorText))
            {
                BTRDFS3T_ErrorText = ErrorText;
                goto DoneFile;
            }
            else
            {
                DebugOutput.ODSN(@"OK");
            }
            #endregion

            #region Create custom schema.ini file
            //  Create custom schema.ini file
            DebugOutput.ODSN($"");
            // The base lines plus the four RAW columns. The count here must match the number of
            // Col lines written below.
            int SchemaINIFileBaseLineSetLength = _DataFileTools_SchemaINIFileBaseLineSet.Length;
            int SchemaINIFileAdditionalSize = 4;
            string[] CustomSchemaINIFileContents = (string[])Array.CreateInstance(typeof(string), SchemaINIFileBaseLineSetLength + SchemaINIFileAdditionalSize);
            int SchemaINIFileContentsIndx = SchemaINIFileBaseLineSetLength;
            int SchemaINIFileColNum = _DataFileTools_SchemaINIFileStartColNum;
            _DataFileTools_SchemaINIFileBaseLineSet.CopyTo(CustomSchemaINIFileContents, 0);
            // With the start number 4, these lines become Col4 S3T_ORGTIME, Col5 S3T_RAWTEMP, Col6
            // S3T_TAGNAME as Text, and Col7 S3T_TAGTEMP.
            CustomSchemaINIFileContents[SchemaINIFileContentsIndx++] = "Col" + SchemaINIFileColNum++ + "=" + _DataFileTools_SchemaINIFile_RAW_OrgTimeFieldName + _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep + _DataFileTools_SchemaINIFile_ALL_TimeDataType;
            CustomSchemaINIFileContents[SchemaINIFileContentsIndx++] = "Col" + SchemaINIFileColNum++ + "=" + _DataFileTools_SchemaINIFile_RAW_RAWTempFieldName + _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep + _DataFileTools_SchemaINIFile_ALL_ReadingDataType;
            CustomSchemaINIFileContents[SchemaINIFileContentsIndx++] = "Col" + SchemaINIFileColNum++ + "=" + _DataFileTools_SchemaINIFile_RAW_TagNameFieldName + _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep + _DateFileTools_SchemaINIFile_ALL_TagNameDataType;
            CustomSchemaINIFileContents[SchemaINIFileContentsIndx++] = "Col" + SchemaINIFileColNum++ + "=" + _DataFileTools_SchemaINIFile_RAW_TagTempFieldName + _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep + _DataFileTools_SchemaINIFile_ALL_ReadingDataType;
            if (!LIB_FileTools.WriteTextFileLines(BTRDFS3T_TargetSchemaINIFQP, CustomSchemaINIFileContents, out ErrorText))
            {
                BTRDFS3T_ErrorText = ErrorText;
                goto DoneFile;
            }
            #endregion


            //  On Success
            BTRDFS3T_ErrorText = "";
        }

    //  Finish

    DoneFile:

        if (DiagInfoLogFileRef != null)
        {
            // Every exit goes through here, including the gotos taken before a writer was created,
            // hence the null checks.
            DiagInfoLogFileRef.Close();
        }

        if (StrWriterRef != null)
        {
            StrWriterRef.Close();
        }

        return (BTRDFS3T_ErrorText == "");
    }
    /// <summary>
    /// Rewrites an S3T reading file into one output line per frame, with one column per tag. A
    /// first pass collects tag names from the opening lines. A second pass fills a reading slot per
    /// tag and, on each REFTAG line, writes the frame and clears the slots. Anomalies and per-tag
    /// statistics go to a .LOG file, the quoted tag names go to a .TAG file, and a schema with one
    /// Single column per tag is written. On failure the out tag set is set to null.
    /// </summary>
    public static bool BuildPhaseAlignedDataFile_S3T(string BPADFS3T_SourceDataFileFQP, string BPADFS3T_TargetPhaseAlignedDataFileFQP, string BPADFS3T_TargetSchemaINIFQP, out string[] BPADFS3T_FrameTagNameSet, out string BPADFS3T_ErrorText)
    {
        string ErrorText;
        string[] LineSet = new string[0];
        StreamWriter DiagInfoLogFileRef = null;
        StreamWriter StrWriterRef = null;
        string[] TagFileEntries = null;

        BPADFS3T_ErrorText = "<Undefined>";
        BPADFS3T_FrameTagNameSet = Array.CreateInstance(typeof(string), 0) as string[];

        string TargetDataFileDirName = Path.GetDirectoryName(BPADFS3T_TargetPhaseAlignedDataFileFQP);
        string TargetDataFileRootName = Path.GetFileNameWithoutExtension(BPADFS3T_TargetPhaseAlignedDataFileFQP);
        string BDCTF_DiagInfoLogFileFQP = Path.Combine(TargetDataFileDirName, TargetDataFileRootName) + @".LOG";
        string BDCTF_TagInfoFileFQP = Path.Combine(TargetDataFileDirName, TargetDataFileRootName) + @".TAG";

        if (!LIB_FileTools.ReadTextFileLines(BPADFS3T_SourceDataFileFQP, ref LineSet, out ErrorText))
        {
            BPADFS3T_ErrorText = ErrorText;
        }
        else
        {
            //  Open working data file
            try
            {
                StrWriterRef = new StreamWriter(BPADFS3T_TargetPhaseAlignedDataFileFQP, false);
            }
            catch (Exception TheException)
            {
                BPADFS3T_ErrorText = TheException.Message;
                goto DoneFile;
            }

            try
            {
                DiagInfoLogFileRef = new StreamWriter(BDCTF_DiagInfoLogFileFQP, false);
            }
            catch (Exception TheException)
            {
                BPADFS3T_ErrorText = TheException.Message;
                goto DoneFile;
            }

            #region Get (.rdg VERSION 2) field names
            string AccumTagNameSet = "|";
            // Tag names are gathered only until the fifth REFTAG line. A tag that first appears
            // later is missing from the set and is logged as unexpected in the second pass.
            int CycleCountLimit = 5;
            int CycleCount = 0;
            int LineIndex = 1;
            int LineIndexLimit = LineSet.Length;

            DebugOutput.WriteLineIndented(".Gather tag names pass " + CycleCount.ToString() + "...");
            for (; CycleCount < CycleCountLimit && LineIndex < LineIndexLimit; LineIndex++)
            {
                string SourceLine = LineSet[LineIndex];
                string[] SourceLineSpl;
                // In this first pass a malformed line aborts the whole build. The second pass only
                // logs such lines and skips them.
                if (LIB_GenTools.ParseString(SourceLine, ";", out SourceLineSpl, false) != 5)
                {
                    BPADFS3T_ErrorText = "Invalid S3T source data file line structure in line #" + (LineIndex + 1).ToString() + " of '" + BPADFS3T_SourceDataFileFQP + "'..." + SourceLine;
                    goto DoneFile;
                }
                string SourceLineField5 = SourceLineSpl[4];
                if (SourceLineField5 == _DataFileTools_UnrecognizedTagName)
                {
                    DebugOutput.WriteLineIndented(@" > [" + _DataFileTools_UnrecognizedTagName + @"] ignored");
                }
                else
                {
                    // REFTAG is added to the set before the cycle count rises. That makes REFTAG
                    // always part of the set once the count is above zero.
                    if (AccumTagNameSet.IndexOf(@"|" + SourceLineField5 + @"|", 0) == -1)
                    {
                        DebugOutput.WriteLineIndented(@" > " + SourceLineField5);
                        AccumTagNameSet = AccumTagNameSet + SourceLineField5 + @"|";
                    }
                    if (SourceLineField5 == _DataFileTools_ReferenceTagName)
                    {
                        CycleCount++;
                        DebugOutput.WriteLineIndented(".Gather tag names pass " + CycleCount.ToString() + "...");
                    }
                }
            } //  next source file data line...

            if (CycleCount == 0)
            {
                BPADFS3T_ErrorText = "No " + _DataFileTools_ReferenceTagName + " entries found in '" + BPADFS3T_SourceDataFileFQP + "'";
            }
            else if (AccumTagNameSet == @"|")
            {
                BPADFS3T_ErrorText = "No tag name entries found in '" + BPADFS3T_SourceDataFileFQP + "'";
            }
            else
            {
                // The column order is the order tags were first seen; for example,
                // "|T1|REFTAG|T2|" gives [T1, REFTAG, T2].
                LIB_GenTools.ParseString(AccumTagNameSet.Substring(1, AccumTagNameSet.Length - 2), "|", out BPADFS3T_FrameTagNameSet, false);

                //  Data variables
                float[] ReadingSet = Array.CreateInstance(typeof(float), BPADFS3T_FrameTagNameSet.Length) as float[];
                bool[] DuplicateFeedbackReadingFlagSet = Array.CreateInstance(typeof(bool), BPADFS3T_FrameTagNameSet.Length) as bool[];
                TagStatInfoType[] TagStatInfoSet = Array.CreateInstance(typeof(TagStatInfoType), BPADFS3T_FrameTagNameSet.Length) as TagStatInfoType[];

                LineIndex = 1;
                LineIndexLimit = LineSet.Length;

                int ReadingSetLength = ReadingSet.Length;
                int DuplicateFeedbackReadingFlagSetLength = DuplicateFeedbackReadingFlagSet.Length;
                int InvalidSourceLineStructureCount = 0;
                int InvalidSourceTagStructureCount = 0;
                int UnexpectedTagNameStructureCount = 0;
                int DuplicateTagNameStructureCount = 0;
                int MissingTagNameStructureCount = 0;
                int MissingRefTagStructureCount = 0;
                int TimePhaseFrameCount = 0;
                int TagReadingCount = 0;
                string NewFileLine;
                // Both start true so the first iteration clears the reading slots and duplicate
                // flags before any line is read.
                Boolean NewFileFrameStarted = true;
                Boolean NewFileLineStarted = true;
                string CurrentLine;
                string[] CurrentLineSplSetVers2;
                string CurrentTagName;
                string CurrentTempStr;
                float CurrentTempAsSingle;

                #region Write new file header record
                // Header: S3T_DATE, S3T_TIME, TESTTIME, then each tag name in set order. The
                // quoted schema names below refer to these columns.
                string NewFileHeaderLineStr =
                    _DataFileTools_S3T_DATE_Tag +
                    _DataFileTools_SchemaINIFileDelim +
                    _DataFileTools_S3T_TIME_Tag +
                    _DataFileTools_SchemaINIFileDelim +
                    _DataFileTools_CI_TESTTIME +
                    _DataFileTools_SchemaINIFileDelim;

                for (int TagIndx = 0; TagIndx < BPADFS3T_FrameTagNameSet.Length; TagIndx++)
                {
                    NewFileHeaderLineStr += BPADFS3T_FrameTagNameSet[TagIndx];
                    if (TagIndx < BPADFS3T_FrameTagNameSet.Length - 1)
                    {
                        NewFileHeaderLineStr += _DataFileTools_SchemaINIFileDelim;
                    }
                }

                try
                {
                    StrWriterRef.WriteLine(NewFileHeaderLineStr);
                }
                catch (Exception TheException)
                {
                    BPADFS3T_ErrorText = TheException.Message;
                    goto DoneFile;
                }
                #endregion

                #region Init per-tag stat info
                DebugOutput.WriteLineIndented($".Init per-tag stat info...");
                for (int TagStatInfoIndx = 0, TagStatInfoSetLength = TagStatInfoSet.Length; TagStatInfoIndx < TagStatInfoSetLength; TagStatInfoIndx++)
                {
                    InitTagStatInfo(out TagStatInfoSet[TagStatInfoIndx]);
                }
                #endregion

                #region Write new file per-frame consolidated data records
                DebugOutput.WriteLineIndented($".Accumulate per-frame tag readings and emit in target file as consolidated frame records...");
                DebugOutput.ODSN($"");
                // A do-while is used because the first pass guarantees at least one data line
                // after the header.
                do
                {
                    #region Prep possible new frame
                    if (NewFileFrameStarted)
                    {
                        for (int TagIndx = 0; TagIndx < ReadingSetLength; TagIndx++)
                        {
                            // float.MaxValue marks a slot as still empty for this frame, so a
                            // genuine reading of that exact value would be treated as missing.
                            ReadingSet[TagIndx] = float.MaxValue;
                        }
                        NewFileFrameStarted = false;
                    }
                    if (NewFileLineStarted)
                    {
                        for (int TagIndx = 0; TagIndx < DuplicateFeedbackReadingFlagSetLength; TagIndx++)
                        {
                            DuplicateFeedbackReadingFlagSet[TagIndx] = false;
                        }
                        NewFileLineStarted = false;
                    }
                    #endregion

                    //   Read a new source line
                    CurrentLine = LineSet[LineIndex];

                    // In a do-while, continue jumps to the loop condition, so the line index still
                    // advances past the bad line.
                    if (LIB_GenTools.ParseString(CurrentLine, ";", out CurrentLineSplSetVers2, false) != 5)
                    {
                        if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + @"...INVALID SOURCE RECORD STRUCTURE..." + CurrentLine, out ErrorText))
                        {
                            BPADFS3T_ErrorText = ErrorText;
                            goto DoneFile;
                        }
                        InvalidSourceLineStructureCount++;
                        continue;
                    }
                    CurrentTagName = CurrentLineSplSetVers2[4];
                    if (CurrentTagName == _DataFileTools_UnrecognizedTagName)
                    {
                        if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + "...UNRECOGNIZED TAG -> " + CurrentTagName + "..." + CurrentLine, out ErrorText))
                        {
                            BPADFS3T_ErrorText = ErrorText;
                            goto DoneFile;
                        }
                        InvalidSourceTagStructureCount++;
                    }
                    else
                    {
                        //   Process readings...
                        int FrameTagNameOffs = LIB_GenTools.FindStringInSet(BPADFS3T_FrameTagNameSet, CurrentTagName);
                        if (FrameTagNameOffs == -1)
                        {
                            if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + "...UNEXPECTED TAG NAME -> " + CurrentTagName + "..." + CurrentLine, out ErrorText))
                            {
                                BPADFS3T_ErrorText = ErrorText;
                                goto DoneFile;
                            }
                            UnexpectedTagNameStructureCount++;
                        }
                        else
                        {
                            // Counted before the duplicate test, so the readings figure in the
                            // summary includes duplicates.
                            TagStatInfoSet[FrameTagNameOffs].TagStatTagCount++;
                            CurrentTempStr = CurrentLineSplSetVers2[3];
                            try
                            {
                                // Parsed with invariant culture, so a decimal comma is not
                                // accepted as one. A parse failure aborts the whole build with the
                                // exception text.
                                CurrentTempAsSingle = Convert.ToSingle(CurrentTempStr, CultureInfo.InvariantCulture);
                            }
                            catch (Exception TheException)
                            {
                                BPADFS3T_ErrorText = TheException.Message;
                                goto DoneFile;
                            }
                            // When a slot is already filled, the first reading in the frame is
                            // kept and this one is only logged and flagged.
                            if (ReadingSet[FrameTagNameOffs] != float.MaxValue)
                            {
                                if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + "...DUPLICATE TAG NAME -> " + CurrentTagName + "..." + CurrentLine, out ErrorText))
                                {
                                    BPADFS3T_ErrorText = ErrorText;
                                    goto DoneFile;
                                }
                                DuplicateTagNameStructureCount++;
                                DuplicateFeedbackReadingFlagSet[FrameTagNameOffs] = true;
                                TagStatInfoSet[FrameTagNameOffs].TagStatDuplicateCount++;
                            }
                            else
                            {
                                ReadingSet[FrameTagNameOffs] = CurrentTempAsSingle;
                                // A REFTAG reading closes the frame. Date, time and TESTTIME for
                                // the row come from this REFTAG line.
                                if (CurrentTagName == _DataFileTools_ReferenceTagName)
                                {
                                    NewFileLine = "";
                                    NewFileLine += CurrentLineSplSetVers2[0];
                                    NewFileLine += _DataFileTools_SchemaINIFileDelim;
                                    NewFileLine += CurrentLineSplSetVers2[1];
                                    NewFileLine += _DataFileTools_SchemaINIFileDelim;
                                    NewFileLine += CurrentLineSplSetVers2[2];
                                    int TagIndx = 0;
                                    bool FrameIncomplete;
                                    // The frame counts as complete only when at least one
                                    // non-reference tag has a reading that was not flagged as a
                                    // duplicate.
                                    for (FrameIncomplete = true; TagIndx < ReadingSetLength; TagIndx++)
                                    {
                                        NewFileLine += _DataFileTools_SchemaINIFileDelim;
                                        // A missing reading leaves an empty cell: the delimiter is
                                        // written but no value follows it.
                                        if (ReadingSet[TagIndx] == float.MaxValue)
                                        {
                                            if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + "...MISSING TAG NAME -> " + BPADFS3T_FrameTagNameSet[TagIndx] + "..." + CurrentLine, out ErrorText))
                                            {
                                                BPADFS3T_ErrorText = ErrorText;
                                                goto DoneFile;
                                            }
                                            MissingTagNameStructureCount++;
                                            TagStatInfoSet[TagIndx].TagStatMissingCount++;
                                        }
                                        else
                                        {
                                            // Readings are written with four decimals and
                                            // invariant culture; for example, 23.1 becomes
                                            // "23.1000".
                                            NewFileLine += ReadingSet[TagIndx].ToString("0.0000", CultureInfo.InvariantCulture);
                                            TagReadingCount++;
                                            if ((BPADFS3T_FrameTagNameSet[TagIndx] != _DataFileTools_ReferenceTagName) && (!DuplicateFeedbackReadingFlagSet[TagIndx]))
                                            {
                                                FrameIncomplete = false;
                                            }
                                        }
                                    }
                                    if (FrameIncomplete)
                                    {
                                        if (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # Line " + (LineIndex + 1).ToString("0000") + "...MISSING REF TAG -> " + _DataFileTools_ReferenceTagName + "..." + CurrentLine, out ErrorText))
                                        {
                                            BPADFS3T_ErrorText = ErrorText;
                                            goto DoneFile;
                                        }
                                        MissingRefTagStructureCount++;
                                    }
                                    try
                                    {
                                        StrWriterRef.WriteLine(NewFileLine);
                                    }
                                    catch (Exception TheException)
                                    {
                                        BPADFS3T_ErrorText = TheException.Message;
                                        goto DoneFile;
                                    }
                                    TimePhaseFrameCount++;
                                    // Resetting both flags makes the next iteration clear the
                                    // slots and flags. If lines follow the last REFTAG, the flag
                                    // is still false after the loop, and only a LAST FRAME
                                    // INCOMPLETE line is logged; those readings never reach the
                                    // target file.
                                    NewFileFrameStarted = true;
                                    NewFileLineStarted = true;
                                } //  CurrentTagName == _DataFileTools_ReferenceTagName
                            }
                        }
                    } //  each source file data line entry...

                } while (++LineIndex < LineIndexLimit);

                //  Handle incomplete reading frame
                if ((!NewFileFrameStarted) && (!WriteDiagInfoLine(DiagInfoLogFileRef, $" # LAST FRAME INCOMPLETE", out ErrorText)))
                {
                    BPADFS3T_ErrorText = ErrorText;
                    goto DoneFile;
                }
                #endregion

                #region Source File Processing Summary Info
                string[] SummaryInfoSet = new string[]
                {
                    "",
                    $".Results summary for '" + BPADFS3T_SourceDataFileFQP + $"'..." + DateTime.Now.ToString(),
                    "",
                    " > Total 'Invalid Source Record Structure' anomalies..." + InvalidSourceLineStructureCount.ToString(),
                    " > Total 'Unrecognized Tag Name [" + _DataFileTools_UnrecognizedTagName + "]' anomalies...." + InvalidSourceTagStructureCount.ToString(),
                    " > Total 'Unexpected Tag Name' anomalies..............." + UnexpectedTagNameStructureCount.ToString(),
                    " > Total 'Duplicate Tag Name' anomalies................" + DuplicateTagNameStructureCount.ToString(),
                    " > Total 'Missing Tag Name' anomalies.................." + MissingTagNameStructureCount.ToString() + "..." + ((float)MissingTagNameStructureCount / (float)TimePhaseFrameCount * 100f).ToString() + "% of frames..." + ((float)MissingTagNameStructureCount / (float)TagReadingCount * 100f).ToString() + "% of readings",
                    " > Total 'Missing Ref Tag' anomalies..................." + MissingRefTagStructureCount.ToString() + "..." + ((float)MissingRefTagStructureCount / (float)TimePhaseFrameCount * 100f).ToString() + "% of frames..." + ((float)MissingRefTagStructureCount / (float)TagReadingCount * 100f).ToString() + "% of readings",
                    " > Total frame count..................................." + TimePhaseFrameCount.ToString(),
                    " > Total valid reading count..........................." + TagReadingCount.ToString(),
                    "",
                    @".Per tag statistics...",
                    "",
                };
                int SummaryInfoSetLength = SummaryInfoSet.Length;
                int PerTagStatInfoSetLength = TagStatInfoSet.Length;
                // Makes room for four lines per tag except REFTAG. Exactly one REFTAG entry is in
                // the set whenever this point is reached, so this covers every line written below.
                Array.Resize<string>(ref SummaryInfoSet, SummaryInfoSet.Length + (PerTagStatInfoSetLength - 1) * 4);
                for (int TagStatNum = 0; TagStatNum < PerTagStatInfoSetLength; TagStatNum++)
                {
                    string TagName = BPADFS3T_FrameTagNameSet[TagStatNum];
                    if (TagName != _DataFileTools_ReferenceTagName)
                    {
                        SummaryInfoSet[SummaryInfoSetLength++] = " > --- " + TagName + " --------------------------------------------------------------";
                        SummaryInfoSet[SummaryInfoSetLength++] = "   Readings=" + TagStatInfoSet[TagStatNum].TagStatTagCount.ToString("000") + "...." + ((float)TagStatInfoSet[TagStatNum].TagStatTagCount / (float)TimePhaseFrameCount * 100f).ToString("0.000") + "% of frames..." + ((float)TagStatInfoSet[TagStatNum].TagStatTagCount / (float)TagReadingCount * 100f).ToString("0.000") + "% of readings";
                        SummaryInfoSet[SummaryInfoSetLength++] = "   Missing=" + TagStatInfoSet[TagStatNum].TagStatMissingCount.ToString("000") + "....." + ((float)TagStatInfoSet[TagStatNum].TagStatMissingCount / (float)TimePhaseFrameCount * 100f).ToString("0.000") + "% of frames";
                        int DuplicateCount = TagStatInfoSet[TagStatNum].TagStatDuplicateCount - MissingRefTagStructureCount;
                        SummaryInfoSet[SummaryInfoSetLength++] = "   Duplicate=" + DuplicateCount.ToString("000") + "..." + ((float)DuplicateCount / (float)TimePhaseFrameCount * 100f).ToString("0.000") + "% of frames";
                    }
                }
                for (int SummaryInfoIndx = 0, SummaryInfoLimit = SummaryInfoSet.Length; SummaryInfoIndx < SummaryInfoLimit; SummaryInfoIndx++)
                {
                    if (!WriteDiagInfoLine(DiagInfoLogFileRef, SummaryInfoSet[SummaryInfoIndx], out ErrorText))
                    {
                        BPADFS3T_ErrorText = ErrorText;
                        goto DoneFile;
                    }
                }

                DebugOutput.WriteIndented(@".Write frame tag name set to .TAG file...");
                // The names are quoted for the .TAG file. The schema below reuses these quoted
                // strings as its column names, so this array must be built first.
                TagFileEntries = new string[BPADFS3T_FrameTagNameSet.Length];
                for (int TagFileEntryIndx = 0; TagFileEntryIndx < BPADFS3T_FrameTagNameSet.Length; TagFileEntryIndx++)
                {
                    TagFileEntries[TagFileEntryIndx] = "\"" + BPADFS3T_FrameTagNameSet[TagFileEntryIndx] + "\"";
                }
                if (!LIB_FileTools.WriteTextFileLines(BDCTF_TagInfoFileFQP, TagFileEntries, out ErrorText))
                {
                    BPADFS3T_ErrorText = ErrorText;
                    goto DoneFile;
                }
                else
                {
                    DebugOutput.ODSN(@"OK");
                }
                #endregion

                #region Create custom schema.ini file
                //  Create custom schema.ini file
                DebugOutput.ODSN($"");
                int TagIndxCtrl = 0;
                int TagIndxLimitCtrl = BPADFS3T_FrameTagNameSet.Length;
                int SchemaINIFileBaseLineSetLengthCtrl = _DataFileTools_SchemaINIFileBaseLineSet.Length;
                // The base lines plus one Col line per tag, continuing from Col4.
                string[] CustomSchemaINIFileContents = (string[])Array.CreateInstance(typeof(string), SchemaINIFileBaseLineSetLengthCtrl + TagIndxLimitCtrl);
                _DataFileTools_SchemaINIFileBaseLineSet.CopyTo(CustomSchemaINIFileContents, 0);
                for (; TagIndxCtrl < TagIndxLimitCtrl; TagIndxCtrl++)
                {
                    // For example, tags [REFTAG, T1] give Col4="REFTAG" and Col5="T1", each
                    // followed by the separator and Single.
                    CustomSchemaINIFileContents[TagIndxCtrl + SchemaINIFileBaseLineSetLengthCtrl]
                        = "Col"
                        + (TagIndxCtrl + _DataFileTools_SchemaINIFileStartColNum).ToString()
                        + "=" + TagFileEntries[TagIndxCtrl]
                        + _DataFileTools_SchemaINIFile_ALL_FieldNameFieldTypeSep + _DataFileTools_SchemaINIFile_ALL_ReadingDataType;
                }
                DebugOutput.ODSN(@"");
                DebugOutput.WriteLineIndented("Tailored SCHEMA.INI..." + BPADFS3T_TargetSchemaINIFQP + "...");
                DebugOutput.ODStrSet(CustomSchemaINIFileContents, true, 0);
                if (!LIB_FileTools.WriteTextFileLines(BPADFS3T_TargetSchemaINIFQP, CustomSchemaINIFileContents, out ErrorText))
                {
                    BPADFS3T_ErrorText = ErrorText;
                    goto DoneFile;
                }
                #endregion


                //   On Success
                BPADFS3T_ErrorText = "";
            }
            #endregion
        }

    //  Finish

    DoneFile:

        if (DiagInfoLogFileRef != null)
        {
            DiagInfoLogFileRef.Close();
        }

        if (StrWriterRef != null)
        {
            StrWriterRef.Close();
        }

        // Callers receive null rather than a partial set whenever the build failed.
        if (BPADFS3T_ErrorText != "")
        {
            BPADFS3T_FrameTagNameSet = null;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Stores the palette file name to use for a content type under that type's INI key, which
    /// LoadPreferredColorPalatte reads. The file must exist in the application folder; otherwise
    /// nothing is written.
    /// </summary>
    public static bool SetDataFileContentPreferredColorPalatte(DataFileContentType SDFCPCP_DataFileContentID, string SDFCPCP_DataFileContentPreferredPalatteFileName, out string SDFCPCP_ErrorText)
    {
        string GTPDS_ErrorText;

        string NewColorPalatteFileFQP = Path.Combine(_InSight_Globals.InSight_AppPath, SDFCPCP_DataFileContentPreferredPalatteFileName);
        SDFCPCP_ErrorText = "<Undefined>";
        //  Verify that new file exists
        if (!File.Exists(NewColorPalatteFileFQP))
        {
            SDFCPCP_ErrorText = "Palatte file '" + SDFCPCP_DataFileContentPreferredPalatteFileName + "' not found";
        }
        else
        {
            // The key is the enum member name, matching the key LoadPreferredColorPalatte reads.
            if (!LIB_INITools.WriteINIKeyInfo(_InSight_Globals.InSight_AppINIFileFQP, _DataFileTools_INIFile_SEC_ColorPalatteFiles, Enum.GetName(typeof(DataFileContentType), SDFCPCP_DataFileContentID), SDFCPCP_DataFileContentPreferredPalatteFileName, out GTPDS_ErrorText))
            {
                SDFCPCP_ErrorText = GTPDS_ErrorText;
            }
            else
            {
                SDFCPCP_ErrorText = "";
            }
        }

        return (SDFCPCP_ErrorText == "");
    }

    /// <summary>
    /// Graphs a Xenotest data file. It flattens the file with BuildXenotestFlatDataFile and
    /// connects the result. Without a template it creates one group per flattened field, taking the
    /// name, axis, visibility and dash style from GetFieldToGraphInfo and the color from the
    /// palette. With a template it copies the template's state and renames the groups.
    /// </summary>
    public static bool GraphDataFile_Xenotest(
        int TargetGrafContextHandle,
        string DataFileFQP,
        out string ErrorText,
        int TemplateGrafContextHandle = -1,
        string FullLegendTitleText = "",
        Boolean UpdateTargetGrafContextGrafNav = true,
        Boolean RevealTargetGrafContext = true
    )
    {
        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GraphDataFile_Xenotest() BEGIN");
        DebugOutput.ODSN($"");
        DebugOutput.ODIndentPlus(2);

        ErrorText = "<Undefined>";

        string GTPDS_ErrorText;

        Color[] ColorPalatteColorSet = Array.CreateInstance(typeof(Color), 0) as Color[];
        LoadPreferredColorPalatte(DataFileContentType.FileContent_Xenotest, "WXView_XenotestData.COL", ref ColorPalatteColorSet);

        if (!GrafTrac.API.GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(TargetGrafContextHandle, out GTPDS_ErrorText))
        {
            ErrorText = GTPDS_ErrorText;
        }
        else
        {
            string FlatFileFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, "f" + Path.GetExtension(DataFileFQP));
            string FlatFileSchemaINIFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, _DataFileTools_SchemaINIFileName);
            // Flattened fields in column order, after the leading TESTTIME column.
            DisplayFields[] FrameTagNameSet;

            #region Create Time-Relative Flat temperature Log Data File
            //  Build caller-specified "Frame Aligned" data file
            if (!BuildXenotestFlatDataFile(DataFileFQP, FlatFileFQP, FlatFileSchemaINIFQP, out FrameTagNameSet, out GTPDS_ErrorText))
            {
                ErrorText = GTPDS_ErrorText;
            }
            else
            {
                GrafTrac.API.DBToolsDataSourceAddressInfoType FrameAlignedDataSourceInfo;
                if (!GrafTrac.API.GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(FlatFileFQP, FlatFileSchemaINIFQP, int.MaxValue, int.MaxValue, out FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
                {
                    ErrorText = GTPDS_ErrorText;
                }
                else if (!GrafTrac.API.GrafTrac_ConnectDataSourceToGrafContext(TargetGrafContextHandle, FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
                {
                    ErrorText = GTPDS_ErrorText;
                }
                else
                {
                    bool GrafContextPrepared = false;

                    //  *no template!
                    if (TemplateGrafContextHandle == -1)
                    {
                        //  Define default data source field groups for graph context
                        GraphFieldGroupInfoType FieldGroup = new GraphFieldGroupInfoType();
                        // Advances once per graphed field, giving palette colors in column order
                        // and Gray past the palette's end.
                        int ColorPalatteIndxToBeUsed = 0;
                        foreach (DisplayFields DisplayField in FrameTagNameSet)
                        {
                            Color DataSourceFieldColor;

                            // TestTime is not given a group of its own; GetFieldToGraphInfo would
                            // also reject it as unsupported.
                            if (DisplayField != DisplayFields.TestTime)
                            {
                                string DataSourceFieldGroupName;
                                GraphYAxisIDType GraphYAxisID;
                                bool GroupInitiallyVisible;
                                bool DashedLine;

                                // A false result means the field has no graph settings, and the
                                // whole graph setup is abandoned with an error.
                                if (!GetFieldToGraphInfo(DisplayField, out DataSourceFieldGroupName, out GraphYAxisID, out GroupInitiallyVisible, out DashedLine))
                                {
                                    ErrorText = "Field '" + DisplayField + "' is not supported";
                                    goto DONE;
                                }

                                if (ColorPalatteIndxToBeUsed < ColorPalatteColorSet.Length)
                                {
                                    DataSourceFieldColor = ColorPalatteColorSet[ColorPalatteIndxToBeUsed];
                                }
                                else
                                {
                                    DataSourceFieldColor = Color.Gray;
                                }
                                ColorPalatteIndxToBeUsed++;

                                // The field list is the enum member name, which is exactly the
                                // column header the builder wrote, so the group binds to that
                                // column.
                                if (!GrafTrac.API.GrafTrac_PopulateDataSourceFieldGroup(Translation.GetTranslation(DataSourceFieldGroupName), DisplayField.ToString(), DataSourceFieldColor, GraphYAxisID, DashedLine, out FieldGroup, out GTPDS_ErrorText))
                                {
                                    ErrorText = GTPDS_ErrorText;
                                    goto DONE;
                                }

                                // Groups whose graph settings say not initially displayed are
                                // added inactive, and can be switched on later.
                                FieldGroup.GroupActive = GroupInitiallyVisible;
                                if (!GrafTrac.API.GrafTrac_AddDataSourceFieldGroupToGrafTracContext(TargetGrafContextHandle, FieldGroup, out GTPDS_ErrorText))
                                {
                                    ErrorText = GTPDS_ErrorText;
                                    goto DONE;
                                }
                            }
                        }

                        //  Setup scopelevel options    *This effects both initial display and reset state
                        if (!GrafTrac.API.GrafTrac_SetGrafNavScopeLimits(TargetGrafContextHandle, 1.0, 100.0, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else if (!GrafTrac.API.GrafTrac_SetGrafNavScopeFine(TargetGrafContextHandle, 10.0, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else if (!GrafTrac.API.GrafTrac_SetGrafNavPositionFine(TargetGrafContextHandle, 100.0, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else
                        {
                            GrafContextPrepared = true;
                        }
                    }
                    else
                    {
                        if (!GrafTrac.API.GrafTrac_CopyGrafContextState(TemplateGrafContextHandle, TargetGrafContextHandle, true, true, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else
                        {
                            //  Add/change FullLegend/Title description
                            if (!GrafTrac.API.GrafTrac_SetGrafContextFullLegendTitleInfo(TargetGrafContextHandle, FullLegendTitleText, "", 0.0f, out GTPDS_ErrorText))
                            {
                                ErrorText = GTPDS_ErrorText;
                            }
                            else
                            {
                                //  Update field names
                                string[] GrafContext1_DataSourceFieldGroupNameSet = new string[0];
                                foreach (DisplayFields DisplayField in FrameTagNameSet)
                                {
                                    if (DisplayField != DisplayFields.TestTime)
                                    {
                                        string DataSourceFieldGroupName;
                                        GraphYAxisIDType GraphYAxisID;
                                        bool GroupInitiallyVisible;
                                        bool DashedLine;

                                        if (!GetFieldToGraphInfo(DisplayField, out DataSourceFieldGroupName, out GraphYAxisID, out GroupInitiallyVisible, out DashedLine))
                                        {
                                            ErrorText = "Field '" + DisplayField + "' is not supported";
                                            goto DONE;
                                        }

                                        Array.Resize<string>(ref GrafContext1_DataSourceFieldGroupNameSet, GrafContext1_DataSourceFieldGroupNameSet.Length + 1);
                                        GrafContext1_DataSourceFieldGroupNameSet[GrafContext1_DataSourceFieldGroupNameSet.Length - 1] = Translation.GetTranslation(DataSourceFieldGroupName);
                                    }
                                }
                                GrafTrac.API.GrafTrac_UpdateDataSourceFieldGroupNames(TargetGrafContextHandle, GrafContext1_DataSourceFieldGroupNameSet);
                                GrafContextPrepared = true;
                            }
                        }
                    } //  template / graph styles flow branch

                    //  Finalize once the graph context is prepared
                    if (GrafContextPrepared)
                    {
                        if (!GrafTrac.API.GrafTrac_SetupDataSourceFieldGroupCheckboxes(TargetGrafContextHandle, 6, "Arial", 10, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else if (!GrafTrac.API.GrafTrac_UpdateGrafContext(TargetGrafContextHandle, UpdateTargetGrafContextGrafNav, true, RevealTargetGrafContext, out GTPDS_ErrorText))
                        {
                            ErrorText = GTPDS_ErrorText;
                        }
                        else
                        {
                            ErrorText = "";
                        }
                    }
                }
            }
            #endregion
        }

    //  Finish

    DONE:

        Boolean ReturnValue = (ErrorText == "");

        DebugOutput.ODIndentMinus(2);
        DebugOutput.ODSN($"");
        DebugOutput.ODSiOpt($"GraphDataFile_Xenotest() END", ReturnValue, "", "..." + ErrorText);
        DebugOutput.ODSN($"");
        DebugOutput.ODSN($"");

        return ReturnValue;
    }

    /// <summary>
    /// Graphs a CI-Series data file, legacy or Panel-PC as the flag says. The flag chooses the
    /// palette key and its fallback and is passed on to BuildCISeriesFlatDataFile. The rest follows
    /// the Xenotest graph routine: one group per flattened field when there is no template,
    /// otherwise a copy of the template's state with renamed groups.
    /// </summary>
    public static bool GraphDataFile_CISeries(
        int GDFCIS_TargetGrafContextHandle,
        string GDFCIS_CIDataFileFQP,
        out string GDFCIS_ErrorText,
        int GDFCIS_TemplateGrafContextHandle = -1,
        string GDFCIS_FullLegendTitleText = "",
        Boolean GDFCIS_UpdateTargetGrafContextGrafNav = true,
        Boolean GDFCIS_RevealTargetGrafContext = true,
        Boolean GDFCIS_IsLegacyFile = false
    )
    {
        string GTPDS_ErrorText;

        GrafTrac.API.DBToolsDataSourceAddressInfoType FrameAlignedDataSourceInfo;
        string FileName;
        string FrameAlignedDataFileFQP;
        string FrameAlignedDataSchemaINIFQP;
        DisplayFields[] FrameTagNameSet;

        Color[] ColorPalatteColorSet = Array.CreateInstance(typeof(Color), 0) as Color[];

        DebugOutput.ODSN($"");
        DebugOutput.WriteLineIndented($"GraphDataFile_CISeries() BEGIN");
        DebugOutput.ODSN($"");
        DebugOutput.ODIndentPlus(2);

        GDFCIS_ErrorText = "<Undefined>";

        //  Load preferred color palatte
        DataFileContentType AsDataFileContent;
        string FallbackColorPalatteFileName;
        // The legacy flag picks the content type whose INI key names the palette, and the file
        // used when that key cannot be read.
        if (GDFCIS_IsLegacyFile)
        {
            AsDataFileContent = DataFileContentType.FileContent_CISeries_Legacy;
            FallbackColorPalatteFileName = "WXView_CiLegacyData.COL";
        }
        else
        {
            AsDataFileContent = DataFileContentType.FileContent_CISeries_PanelPC;
            FallbackColorPalatteFileName = "WXView_CiPanelPCData.COL";
        }
        LoadPreferredColorPalatte(AsDataFileContent, FallbackColorPalatteFileName, ref ColorPalatteColorSet);

        if (!GrafTrac.API.GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(GDFCIS_TargetGrafContextHandle, out GTPDS_ErrorText))
        {
            GDFCIS_ErrorText = GTPDS_ErrorText;
        }
        else
        {
            FileName = Path.GetFileName(GDFCIS_CIDataFileFQP);
            // Only the source file's extension is used; for example, "log.csv" gives "f.csv" in
            // the temp folder.
            FrameAlignedDataFileFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, "f" + Path.GetExtension(FileName));
            FrameAlignedDataSchemaINIFQP = Path.Combine(_InSight_Globals.InSight_TempFilePath, _DataFileTools_SchemaINIFileName);

            if (!BuildCISeriesFlatDataFile(GDFCIS_CIDataFileFQP, FrameAlignedDataFileFQP, FrameAlignedDataSchemaINIFQP, out FrameTagNameSet, out GTPDS_ErrorText, GDFCIS_IsLegacyFile))
            {
                GDFCIS_ErrorText = GTPDS_ErrorText;
            }
            else if (!GrafTrac.API.GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(FrameAlignedDataFileFQP, FrameAlignedDataSchemaINIFQP, int.MaxValue, int.MaxValue, out FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
            {
                GDFCIS_ErrorText = GTPDS_ErrorText;
            }
            else if (!GrafTrac.API.GrafTrac_ConnectDataSourceToGrafContext(GDFCIS_TargetGrafContextHandle, FrameAlignedDataSourceInfo, out GTPDS_ErrorText))
            {
                GDFCIS_ErrorText = GTPDS_ErrorText;
            }
            else
            {
                bool GrafContextPrepared = false;

                //  *no template!
                if (GDFCIS_TemplateGrafContextHandle == -1)
                {
                    //  Define default data source field groups for graph context
                    GraphFieldGroupInfoType FieldGroup = new GraphFieldGroupInfoType();
                    int ColorPalatteIndxToBeUsed = 0;
                    // Palette colors are given in flat-file column order, skipping TestTime, with
                    // Gray past the palette's end.
                    foreach (DisplayFields DisplayField in FrameTagNameSet)
                    {
                        Color DataSourceFieldColor;
                        if (DisplayField != DisplayFields.TestTime)
                        {
                            string DataSourceFieldGroupName;
                            GraphYAxisIDType GraphYAxisID;
                            bool GroupInitiallyVisible;
                            bool DashedLine;

                            if (!GetFieldToGraphInfo(DisplayField, out DataSourceFieldGroupName, out GraphYAxisID, out GroupInitiallyVisible, out DashedLine))
                            {
                                GDFCIS_ErrorText = "Field '" + DisplayField + "' is not supported";
                                goto DONE;
                            }

                            if (ColorPalatteIndxToBeUsed < ColorPalatteColorSet.Length)
                            {
                                DataSourceFieldColor = ColorPalatteColorSet[ColorPalatteIndxToBeUsed];
                            }
                            else
                            {
                                DataSourceFieldColor = Color.Gray;
                            }
                            ColorPalatteIndxToBeUsed++;

                            if (!GrafTrac.API.GrafTrac_PopulateDataSourceFieldGroup(Translation.GetTranslation(DataSourceFieldGroupName), DisplayField.ToString(), DataSourceFieldColor, GraphYAxisID, DashedLine, out FieldGroup, out GTPDS_ErrorText))
                            {
                                GDFCIS_ErrorText = GTPDS_ErrorText;
                                goto DONE;
                            }

                            // Groups whose graph settings say not initially displayed are added
                            // inactive.
                            FieldGroup.GroupActive = GroupInitiallyVisible;
                            if (!GrafTrac.API.GrafTrac_AddDataSourceFieldGroupToGrafTracContext(GDFCIS_TargetGrafContextHandle, FieldGroup, out GTPDS_ErrorText))
                            {
                                GDFCIS_ErrorText = GTPDS_ErrorText;
                                goto DONE;
                            }
                        }
                    }

                    //  Setup scopelevel options    *This effects both initial display and reset state
                    if (!GrafTrac.API.GrafTrac_SetGrafNavScopeLimits(GDFCIS_TargetGrafContextHandle, 1.0, 100.0, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_SetGrafNavScopeFine(GDFCIS_TargetGrafContextHandle, 10.0, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_SetGrafNavPositionFine(GDFCIS_TargetGrafContextHandle, 100.0, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        GrafContextPrepared = true;
                    }
                }
                else
                {
                    if (!GrafTrac.API.GrafTrac_CopyGrafContextState(GDFCIS_TemplateGrafContextHandle, GDFCIS_TargetGrafContextHandle, true, true, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        //  Add/change FullLegend/Title description
                        if (!GrafTrac.API.GrafTrac_SetGrafContextFullLegendTitleInfo(GDFCIS_TargetGrafContextHandle, GDFCIS_FullLegendTitleText, "", 0.0f, out GTPDS_ErrorText))
                        {
                            GDFCIS_ErrorText = GTPDS_ErrorText;
                        }
                        else
                        {
                            //  Update field names
                            string[] GrafContext1_DataSourceFieldGroupNameSet = new string[0];
                            // Names are gathered in column order, skipping TestTime, matching the
                            // order in which the no-template branch creates groups.
                            foreach (DisplayFields DisplayField in FrameTagNameSet)
                            {
                                if (DisplayField != DisplayFields.TestTime)
                                {
                                    string DataSourceFieldGroupName;
                                    GraphYAxisIDType GraphYAxisID;
                                    bool GroupInitiallyVisible;
                                    bool DashedLine;

                                    if (!GetFieldToGraphInfo(DisplayField, out DataSourceFieldGroupName, out GraphYAxisID, out GroupInitiallyVisible, out DashedLine))
                                    {
                                        GDFCIS_ErrorText = "Field '" + DisplayField + "' is not supported";
                                        goto DONE;
                                    }

                                    Array.Resize<string>(ref GrafContext1_DataSourceFieldGroupNameSet, GrafContext1_DataSourceFieldGroupNameSet.Length + 1);
                                    GrafContext1_DataSourceFieldGroupNameSet[GrafContext1_DataSourceFieldGroupNameSet.Length - 1] = Translation.GetTranslation(DataSourceFieldGroupName);
                                }
                            }
                            GrafTrac.API.GrafTrac_UpdateDataSourceFieldGroupNames(GDFCIS_TargetGrafContextHandle, GrafContext1_DataSourceFieldGroupNameSet);
                            GrafContextPrepared = true;
                        }
                    }
                } //  template / graph styles flow branch

                //  Finalize once the graph context is prepared
                if (GrafContextPrepared)
                {
                    if (!GrafTrac.API.GrafTrac_SetupDataSourceFieldGroupCheckboxes(GDFCIS_TargetGrafContextHandle, 6, "Arial", 10, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else if (!GrafTrac.API.GrafTrac_UpdateGrafContext(GDFCIS_TargetGrafContextHandle, GDFCIS_UpdateTargetGrafContextGrafNav, true, GDFCIS_RevealTargetGrafContext, out GTPDS_ErrorText))
                    {
                        GDFCIS_ErrorText = GTPDS_ErrorText;
                    }
                    else
                    {
                        GDFCIS_ErrorText = "";
                    }
                }
            }
        }

    //  Finish

    DONE:

        Boolean ReturnValue = (GDFCIS_ErrorText == "");

        DebugOutput.ODIndentMinus(2);
        DebugOutput.ODSN($"");
        DebugOutput.ODSiOpt($"GraphDataFile_CISeries() END", ReturnValue, "", "..." + GDFCIS_ErrorText);
        DebugOutput.ODSN($"");
        DebugOutput.ODSN($"");

        return ReturnValue;
    }

    /// <summary>
    /// Maps one CI-Series header name to the DisplayFields member it is written as, and says
    /// whether its values need decimal commas turned into points. It returns false for names that
    /// are not forwarded.
    /// </summary>
    private static bool GetCIFieldToForwardInfo(
        string GCISFTFI_HeaderFieldID,
        out DisplayFields GCISFTFI_FieldSchemaName,
        out Boolean GCISFTFI_FieldRequiresNumericFilter
    )
    {
        bool ReturnValue = true;

        #region Setup schemaname and numericfilter info and filter out fields we're not interested in
        // The match is exact and case-sensitive. Some names exist only after
        // BuildCISeriesFlatDataFile has renamed a column; for example, "340 nm" in the first
        // irradiance column becomes "Irr1 340 nm".
        switch (GCISFTFI_HeaderFieldID)
        {
            case "Test time [h]":
            case "Test Time":
            case "Test Time (h)":
                GCISFTFI_FieldSchemaName = DisplayFields.TestTime;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "340nm":
            case "340 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr_340nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "420nm":
            case "420 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr_420nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "300-400nm":
            case "300-400 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr_300_400nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lux":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr_Lux;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "CHT":
            case "ChT":
                GCISFTFI_FieldSchemaName = DisplayFields.CHT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "BPT":
                GCISFTFI_FieldSchemaName = DisplayFields.BPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "BST":
                GCISFTFI_FieldSchemaName = DisplayFields.BST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "WPT":
                GCISFTFI_FieldSchemaName = DisplayFields.WPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "WST":
                GCISFTFI_FieldSchemaName = DisplayFields.WST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "RH":
            case "Rh":
                GCISFTFI_FieldSchemaName = DisplayFields.RH;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lamp power":
                GCISFTFI_FieldSchemaName = DisplayFields.LampPower;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Damper %":
            case "Damper ctrl":
                GCISFTFI_FieldSchemaName = DisplayFields.DamperControl;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Heater %":
            case "Heater ctrl":
                GCISFTFI_FieldSchemaName = DisplayFields.HeaterControl;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Humidifier %":
            case "Rh ctrl":
                GCISFTFI_FieldSchemaName = DisplayFields.RHControl;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lamp ctrl":
                GCISFTFI_FieldSchemaName = DisplayFields.LampControl;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Fan ctrl":
                GCISFTFI_FieldSchemaName = DisplayFields.FanControl;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Water temp.":
            // Only a header whose degree sign is this same character reaches this case.
            case "Water °C":
                GCISFTFI_FieldSchemaName = DisplayFields.WaterTemp;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irradiance1":
                GCISFTFI_FieldSchemaName = DisplayFields.Irradiance1;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irradiance2":
                GCISFTFI_FieldSchemaName = DisplayFields.Irradiance2;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Ambient °C":
                GCISFTFI_FieldSchemaName = DisplayFields.AmbientTemp;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lamp kW":
                GCISFTFI_FieldSchemaName = DisplayFields.Lamp_kW;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Water MΩ":
                GCISFTFI_FieldSchemaName = DisplayFields.WaterResistivity;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Power %":
                GCISFTFI_FieldSchemaName = DisplayFields.Power;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Blower %":
                GCISFTFI_FieldSchemaName = DisplayFields.Blower;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            // These names are created by the builder, which prefixes the first to fourth rack
            // column with "Rack1-" to "Rack4-"; only racks one to three are mapped.
            case "Rack1-BPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_C_BPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack2-BPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_M_BPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack3-BPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_A_BPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack1-BST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_C_BST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack2-BST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_M_BST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack3-BST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_A_BST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack1-WPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_C_WPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack2-WPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_M_WPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack3-WPT":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_A_WPT;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack1-WST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_C_WST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack2-WST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_M_WST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Rack3-WST":
                GCISFTFI_FieldSchemaName = DisplayFields.HUB_A_WST;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr1 340 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr1_340nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr1 420 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr1_420nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr1 300-400 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr1_300_400nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr1 Lux":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr1_Lux;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr2 340 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr2_340nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr2 420 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr2_420nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr2 300-400 nm":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr2_300_400nm;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr2 Lux":
                GCISFTFI_FieldSchemaName = DisplayFields.Irr2_Lux;
                GCISFTFI_FieldRequiresNumericFilter = true;
                break;
            // Date, Time, Test Dose, phase fields, Message and any other name end here and are
            // left out of the flat file.
            default:
                GCISFTFI_FieldSchemaName = DisplayFields.Unknown;
                GCISFTFI_FieldRequiresNumericFilter = false;
                ReturnValue = false;
                break;
        }
        #endregion

        return ReturnValue;
    }
    /// <summary>
    /// Appends one forwarded field to two parallel arrays, its forwarding info and its
    /// DisplayFields name. A header the lookup does not map is skipped and false is returned;
    /// callers ignore that result.
    /// </summary>
    private static bool AddCIFieldToForwardInfoToSet(string ACIFTFITS_OrigHeaderID, int ACIFTFITS_OffsInDataCompSet, ref FieldToForwardInfoType[] ACIFTFITS_FieldToForwardInfoSet, ref DisplayFields[] ACIFTFITS_FieldToForwardNameSet)
    {
        bool ReturnValue = false;

        DisplayFields FieldSchemaName;
        Boolean FieldRequiresNumericFilter;
        if (GetCIFieldToForwardInfo(ACIFTFITS_OrigHeaderID, out FieldSchemaName, out FieldRequiresNumericFilter))
        {
            try
            {
                // Both arrays grow together, so index i describes the same field in each. The
                // schema and the header writer rely on that pairing.
                Array.Resize<FieldToForwardInfoType>(ref ACIFTFITS_FieldToForwardInfoSet, ACIFTFITS_FieldToForwardInfoSet.Length + 1);
                Array.Resize<DisplayFields>(ref ACIFTFITS_FieldToForwardNameSet, ACIFTFITS_FieldToForwardNameSet.Length + 1);
                int Indx = ACIFTFITS_FieldToForwardInfoSet.Length - 1;
                ACIFTFITS_FieldToForwardInfoSet[Indx].FieldOrigHeaderID = ACIFTFITS_OrigHeaderID;
                ACIFTFITS_FieldToForwardInfoSet[Indx].FieldOffsInDataCompSet = ACIFTFITS_OffsInDataCompSet;
                ACIFTFITS_FieldToForwardInfoSet[Indx].FieldRequiresNumericFilter = FieldRequiresNumericFilter;
                ACIFTFITS_FieldToForwardNameSet[Indx] = FieldSchemaName;
                ReturnValue = true;
            }
            catch (Exception TheException)
            {
                DebugOutput.WriteLineIndented($".Add CI field info to field-to-forward set -> ALLOCATION FAILURE..." + TheException.Message);
            }
        }

        return ReturnValue;
    }
    /// <summary>
    /// Turns a CI-Series export into a flat file of the recognized columns. It finds the field
    /// header line within the first 500 lines, sorts it into standard or extended layout by field
    /// count, checks every standard and extended name (renaming the irradiance and rack columns by
    /// their content), and records each recognized column's source position. Data lines with the
    /// expected field count are then copied column by column, with decimal commas turned into
    /// points, and the schema declares every column Single.
    /// </summary>
    private static bool BuildCISeriesFlatDataFile(string BCISFDS_SourceCIDataFileFQP, string BCISFDS_TargetCIFlatFileFQP, string BCISFDS_TargetCIFlatFileSchemaINIFQP, out DisplayFields[] BCISFDS_FlatFileFieldNameSet, out string BCISFDS_ErrorText, Boolean BCISFDS_IsLegacyFile = false)
    {
        string ErrorText;
        string[] LineSet = new string[0];
        int FieldInfoLineIndx;

        StreamWriter FlatFileWriteRef = null;
        // Positions within the standard name list: Test Dose at 3, the two irradiance columns at 9
        // and 10, and the four rack columns at 12 to 15.
        int StandardFieldCount = 15;
        int TestDoseFieldIndx = 3;
        int IrradianceFieldIndx = 9;
        int RackFieldIndx = 12;
        int RackFieldCount = 4;
        // Expected header names after the split, in order, starting with Date and Time. Entries at
        // the Test Dose, irradiance and rack positions are replaced by names taken from the file.
        string[] CISeriesStandardFieldNames = new string[]{
            "Date",
            "Time",
            "Test Time (h)",
            "Test Dose",

            "Phase #",
            "RS",
            "SS",

            "Phase Value",
            "Phase Type",

            "Irradiance1",
            "Irradiance2",

            "ChT",

            "RT1",
            "RT2",
            "RT3",
            "RT4",

            "RH",

            "Ambient °C",
            "Lamp kW"
        };
        // Columns that follow the standard ones in the extended layout. A layout one column short
        // keeps only the first six.
        string[] CISeriesExtendedFieldNames = new string[]
        {
            "Water °C",
            "Water MΩ",
            "Power %",
            "Damper %",
            "Heater %",
            "Humidifier %",
            "Blower %"
        };
        string[] CISeriesMessageFieldNames = new string[]{
            "Message"
        };

        #region Setup constants
        // Panel-PC data lines are expected to carry one field fewer than legacy lines.
        int PanelPCOmittedFieldCount = 1;
        string DestinationFieldSchemaNameRef_TestDose = "Test Dose";
        // Accepted contents of the two irradiance header columns, enclosed in '|' so only whole
        // names match.
        string DestinationFieldSchemaNameIrradianceNameRefSet = "|340 nm|420 nm|300-400 nm|Lux|Empty|unknown|";
        // Accepted contents of a rack header column, enclosed in '|' so only whole names match.
        string DestinationFieldSchemaNameRackRefSet = "|BPT|BST|WPT|WST|";
        bool ExtendedFieldsPresent = false;
        #endregion

        FieldToForwardInfoType[] FieldToForwardInfoSet = Array.CreateInstance(typeof(FieldToForwardInfoType), 0) as FieldToForwardInfoType[];

        BCISFDS_ErrorText = "<Undefined>";
        BCISFDS_FlatFileFieldNameSet = Array.CreateInstance(typeof(DisplayFields), 0) as DisplayFields[];

        if (!LIB_FileTools.ReadTextFileLines(BCISFDS_SourceCIDataFileFQP, ref LineSet, out ErrorText))
        {
            BCISFDS_ErrorText = ErrorText;
        }
        else if (LineSet.Length == 0)
        {
            BCISFDS_ErrorText = "Data file empty";
        }
        else
        {
            //  Open working data file
            try
            {
                FlatFileWriteRef = new StreamWriter(BCISFDS_TargetCIFlatFileFQP, false);
            }
            catch (Exception TheException)
            {
                BCISFDS_ErrorText = TheException.Message;
                goto DoneFile;
            }

            DebugOutput.ODIndentPlus(3);
            DebugOutput.ODStrSet(CISeriesStandardFieldNames, true, 0);
            DebugOutput.ODIndentMinus(3);

            DebugOutput.WriteLineIndented($".Find field info header line...");
            // Only the first 500 lines are searched for the header line.
            if (!FindCISeriesDataFieldHeaderLine(LineSet, out FieldInfoLineIndx, 500))
            {
                BCISFDS_ErrorText = "Field info header line not found in data file";
            }
            else
            {
                string CISFFHL = LineSet[FieldInfoLineIndx];
                DebugOutput.WriteIndented($".Parse and validate field info header line...");
                string[] CISFFHLS_Spl = CISFFHL.Split(new char[] { ';' });
                // The split header has the Date and Time fields, the other names, "Message" and an
                // empty string after the trailing ';'. Subtracting two gives, for example, 19 for
                // the standard layout, equal to the 15 standard plus 4 rack columns.
                int CI_DataFileFieldCount = (CISFFHLS_Spl.Length) - 2; // Starts with 'Date;Time;' ends with ';Message;'
                int Exp_DataFileFieldCountMin = StandardFieldCount + RackFieldCount;
                int Exp_DataFileFieldCountMax = Exp_DataFileFieldCountMin + CISeriesExtendedFieldNames.Length;

                DebugOutput.Write(CI_DataFileFieldCount.ToString() + "...");
                
                // A count of 25, one short of the extended 26, is accepted by dropping the last
                // extended name, "Blower %".
                if (CI_DataFileFieldCount == Exp_DataFileFieldCountMax - 1)
                {
                    if (CISeriesExtendedFieldNames[0] == "Water °C")
                    {
                        Exp_DataFileFieldCountMax--;
                        Array.Resize<string>(ref CISeriesExtendedFieldNames, CISeriesExtendedFieldNames.Length - 1);
                    }
                }
                
                if (CI_DataFileFieldCount == Exp_DataFileFieldCountMin)
                {
                    DebugOutput.ODSN($"STANDARD");
                    ExtendedFieldsPresent = false;
                }
                else if (CI_DataFileFieldCount == Exp_DataFileFieldCountMax)
                {
                    int ExtFieldIndx = 0;
                    int ExtFieldIndxLimit = CISeriesExtendedFieldNames.Length;
                    Boolean ExtFieldsMatched = true;
                    string ExtExpectedFieldName = "<Undefined>";
                    string ExtActualFieldName = "<Undefined>";
                    // Extended names are compared from index 19 of the split header onwards, right
                    // after the standard names.
                    int HeaderFieldIndx = CISeriesStandardFieldNames.Length;
                    DebugOutput.ODSN($"EXTENDED");
                    while ((ExtFieldIndx < ExtFieldIndxLimit) && (ExtFieldsMatched != false))
                    {
                        ExtExpectedFieldName = CISeriesExtendedFieldNames[ExtFieldIndx];
                        ExtActualFieldName = CISFFHLS_Spl[HeaderFieldIndx];
                        DebugOutput.WriteIndented($" > Extended Field -> " + ExtExpectedFieldName + $"...");
                        // When a name expects '°' or 'Ω' but the file's name lacks it, the file
                        // name's bytes from the default code page are re-read as UTF-8. The
                        // symbols are then removed from the expected name and '?' from the actual
                        // one; for example, "Water °C" is compared as "Water C".
                        if ((((ExtExpectedFieldName.Contains("°")) && (!(ExtActualFieldName.Contains("°"))))) || ((ExtExpectedFieldName.Contains("Ω")) && (!(ExtActualFieldName.Contains("Ω")))))
                        {
                            byte[] Bytes = Encoding.Default.GetBytes(ExtActualFieldName);
                            ExtActualFieldName = Encoding.UTF8.GetString(Bytes);
                            ExtExpectedFieldName = ExtExpectedFieldName.Replace("°", "").Replace("Ω", "");
                            ExtActualFieldName = ExtActualFieldName.Replace("?","");
                        }
                        if (ExtExpectedFieldName != ExtActualFieldName)
                        {
                            DebugOutput.ODSN($"MISMATCH..." + ExtActualFieldName);
                            ExtFieldsMatched = false;
                        }
                        else
                        {
                            DebugOutput.ODSN($"MATCH");
                            HeaderFieldIndx++;
                            ExtFieldIndx++;
                        }
                    }
                    if (!ExtFieldsMatched)
                    {
                        BCISFDS_ErrorText = "Invalid field name found in field name info header line...Expected '" + ExtExpectedFieldName + "', Found '" + ExtActualFieldName + "'";
                        ExtendedFieldsPresent = false;
                        goto DoneFile;
                    }
                    else
                    {
                        ExtendedFieldsPresent = true;
                    }
                }
                else
                {
                    DebugOutput.ODSN($"INVALID");
                    BCISFDS_ErrorText = "Invalid field info header line..." + CISFFHL;
                    goto DoneFile;
                }
                // The loop ends early on the first unaccepted name. The index then stays below the
                // limit and the expected and actual names of the failing field remain for the
                // error text.
                int StdFieldIndx = 0;
                int StdFieldIndxLimit = CISeriesStandardFieldNames.Length;
                Boolean StdFieldsMatched = false;
                string StdExpectedFieldName = "<Undefined>";
                string StdActualFieldName = "<Undefined>";
                for (; StdFieldIndx < StdFieldIndxLimit; StdFieldIndx++)
                {
                    StdExpectedFieldName = CISeriesStandardFieldNames[StdFieldIndx];
                    StdActualFieldName = CISFFHLS_Spl[StdFieldIndx];
                    DebugOutput.WriteIndented($" > Standard Field -> " + StdExpectedFieldName + $"...");
                    if ((((StdExpectedFieldName.Contains("°")) && (!(StdActualFieldName.Contains("°")))))||((StdExpectedFieldName.Contains("Ω")) && (!(StdActualFieldName.Contains("Ω")))))
                    {
                        byte[] Bytes = Encoding.Default.GetBytes(StdActualFieldName);
                        StdActualFieldName = Encoding.UTF8.GetString(Bytes);
                        StdExpectedFieldName = StdExpectedFieldName.Replace("°", "").Replace("Ω", "");
                        StdActualFieldName = StdActualFieldName.Replace("?", "");
                    }
                    // Accepted if the file's name contains "Test Dose"; the file's full name then
                    // replaces the expected one.
                    if (StdFieldIndx == TestDoseFieldIndx)
                    {
                        if (!StdActualFieldName.Contains(DestinationFieldSchemaNameRef_TestDose))
                        {
                            break;
                        }
                        else
                        {
                            CISeriesStandardFieldNames[StdFieldIndx] = StdActualFieldName;
                            DebugOutput.Write(StdActualFieldName + $"...");
                        }
                    }
                    else if ((StdFieldIndx >= IrradianceFieldIndx) && (StdFieldIndx <= IrradianceFieldIndx + 1))
                    {
                        // Accepted when the name is in the irradiance set, equals the expected
                        // name, or is "None". A differing name is prefixed by position; for
                        // example, "340 nm" in the second column becomes "Irr2 340 nm".
                        if ((!DestinationFieldSchemaNameIrradianceNameRefSet.Contains("|" + StdActualFieldName + "|")) && (StdExpectedFieldName != StdActualFieldName) && (StdActualFieldName != "None"))
                        {
                            break;
                        }
                        else
                        {
                            if (StdExpectedFieldName != StdActualFieldName)
                            {
                                int IrrNum = StdFieldIndx - IrradianceFieldIndx;
                                CISeriesStandardFieldNames[StdFieldIndx] = string.Format("Irr{0} ", IrrNum + 1) + StdActualFieldName;
                            }
                            else
                            {
                                CISeriesStandardFieldNames[StdFieldIndx] = StdActualFieldName;
                            }
                            DebugOutput.Write(StdActualFieldName + $"...");
                        }
                    }
                    else if ((StdFieldIndx >= RackFieldIndx) && (StdFieldIndx < RackFieldIndx + RackFieldCount))
                    {
                        // Accepted when empty, "None", or one of the four rack names, and always
                        // prefixed by position; for example, "BST" in the first rack column
                        // becomes "Rack1-BST", and "None" becomes "Rack1-None", which is not
                        // mapped.
                        if ((!string.IsNullOrEmpty(StdActualFieldName) && StdActualFieldName != "None") && (!DestinationFieldSchemaNameRackRefSet.Contains("|" + StdActualFieldName + "|")))
                        {
                            break;
                        }
                        else
                        {
                            int RackNum = StdFieldIndx - RackFieldIndx;
                            CISeriesStandardFieldNames[StdFieldIndx] = string.Format("Rack{0}-", RackNum + 1) + StdActualFieldName;
                            DebugOutput.Write(StdActualFieldName + $"...");
                        }
                    }
                    else if (StdExpectedFieldName != StdActualFieldName)
                    {
                        // Any other position must hold exactly the expected name.
                        break;
                    }
                    DebugOutput.ODSN($"MATCH");
                }
                // True only when the loop ran through every standard name without a break.
                StdFieldsMatched = (StdFieldIndx == StdFieldIndxLimit);
                if (!StdFieldsMatched)
                {
                    BCISFDS_ErrorText = "Invalid field name found in field name info header line...Expected '" + StdExpectedFieldName + "', Found '" + StdActualFieldName + "'";
                }
                else
                {
                    // Removes empty names and shifts later names down. Positions recorded below
                    // count within this compacted list.
                    int CISPEI_Offs = 0;
                    int CISPEI_Limit = CISeriesStandardFieldNames.Length;
                    int EmptyNameCount = 0;
                    string[] CISeriesStandardFieldNames_temp = Array.CreateInstance(typeof(string), CISPEI_Limit) as string[];
                    for (; CISPEI_Offs < CISPEI_Limit; CISPEI_Offs++)
                    {
                        string TestField = CISeriesStandardFieldNames[CISPEI_Offs];
                        if (TestField != "")
                        {
                            CISeriesStandardFieldNames_temp[CISPEI_Offs - EmptyNameCount] = TestField;
                        }
                        else
                        {
                            EmptyNameCount++;
                        }
                    }
                    Array.Resize<string>(ref CISeriesStandardFieldNames, CISPEI_Limit - EmptyNameCount);
                    Array.Copy(CISeriesStandardFieldNames_temp, 0, CISeriesStandardFieldNames, 0, CISeriesStandardFieldNames.Length);
                    DebugOutput.ODIndentPlus(3);
                    int CIFTFITSR_Offs = 0;
                    int CIFTFITSR_Limit = CISeriesStandardFieldNames.Length;
                    // This counter rises for every name, forwarded or not, so each recorded offset
                    // equals the column's position in a split data line; for example, "ChT" is
                    // recorded with offset 11.
                    int CIFTFITSR_FieldOffsInCISFFHLSSpl = 0;
                    for (; CIFTFITSR_Offs < CIFTFITSR_Limit; CIFTFITSR_Offs++)
                    {
                        string ACIFTFITS_OrigHeaderID = CISeriesStandardFieldNames[CIFTFITSR_Offs];
                        AddCIFieldToForwardInfoToSet(ACIFTFITS_OrigHeaderID, CIFTFITSR_FieldOffsInCISFFHLSSpl, ref FieldToForwardInfoSet, ref BCISFDS_FlatFileFieldNameSet);
                        CIFTFITSR_FieldOffsInCISFFHLSSpl++;
                    }
                    // Extended columns continue the same offsets, starting at 19.
                    if (ExtendedFieldsPresent)
                    {
                        CIFTFITSR_Offs = 0;
                        CIFTFITSR_Limit = CISeriesExtendedFieldNames.Length;
                        for (; CIFTFITSR_Offs < CIFTFITSR_Limit; CIFTFITSR_Offs++)
                        {
                            string ACIFTFITS_OrigHeaderID = CISeriesExtendedFieldNames[CIFTFITSR_Offs];
                            AddCIFieldToForwardInfoToSet(ACIFTFITS_OrigHeaderID, CIFTFITSR_FieldOffsInCISFFHLSSpl, ref FieldToForwardInfoSet, ref BCISFDS_FlatFileFieldNameSet);
                            CIFTFITSR_FieldOffsInCISFFHLSSpl++;
                        }
                    }
                    // Message is not mapped by the lookup, so it adds no column, but the offset
                    // still advances past it.
                    CIFTFITSR_Offs = 0;
                    CIFTFITSR_Limit = CISeriesMessageFieldNames.Length;
                    for (; CIFTFITSR_Offs < CIFTFITSR_Limit; CIFTFITSR_Offs++)
                    {
                        string ACIFTFITS_OrigHeaderID = CISeriesMessageFieldNames[CIFTFITSR_Offs];
                        AddCIFieldToForwardInfoToSet(ACIFTFITS_OrigHeaderID, CIFTFITSR_FieldOffsInCISFFHLSSpl, ref FieldToForwardInfoSet, ref BCISFDS_FlatFileFieldNameSet);
                        CIFTFITSR_FieldOffsInCISFFHLSSpl++;
                    }
                    DebugOutput.ODIndentMinus(3);

                    DebugOutput.ODIndentPlus(3);
                    DebugOutput.ODIndentMinus(3);
                    int DataFileLineIndx = FieldInfoLineIndx + 1;
                    int DataFileLineIndxLimit = LineSet.Length;
                    int BadLines = 0;
                    int GoodLines = 0;

                    #region Write new file header record
                    int NewFileFieldNameSetLastOffs = BCISFDS_FlatFileFieldNameSet.Length - 1;
                    int NewFileFieldNameSetOffs = 0;
                    // For example, a legacy standard file expects 19 + 0 + 1 = 20, and the
                    // Panel-PC equivalent expects 19.
                    int ExpectedDataFieldCount = CISeriesStandardFieldNames.Length;
                    if (ExtendedFieldsPresent)
                    {
                        ExpectedDataFieldCount += CISeriesExtendedFieldNames.Length;
                    }
                    ExpectedDataFieldCount += CISeriesMessageFieldNames.Length;

                    if (!BCISFDS_IsLegacyFile)
                    {
                        ExpectedDataFieldCount -= PanelPCOmittedFieldCount;
                    }

                    NewFileFieldNameSetOffs = 0;
                    string NewFileHeaderLineStr = "";
                    // The header line is the DisplayFields member names in forwarding order, which
                    // is the order the schema Col lines use.
                    for (; NewFileFieldNameSetOffs <= NewFileFieldNameSetLastOffs; NewFileFieldNameSetOffs++)
                    {
                        NewFileHeaderLineStr += BCISFDS_FlatFileFieldNameSet[NewFileFieldNameSetOffs].ToString();
                        if (NewFileFieldNameSetOffs < NewFileFieldNameSetLastOffs)
                        {
                            NewFileHeaderLineStr += _DataFileTools_CISeries_FieldDelim;
                        }
                    }
                    try
                    {
                        FlatFileWriteRef.WriteLine(NewFileHeaderLineStr);
                    }
                    catch (Exception TheException)
                    {
                        BCISFDS_ErrorText = TheException.Message;
                        goto DoneFile;
                    }
                    #endregion

                    while (DataFileLineIndx < DataFileLineIndxLimit)
                    {
                        string DataFileLine = LineSet[DataFileLineIndx];

                        if (BCISFDS_IsLegacyFile)
                        {
                            //  Legacy file when it is edited in Excel
                            int LineEndLeng = DataFileLine.Length;
                            if ((LineEndLeng > 0) && (DataFileLine[LineEndLeng - 1] == _DataFileTools_CISeries_FieldDelim[0]))
                            {
                                DataFileLine = DataFileLine + ".";
                            }
                        }

                        // One is subtracted from the part count before it is compared with the
                        // expected field count.
                        int ParseResult = LIB_GenTools.ParseString(DataFileLine, _DataFileTools_CISeries_FieldDelim, out string[] DataFileLineSpl, true);
                        int DataFileLineFieldCount = ParseResult - 1;

                        #region Count an empty message field
                        // The header line is split again for each data line to find the first
                        // column named exactly "Message".
                        string FieldInfoLine = LineSet[FieldInfoLineIndx];
                        string[] FieldInfoNames = FieldInfoLine.Split(new char[] { ';' });
                        int MessageFieldIndx = Array.IndexOf(FieldInfoNames, "Message");
                        if (MessageFieldIndx > 0)
                        {
                            string[] CheckRow = DataFileLine.Split(new char[] { ';' });
                            if (CheckRow.Length > MessageFieldIndx)
                            {
                                // An empty message column adds one to the count before it is
                                // compared.
                                if (CheckRow[MessageFieldIndx] == "")
                                {
                                    DataFileLineFieldCount += 1;
                                }
                            }
                        }
                        #endregion
                        
                        // Lines with a different count are only counted; they are not logged and
                        // do not stop the build.
                        if (DataFileLineFieldCount != ExpectedDataFieldCount)
                        {
                            BadLines++;
                        }
                        else
                        {
                            NewFileHeaderLineStr = "";
                            NewFileFieldNameSetOffs = 0;
                            for (; NewFileFieldNameSetOffs <= NewFileFieldNameSetLastOffs; NewFileFieldNameSetOffs++)
                            {
                                // Each output value comes from its recorded source position; for
                                // example, the ChT value is field 11 of the split data line.
                                string FieldData = DataFileLineSpl[FieldToForwardInfoSet[NewFileFieldNameSetOffs].FieldOffsInDataCompSet];
                                if (FieldToForwardInfoSet[NewFileFieldNameSetOffs].FieldRequiresNumericFilter)
                                {
                                    FieldData = FieldData.Replace(',', '.');
                                }
                                NewFileHeaderLineStr += FieldData;
                                if (NewFileFieldNameSetOffs < NewFileFieldNameSetLastOffs)
                                {
                                    NewFileHeaderLineStr += _DataFileTools_CISeries_FieldDelim;
                                }
                            }
                            try
                            {
                                FlatFileWriteRef.WriteLine(NewFileHeaderLineStr);
                            }
                            catch (Exception TheException)
                            {
                                BCISFDS_ErrorText = TheException.Message;
                                goto DoneFile;
                            }
                            GoodLines++;
                        }

                        DataFileLineIndx++;
                    } //  per-srcline loop
                    string[] SummaryInfoSet = new string[]
                    {
                        $".Results summary for '" + BCISFDS_SourceCIDataFileFQP + $"'..." + DateTime.Now.ToString(),
                        "",
                        " > Total 'Invalid Line Structure' anomalies..." + BadLines.ToString(),
                        " > Total valid reading count.................." + GoodLines.ToString(),
                    };

                    // Every column, TestTime included, is declared Single.
                    string SchemaFieldType = "Single";
                    string[] flat_file_schema = new string[]
                    {
                        "Format=Delimited(" + _DataFileTools_SchemaINIFileDelim + ")",
                        "CharacterSet=ANSI",
                        "ColNameHeader=True",
                        "MaxScanRows=0",
                        "DecimalSymbol=.",
                        ""
                    };
                    int SchemaBaseLineCount = flat_file_schema.Length;
                    int SchemaFieldCount = BCISFDS_FlatFileFieldNameSet.Length;
                    int SchemaFieldOffs = 0;
                    Array.Resize<string>(ref flat_file_schema, flat_file_schema.Length + SchemaFieldCount);
                    for(; SchemaFieldOffs < SchemaFieldCount; SchemaFieldOffs++)
                    {
                        // For example, the first entry gives "Col1=TestTime   Single". The names
                        // match the header line written above because both come from the same
                        // array.
                        flat_file_schema[SchemaFieldOffs + SchemaBaseLineCount] = "Col" + (SchemaFieldOffs + 1) + "=" + BCISFDS_FlatFileFieldNameSet[SchemaFieldOffs] + "   " + SchemaFieldType;
                    }
                    if (!LIB_FileTools.WriteTextFileLines(BCISFDS_TargetCIFlatFileSchemaINIFQP, flat_file_schema, out ErrorText))
                    {
                        BCISFDS_ErrorText = ErrorText;
                    }
                    else
                    {
                        BCISFDS_ErrorText = "";
                    }
                }
            }
        }

        //  Finish
    DoneFile:

        if (FlatFileWriteRef != null)
        {
            FlatFileWriteRef.Close();
        }

        return (BCISFDS_ErrorText == "");
    }

    /// <summary>
    /// Gives the graph settings for one flattened field: a translated display name, the Y axis,
    /// whether the group starts visible, and whether it is drawn dashed. Irradiance fields go on
    /// the auxiliary axis; temperature, humidity and control fields go on the primary axis. It
    /// returns false for TestTime, Unknown and any member without a case, and the graph routines
    /// treat that as an unsupported field.
    /// </summary>
    private static bool GetFieldToGraphInfo(DisplayFields TheDisplayField, out string Descriptor, out GraphYAxisIDType Axis, out bool InitiallyDisplayed, out bool DashedLine)
    {
        bool ReturnValue = true;

        // This default display name is replaced in every case below; the default case sets
        // "UNKNOWN" instead.
        Descriptor = Translation.GetTranslation(TheDisplayField.ToString());
        switch (TheDisplayField)
        {
            case DisplayFields.Irr:
                Descriptor = Translation.GetTranslation(@"Irr");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_340nm:
                Descriptor = Translation.GetTranslation("Irr 340nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_420nm:
                Descriptor = Translation.GetTranslation("Irr 420nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_300_400nm:
                Descriptor = Translation.GetTranslation("Irr 300-400nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_300_800nm:
                Descriptor = Translation.GetTranslation("Irr 300-800nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_Lux:
                Descriptor = Translation.GetTranslation("Irr lx");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr_kLux:
                Descriptor = Translation.GetTranslation("Irr klx");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.CHT:
                Descriptor = Translation.GetTranslation(@"CHT");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            // Panel and rack temperatures share one setting; their display name is the translated
            // member name, such as "HUB_C_BPT".
            case DisplayFields.BPT:
            case DisplayFields.BST:
            case DisplayFields.WPT:
            case DisplayFields.WST:
            case DisplayFields.HUB_C_BPT:
            case DisplayFields.HUB_M_BPT:
            case DisplayFields.HUB_A_BPT:
            case DisplayFields.HUB_C_BST:
            case DisplayFields.HUB_M_BST:
            case DisplayFields.HUB_A_BST:
            case DisplayFields.HUB_C_WPT:
            case DisplayFields.HUB_M_WPT:
            case DisplayFields.HUB_A_WPT:
            case DisplayFields.HUB_C_WST:
            case DisplayFields.HUB_M_WST:
            case DisplayFields.HUB_A_WST:
                Descriptor = Translation.GetTranslation(TheDisplayField.ToString());
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.RH:
                Descriptor = Translation.GetTranslation(@"RH %");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.LampPower:
                Descriptor = Translation.GetTranslation(@"Lamp Power");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            // Control-type fields start hidden and, like Damper, most of them are drawn dashed.
            case DisplayFields.Damper:
                Descriptor = Translation.GetTranslation(@"Damper");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Flap:
                Descriptor = Translation.GetTranslation(@"Flap");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.DamperControl:
                Descriptor = Translation.GetTranslation(@"Damper Ctrl");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.HeaterControl:
                Descriptor = Translation.GetTranslation(@"Heater Ctrl");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.RHControl:
                Descriptor = Translation.GetTranslation(@"RH Ctrl");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.LampControl:
                Descriptor = Translation.GetTranslation(@"Lamp Ctrl");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.FanControl:
                Descriptor = Translation.GetTranslation(@"Fan Ctrl");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.FanSpeed:
                Descriptor = Translation.GetTranslation(@"Fan Speed");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.WaterTemp:
                Descriptor = Translation.GetTranslation(@"Water Temp");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.CoolingUnit:
                Descriptor = Translation.GetTranslation(@"Cooling");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.BSTStatic:
                Descriptor = Translation.GetTranslation(@"BST Static");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.Irr34Left:
                Descriptor = Translation.GetTranslation(@"Irr 34 Left");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.Irr34Center:
                Descriptor = Translation.GetTranslation(@"Irr 34 Center");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.Irr34Right:
                Descriptor = Translation.GetTranslation(@"Irr 34 Right");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.Irr42Left:
                Descriptor = Translation.GetTranslation(@"Irr 42 Left");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = false;
                DashedLine = false;
                break;
            case DisplayFields.Irradiance1:
                Descriptor = Translation.GetTranslation(@"Irradiance1");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Irradiance2:
                Descriptor = Translation.GetTranslation(@"Irradiance2");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.AmbientTemp:
                Descriptor = Translation.GetTranslation(@"Ambient °C");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Lamp_kW:
                Descriptor = Translation.GetTranslation(@"Lamp kW");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Power:
                Descriptor = Translation.GetTranslation(@"Power %");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.WaterResistivity:
                Descriptor = Translation.GetTranslation(@"Water MΩ");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Blower:
                Descriptor = Translation.GetTranslation(@"Blower %");
                Axis = GraphYAxisIDType.GraphYAxisID_PRIMARY;
                InitiallyDisplayed = false;
                DashedLine = true;
                break;
            case DisplayFields.Irr1_340nm:
                Descriptor = Translation.GetTranslation("Irr1 340 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr1_420nm:
                Descriptor = Translation.GetTranslation("Irr1 420 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr1_300_400nm:
                Descriptor = Translation.GetTranslation("Irr1 300-400 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr1_Lux:
                Descriptor = Translation.GetTranslation("Irr1 Lux");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr2_340nm:
                Descriptor = Translation.GetTranslation("Irr2 340 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr2_420nm:
                Descriptor = Translation.GetTranslation("Irr2 420 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr2_300_400nm:
                Descriptor = Translation.GetTranslation("Irr2 300-400 nm");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            case DisplayFields.Irr2_Lux:
                Descriptor = Translation.GetTranslation("Irr2 Lux");
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = true;
                DashedLine = false;
                break;
            // Reached for TestTime and Unknown too. The graph routines skip TestTime before
            // calling, so only other unmapped fields give the unsupported-field error.
            default:
                Descriptor = "UNKNOWN";
                Axis = GraphYAxisIDType.GraphYAxisID_AUX;
                InitiallyDisplayed = false;
                DashedLine = false;
                ReturnValue = false;
                break;
        }

        return ReturnValue;
    }

    /// <summary>
    /// Xenotest counterpart of AddCIFieldToForwardInfoToSet. It appends to the two parallel arrays
    /// only when the header is mapped. Callers ignore the result, and unmapped headers simply
    /// produce no column.
    /// </summary>
    private static bool AddXenotestFieldToForwardInfoToSet(string AXFTFITS_OrigHeaderID, int AXFTFITS_OffsInDataCompSet, ref FieldToForwardInfoType[] AXFTFITS_FieldToForwardInfoSet, ref DisplayFields[] AXFTFITS_FieldToForwardNameSet)
    {
        bool ReturnValue = false;

        DisplayFields FieldSchemaName;
        Boolean FieldRequiresNumericFilter;
        if (GetXenotestFieldToForwardInfo(AXFTFITS_OrigHeaderID, out FieldSchemaName, out FieldRequiresNumericFilter))
        {
            try
            {
                Array.Resize<FieldToForwardInfoType>(ref AXFTFITS_FieldToForwardInfoSet, AXFTFITS_FieldToForwardInfoSet.Length + 1);
                Array.Resize<DisplayFields>(ref AXFTFITS_FieldToForwardNameSet, AXFTFITS_FieldToForwardNameSet.Length + 1);
                // Both arrays grew by one, so the last index addresses the new field in each.
                int Indx = AXFTFITS_FieldToForwardInfoSet.Length - 1;
                AXFTFITS_FieldToForwardInfoSet[Indx].FieldOrigHeaderID = AXFTFITS_OrigHeaderID;
                AXFTFITS_FieldToForwardInfoSet[Indx].FieldOffsInDataCompSet = AXFTFITS_OffsInDataCompSet;
                AXFTFITS_FieldToForwardInfoSet[Indx].FieldRequiresNumericFilter = FieldRequiresNumericFilter;
                AXFTFITS_FieldToForwardNameSet[Indx] = FieldSchemaName;
                ReturnValue = true;
            }
            catch (Exception TheException)
            {
                DebugOutput.WriteLineIndented($".Add Xenotest field info to field-to-forward set -> ALLOCATION FAILURE..." + TheException.Message);
            }
        }

        return ReturnValue;
    }

    /// <summary>
    /// Maps one Xenotest header name to the DisplayFields member it is written as. The match is
    /// exact and case-sensitive, and any name not listed returns false with Unknown.
    /// </summary>
    private static bool GetXenotestFieldToForwardInfo(
        string GXFTFI_HeaderFieldID,
        out DisplayFields GXFTFI_FieldSchemaName,
        out Boolean GXFTFI_FieldRequiresNumericFilter
    )
    {
        bool ReturnValue = true;

        #region Setup schemaname and numericfilter info and filter out fields we're not interested in
        switch (GXFTFI_HeaderFieldID)
        {
            // An empty header name maps to TestTime.
            case "":
                GXFTFI_FieldSchemaName = DisplayFields.TestTime;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "CHT":
                GXFTFI_FieldSchemaName = DisplayFields.CHT;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "BPT":
                GXFTFI_FieldSchemaName = DisplayFields.BPT;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "BST":
                GXFTFI_FieldSchemaName = DisplayFields.BST;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "r.H.":
                GXFTFI_FieldSchemaName = DisplayFields.RH;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Irr":
                GXFTFI_FieldSchemaName = DisplayFields.Irr;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "340 nm":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_340nm;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "420 nm":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_420nm;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "300-400 nm":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_300_400nm;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "300-800 nm":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_300_800nm;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lux":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_Lux;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "kLux":
                GXFTFI_FieldSchemaName = DisplayFields.Irr_kLux;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Flap":
                GXFTFI_FieldSchemaName = DisplayFields.Flap;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            // Xenotest names map onto the CI control members: "Heater" to HeaterControl,
            // "Humidifier" to RHControl and "Lamp" to LampPower.
            case "Heater":
                GXFTFI_FieldSchemaName = DisplayFields.HeaterControl;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Humidifier":
                GXFTFI_FieldSchemaName = DisplayFields.RHControl;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Lamp":
                GXFTFI_FieldSchemaName = DisplayFields.LampPower;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Fanspeed":
                GXFTFI_FieldSchemaName = DisplayFields.FanSpeed;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Fan control":
                GXFTFI_FieldSchemaName = DisplayFields.FanControl;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "34 Left":
                GXFTFI_FieldSchemaName = DisplayFields.Irr34Left;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "34 Center":
                GXFTFI_FieldSchemaName = DisplayFields.Irr34Center;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "34 Right":
                GXFTFI_FieldSchemaName = DisplayFields.Irr34Right;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "42 Left":
                GXFTFI_FieldSchemaName = DisplayFields.Irr42Left;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "BST static":
                GXFTFI_FieldSchemaName = DisplayFields.BSTStatic;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Cooling unit":
                GXFTFI_FieldSchemaName = DisplayFields.CoolingUnit;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            case "Water temp.":
                GXFTFI_FieldSchemaName = DisplayFields.WaterTemp;
                GXFTFI_FieldRequiresNumericFilter = true;
                break;
            default:
                GXFTFI_FieldSchemaName = DisplayFields.Unknown;
                GXFTFI_FieldRequiresNumericFilter = false;
                ReturnValue = false;
                break;
        }
        #endregion

        return ReturnValue;
    }

    /// <summary>
    /// Flattens a Xenotest export. It locates the column header by regex anywhere in the file,
    /// records which optional columns it names, and builds a matching per-line regex. Each matching
    /// data line becomes cumulative test hours plus the selected readings, with decimal commas
    /// turned into points, and a schema declaring TESTTIME and each field follows. Unlike the other
    /// builders it throws on read, write and date-parse errors, and it returns true without
    /// clearing the error text.
    /// </summary>
    private static bool BuildXenotestFlatDataFile(string SourceDataFileFQP, string TargetFlatFileFQP, string TargetFlatFileSchemaINIFQP, out DisplayFields[] FlatFileFieldNameSet, out string ErrorText)
    {
        ErrorText = "<Undefined>";
        FlatFileFieldNameSet = Array.CreateInstance(typeof(DisplayFields), 0) as DisplayFields[];

        FieldToForwardInfoType[] FieldToForwardInfoSet = Array.CreateInstance(typeof(FieldToForwardInfoType), 0) as FieldToForwardInfoType[];

        string file_content = "";
        // No exception handling surrounds the reads and writes, so a missing file or a write
        // failure propagates to the caller.
        using (StreamReader sr = new StreamReader(SourceDataFileFQP))
        {
            // Carriage returns are removed so that "\n" alone ends lines in both regexes.
            file_content = sr.ReadToEnd().Replace("\r", "");
        }

        // Named groups capture which panel and irradiance column names the file uses and which
        // optional columns are present; an optional group that did not match yields an empty
        // string.
        string source_file_hdr_search_regex =
            @"Date;Time;Phase nr;Water;Phase value;Phase type;CHT;(?<panel>(BPT|BST));r\.H\.;(?<irr>(Irr|340 nm|420 nm|300-400 nm|300-800 nm|Lux));Flap;Heater;Humidifier;Lamp;Fanspeed;Fan control(?:;(?<irr34left>34 Left))?(?:;(?<irr34center>34 Center))?(?:;(?<irr34right>34 Right))?(?:;(?<irr42left>42 Left))?(?:;(?<opt>(BST static|Cooling unit|Water temp\.)))?(?:;(?<messages>Messages))?,*\n";
        Regex source_file_hdr_search = new Regex(source_file_hdr_search_regex, RegexOptions.CultureInvariant);

        // strip out starting lines of data before table header
        Match header_match = source_file_hdr_search.Match(file_content);
        // Shows a message box to the user as well as returning false with the error text.
        if (!header_match.Success)
        {
            ErrorText = "Unable to find header line in: " + SourceDataFileFQP;
            MessageBox.Show(ErrorText);
            return false;
        }

        string panel = header_match.Groups["panel"].Value;
        string irr = header_match.Groups["irr"].Value;
        string irr34left = header_match.Groups["irr34left"].Value;
        string irr34center = header_match.Groups["irr34center"].Value;
        string irr34right = header_match.Groups["irr34right"].Value;
        string irr42left = header_match.Groups["irr42left"].Value;
        string opt = header_match.Groups["opt"].Value;
        string messages = header_match.Groups["messages"].Value;

        // Everything up to and including the header line is removed, so the data regex sees only
        // lines after the header.
        file_content = file_content.Remove(0, header_match.Index + header_match.Length);

        //   Fixed fields
        AddXenotestFieldToForwardInfoToSet("CHT", 6, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet(panel, 7, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("r.H.", 8, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet(irr, 9, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Flap", 10, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Heater", 11, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Humidifier", 12, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Lamp", 13, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Fanspeed", 14, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);
        AddXenotestFieldToForwardInfoToSet("Fan control", 15, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet);

        //   Optional fields (present on some machines only)
        int next_offs = 16;
        // Optional fields are appended in header order, and the data regex and output lines below
        // follow that same order.
        if (irr34left != "") { AddXenotestFieldToForwardInfoToSet(irr34left, next_offs++, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet); }
        if (irr34center != "") { AddXenotestFieldToForwardInfoToSet(irr34center, next_offs++, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet); }
        if (irr34right != "") { AddXenotestFieldToForwardInfoToSet(irr34right, next_offs++, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet); }
        if (irr42left != "") { AddXenotestFieldToForwardInfoToSet(irr42left, next_offs++, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet); }
        if (opt != "") { AddXenotestFieldToForwardInfoToSet(opt, next_offs++, ref FieldToForwardInfoSet, ref FlatFileFieldNameSet); }

        //   Data line pattern
        string DataFileLineCheckRegEx =
            @"(?<date>[^;]+);(?<time>[^;]+);[^;]*;[^;]*;[^;]*;[^;]*;(?<cht>[^;]+);(?<panel>[^;]+);(?<rh>[^;]+);(?<irr>[^;]+);(?<flap>[^;]+);(?<heater>[^;]+);(?<humidifier>[^;]+);(?<lamp>[^;]+);(?<fanspeed>[^;]+);(?<fancontrol>[^;\n]+)";

        // Each optional column present in the header adds one required field to the data pattern,
        // in the same order as in the header.
        if (irr34left != "")
        {
            DataFileLineCheckRegEx += ";(?<irr34left>[^;\n]+)";
        }
        if (irr34center != "")
        {
            DataFileLineCheckRegEx += ";(?<irr34center>[^;\n]+)";
        }
        if (irr34right != "")
        {
            DataFileLineCheckRegEx += ";(?<irr34right>[^;\n]+)";
        }
        if (irr42left != "")
        {
            DataFileLineCheckRegEx += ";(?<irr42left>[^;\n]+)";
        }
        if (opt != "")
        {
            DataFileLineCheckRegEx += ";(?<opt>[^;\n]+)";
        }
        // When the header has a Messages column, a message field is allowed but not required.
        if (messages != "")
        {
            DataFileLineCheckRegEx += @"(;(?<messages>[^;\n]+)|)";
        }
        // Each match must end at a newline, so a final line without one is not matched.
        DataFileLineCheckRegEx += "\n";


        using (StreamWriter sw = new StreamWriter(TargetFlatFileFQP))
        {
            //  Write target file header line
            string NewFileHeaderLineStr = _DataFileTools_CI_TESTTIME;
            // Header: TESTTIME, then the DisplayFields names in forwarding order; for example,
            // "TESTTIME;CHT;BPT;RH;Irr;...".
            foreach (DisplayFields Header in FlatFileFieldNameSet)
            {
                NewFileHeaderLineStr += ";" + Header.ToString();
            }
            sw.WriteLine(NewFileHeaderLineStr);

            Regex data_file_line_check = new Regex(DataFileLineCheckRegEx, RegexOptions.Compiled | RegexOptions.CultureInvariant);
            double test_time_hours = 0;
            DateTime prev_record = DateTime.Now;
            DateTime this_record = prev_record;
            TimeSpan last_diff = TimeSpan.Zero;
            TimeSpan this_diff = last_diff;
            bool all_readings_zero = false;
            bool isFirstRecord = true;
            // Lines that do not fit the pattern are skipped silently; there is no diagnostics log
            // here.
            MatchCollection chk_matches = data_file_line_check.Matches(file_content);
            foreach (Match line_match in chk_matches)
            {
                // ParseExact throws FormatException for a date or time in any other layout, and
                // that stops the build.
                this_record = DateTime.ParseExact(line_match.Groups["date"].Value + " " + line_match.Groups["time"].Value,
                    "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture);
                // The first record is compared with itself, so its gap is zero and test time
                // starts at 0.
                if (isFirstRecord)
                    prev_record = this_record;

                // prev_record is moved to this record at the end of each pass, so this is the gap
                // to the previous line, not to the start.
                this_diff = this_record.Subtract(prev_record);
                if ((this_diff != last_diff) || isFirstRecord)
                {
                    if (line_match.Groups["cht"].Value.Trim() == "0,0" && line_match.Groups["panel"].Value.Trim() == "0,0" &&
                        line_match.Groups["rh"].Value.Trim() == "0,0" && line_match.Groups["irr"].Value.Trim() == "0,0" &&
                        line_match.Groups["flap"].Value.Trim() == "0" && line_match.Groups["heater"].Value.Trim() == "0" &&
                        line_match.Groups["humidifier"].Value.Trim() == "0" && line_match.Groups["lamp"].Value.Trim() == "0,0" &&
                        line_match.Groups["fanspeed"].Value.Trim() == "0" && line_match.Groups["fancontrol"].Value.Trim() == "0,0")
                    {
                        all_readings_zero = true;
                    }
                }
                // Test time is the running sum of gaps; for example, records six minutes apart
                // give 0, 0.1 and 0.2 hours.
                test_time_hours += this_diff.TotalHours;

                // The test time uses the current culture's default formatting, so any decimal
                // comma in it is also turned into a point by the replacement when the line is
                // written.
                string NewFileDataLineStr = test_time_hours + ";" + line_match.Groups["cht"].Value.Trim()
                    + ";" + line_match.Groups["panel"].Value.Trim() + ";" + line_match.Groups["rh"].Value.Trim()
                    + ";" + line_match.Groups["irr"].Value.Trim() + ";" + line_match.Groups["flap"].Value.Trim()
                    + ";" + line_match.Groups["heater"].Value.Trim() + ";" + line_match.Groups["humidifier"].Value.Trim()
                    + ";" + line_match.Groups["lamp"].Value.Trim() + ";" + line_match.Groups["fanspeed"].Value.Trim()
                    + ";" + line_match.Groups["fancontrol"].Value.Trim();

                if (irr34left != "")
                {
                    NewFileDataLineStr += ";" + line_match.Groups["irr34left"].Value.Trim();
                }
                if (irr34center != "")
                {
                    NewFileDataLineStr += ";" + line_match.Groups["irr34center"].Value.Trim();
                }
                if (irr34right != "")
                {
                    NewFileDataLineStr += ";" + line_match.Groups["irr34right"].Value.Trim();
                }
                if (irr42left != "")
                {
                    NewFileDataLineStr += ";" + line_match.Groups["irr42left"].Value.Trim();
                }
                if (opt != "")
                {
                    // For the cooling unit, "ON" is written as 100 and "OFF" as 0 so the column
                    // stays numeric; any other value passes through unchanged.
                    if (opt == "Cooling unit")
                    {
                        if (line_match.Groups["opt"].Value.Trim() == "ON")
                        {
                            NewFileDataLineStr += ";100";
                        }
                        else if (line_match.Groups["opt"].Value.Trim() == "OFF")
                        {
                            NewFileDataLineStr += ";0";
                        }
                        else
                        {
                            NewFileDataLineStr += ";" + line_match.Groups["opt"].Value.Trim();
                        }
                    }
                    else
                    {
                        NewFileDataLineStr += ";" + line_match.Groups["opt"].Value.Trim();
                    }
                }
                // Every comma on the line becomes a point, turning decimal commas into points in
                // every value.
                sw.WriteLine(NewFileDataLineStr.Replace(",", "."));
                prev_record = this_record;
                last_diff = this_diff;

                if (isFirstRecord)
                    isFirstRecord = false;

                if (all_readings_zero)
                    all_readings_zero = false;
            }
        }

        //   Create target data file SCHEMA.INI file
        using (StreamWriter sw = new StreamWriter(TargetFlatFileSchemaINIFQP))
        {
            // This schema is written directly rather than from the shared base set, and its
            // columns start at Col1 with TESTTIME.
            sw.WriteLine("Format=Delimited(" + _DataFileTools_SchemaINIFileDelim + ")");
            sw.WriteLine("CharacterSet=ANSI");
            sw.WriteLine("ColNameHeader=True");
            sw.WriteLine("MaxScanRows=0");
            sw.WriteLine("DecimalSymbol=.");
            sw.WriteLine("Col1=" + _DataFileTools_CI_TESTTIME + "   Single"); // start time column

            string result = "";
            int offs = 0;
            int col_num = 2;
            // Both arrays grow together, so the two limits are equal; each field becomes the next
            // Col line, Single when numeric and Text otherwise.
            while ((offs < FlatFileFieldNameSet.Length) && (offs < FieldToForwardInfoSet.Length))
            {
                result = "Col" + col_num + "=" + FlatFileFieldNameSet[offs] + "   ";
                if (FieldToForwardInfoSet[offs].FieldRequiresNumericFilter)
                {
                    result += "Single";
                }
                else
                {
                    result += "Text";
                }
                sw.WriteLine(result);
                offs++;
                col_num++;
            }
        }
        // The error text still reads "<Undefined>" here, so callers must rely on the returned
        // bool, as GraphDataFile_Xenotest does.
        return true;
    }
}
