/*
 * Checks that the program's INI code writes and reads real files. Each test makes a fresh file in
 * its own random temp folder, drives either Translation.Language, the LIB_INITools read and write
 * helpers, or the data-source preparation in LIB_DBTools, and then inspects the raw bytes or lines
 * on disk. The language test changes the process-wide settings path and Translation's private
 * language field, and restores both in finally. The schema test depends on DBTools_GetDataSet
 * rewriting SCHEMA.INI before it queries.
 */
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;
using static GrafTrac.API;

/// <summary>
/// Settings and SCHEMA.INI files written and read through the program's own INI code, which calls
/// the kernel32 profile functions (on Linux the stand-in libkernel32.so beside the program).
/// </summary>
public class Kernel32ProfileStubTests
{
    /// <summary>
    /// Reflection handle on Translation's private static language field, which lets the test clear
    /// it after setting Language.
    /// </summary>
    private static readonly FieldInfo LanguageField =
        typeof(InSight.Translation).GetField("language", BindingFlags.NonPublic | BindingFlags.Static);

    // A settings file as InitGlobals_InSight creates it: empty but for the UTF-16 byte-order mark.
    private static string NewSettingsFile()
    {
        // Each call gets its own random folder, so no two tests share a settings file.
        string FileFQP = Path.Combine(TestGlobals.NewTempFolder(), "Settings.INI");
        using (new StreamWriter(FileFQP, false, Encoding.Unicode)) { }
        return FileFQP;
    }

    [Fact]
    public void ChosenLanguageIsReadBackFromUnicodeSettingsFile()
    {
        // Both values are global and tests run one at a time, so they are saved here and put back
        // in finally even when an assert throws.
        string SavedINIFileFQP = _InSight_Globals.InSight_AppINIFileFQP;
        object SavedLanguage = LanguageField.GetValue(null);
        try
        {
            string FileFQP = NewSettingsFile();
            _InSight_Globals.InSight_AppINIFileFQP = FileFQP;

            InSight.Translation.Language = "Deutsch";
            // With the field emptied, the read below returns Deutsch only if the setter wrote it
            // into the file.
            LanguageField.SetValue(null, "");

            Assert.Equal("Deutsch", InSight.Translation.Language);
            byte[] Bytes = File.ReadAllBytes(FileFQP);
            // More than two bytes proves a key was added, and FF FE first proves the write kept
            // the file UTF-16LE instead of rewriting it in another encoding.
            Assert.True(Bytes.Length > 2 && Bytes[0] == 0xFF && Bytes[1] == 0xFE, "settings file is no longer UTF-16LE");
            Assert.Contains("Language=Deutsch", File.ReadAllText(FileFQP, Encoding.Unicode));
        }
        finally
        {
            _InSight_Globals.InSight_AppINIFileFQP = SavedINIFileFQP;
            LanguageField.SetValue(null, SavedLanguage);
        }
    }

    [Fact]
    public void PaletteChoiceIsStoredAndMissingKeyReadsAsNotFound()
    {
        string FileFQP = NewSettingsFile();
        string Value, ErrorText;

        Assert.True(LIB_INITools.WriteINIKeyInfo(FileFQP, "ColorPalatteFiles", "FileContent_Xenotest", "RedGreenBlue.COL", out ErrorText), ErrorText);
        Assert.True(LIB_INITools.ReadINIKeyInfo(FileFQP, "ColorPalatteFiles", "FileContent_Xenotest", out Value, out ErrorText), ErrorText);
        Assert.Equal("RedGreenBlue.COL", Value);

        // An absent key must give false, a non-empty ErrorText and an empty Value rather than
        // null.
        Assert.False(LIB_INITools.ReadINIKeyInfo(FileFQP, "ColorPalatteFiles", "FileContent_Missing", out Value, out ErrorText));
        Assert.False(string.IsNullOrEmpty(ErrorText));
        Assert.Equal("", Value);
    }

    [Fact]
    public void SchemaIniSectionIsReplacedWithSchemaSourceLines()
    {
        string FolderFQP = TestGlobals.NewTempFolder();
        string DataFileFQP = Path.Combine(FolderFQP, "data.csv");
        string SchemaSrcFQP = Path.Combine(FolderFQP, "data.SRC");
        string SchemaINIFQP = Path.Combine(FolderFQP, "SCHEMA.INI");
        File.WriteAllText(DataFileFQP, "2024-01-02 03:04:05;1.5\r\n");
        // The source has runs of spaces inside Col1 and a blank line before Col2; the expected
        // lines below keep the spaces and drop the blank line.
        File.WriteAllText(SchemaSrcFQP, "ColNameHeader=False\r\nFormat=Delimited(;)\r\nCol1=S3T_DATE     DateTime\r\n\r\nCol2=VALUE Double\r\n");
        // The stale Col9 under [data.csv] must disappear, while [other.csv] and its key must
        // survive.
        File.WriteAllText(SchemaINIFQP, "[data.csv]\r\nCol9=OLD Text\r\n[other.csv]\r\nFormat=CSVDelimited\r\n");

        DBToolsDataSourceAddressInfoType Address;
        string ErrorText;
        Assert.True(LIB_DBTools.DBTools_BuildDataSourceAddress_DELIMTEXTFILE(DataFileFQP, SchemaSrcFQP, 0, 0, out Address, out ErrorText), ErrorText);

        uint PreSkip, Skip;
        DataSet Data = null;
        // Only the SCHEMA.INI written before connecting is checked; the query itself may fail.
        LIB_DBTools.DBTools_GetDataSet(Address, "", "", "", 0, out PreSkip, out Skip, ref Data, out ErrorText);
        // A message naming the preparation step would mean SCHEMA.INI itself was not written.
        Assert.False(ErrorText.Contains("Prep data source"), ErrorText);

        string[] Lines = File.ReadAllLines(SchemaINIFQP);
        // IndexOf matches whole lines, so a header with extra spaces counts as missing.
        int DataSection = System.Array.IndexOf(Lines, "[data.csv]");
        int OtherSection = System.Array.IndexOf(Lines, "[other.csv]");
        Assert.True(DataSection >= 0, "no [data.csv] section");
        Assert.True(OtherSection >= 0, "[other.csv] section lost");
        Assert.Equal("Format=CSVDelimited", Lines[OtherSection + 1]);
        Assert.DoesNotContain("Col9=OLD Text", Lines);

        string[] Expected = { "ColNameHeader=False", "Format=Delimited(;)", "Col1=S3T_DATE     DateTime", "Col2=VALUE Double" };
        for (int I = 0; I < Expected.Length; I++)
        {
            // The source lines must follow the header directly and in order; for example
            // Col2=VALUE Double is at DataSection + 4 only if the blank line was dropped.
            Assert.Equal(Expected[I], Lines[DataSection + 1 + I]);
        }
    }
}
