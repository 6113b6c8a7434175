/*
 * Reads small generated text files through LIB_DBTools and checks the DataTable it returns.
 * NewDelimFile writes a semicolon-delimited file and its schema source and builds an address. Get
 * runs DBTools_GetDataSet and returns the first table. The tests cover column types and values,
 * thinning by a target count, framing by start and count, fixed-width records with different line
 * ends, and error text. Every file lives in its own temp folder, so tests share no files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static GrafTrac.API;

/// <summary>
/// Text files read through the program's LIB_DBTools, which writes SCHEMA.INI (through the kernel32
/// stand-in) and queries the file with the ODBC text driver stand-in (stubs/odbc-text), registered
/// by the odbcinst.ini beside the program: run with ODBCSYSINI set to that folder.
/// </summary>
public class OdbcTextDriverTests
{
    /// <summary>
    /// Schema-source lines: the empty string becomes a blank line, and the Col names repeat the
    /// header row's names.
    /// </summary>
    private static readonly string[] DelimSchema =
    {
        "Format=Delimited(;)", "CharacterSet=ANSI", "ColNameHeader=True", "MaxScanRows=0", "DecimalSymbol=.", "",
        "Col1=S3T_DATE     DateTime", "Col2=S3T_TIME     DateTime", "Col3=TESTTIME  Single",
        "Col4=T01   Single", "Col5=T02   Single", "Col6=REFTAG   Text",
    };

    // Ten rows: row N has TESTTIME N.5 and REFTAG TAGN; T02 is empty in row 1.
    private static DBToolsDataSourceAddressInfoType NewDelimFile(string FileName = "data.csv", bool Write = true)
    {
        string FolderFQP = TestGlobals.NewTempFolder();
        string DataFQP = Path.Combine(FolderFQP, FileName), SchemaFQP = Path.Combine(FolderFQP, "data.SRC");
        var Lines = new List<string> { "S3T_DATE;S3T_TIME;TESTTIME;T01;T02;REFTAG" };
        // Row index 0 to 9 gives day 01 to 10, seconds 10 to 19 and TESTTIME 0.5 to 9.5.
        for (int Row = 0; Row < 10; Row++)
            Lines.Add($"{Row + 1:00}.05.2012;13:45:{Row + 10};{Row}.5;41.25;{(Row == 1 ? "" : "40.0")};TAG{Row}");
        // With Write false only the schema source exists, yet building the address must still
        // succeed; the missing-file test relies on this.
        if (Write) File.WriteAllText(DataFQP, string.Join("\r\n", Lines) + "\r\n");
        File.WriteAllLines(SchemaFQP, DelimSchema);
        DBToolsDataSourceAddressInfoType Address;
        string ErrorText;
        Assert.True(LIB_DBTools.DBTools_BuildDataSourceAddress_DELIMTEXTFILE(DataFQP, SchemaFQP, 0, 0, out Address, out ErrorText), ErrorText);
        return Address;
    }

    /// <summary>
    /// Fails the test on a false result, shows ErrorText, drops PreSkip and returns the first
    /// table; an empty Fields selects every column.
    /// </summary>
    private static DataTable Get(DBToolsDataSourceAddressInfoType Address, string Fields, uint Target, out uint Skip,
                                 bool Framed = false, uint Start = 0, uint Count = 0)
    {
        DataSet Data = null;
        uint PreSkip;
        string ErrorText;
        Assert.True(LIB_DBTools.DBTools_GetDataSet(Address, Fields, "", "", Target, out PreSkip, out Skip, ref Data, out ErrorText, Framed, Start, Count), ErrorText);
        return Data.Tables[0];
    }

    /// <summary>
    /// Values stay boxed, so comparisons also check the type: 0.5f does not equal 0.5.
    /// </summary>
    private static object[] Column(DataTable Table, string Name) => Table.Rows.Cast<DataRow>().Select(Row => Row[Name]).ToArray();

    [Fact]
    public void DelimitedFileGivesTypedValuesAndNullForEmpty()
    {
        uint Skip;
        DataTable Table = Get(NewDelimFile(), "", 0, out Skip);

        // Target 0 reports Skip 1, meaning every row is read.
        Assert.Equal(1U, Skip);
        Assert.Equal(10, Table.Rows.Count);
        Assert.Equal(new[] { typeof(DateTime), typeof(DateTime), typeof(float), typeof(float), typeof(float), typeof(string) },
                     Table.Columns.Cast<DataColumn>().Select(Col => Col.DataType));
        // The date column carries midnight, and the time-only column carries the time of day on a
        // fixed base day.
        Assert.Equal(new object[] { new DateTime(2012, 5, 1), new DateTime(1899, 12, 30, 13, 45, 10), 0.5f, 41.25f, 40f, "TAG0" },
                     Table.Rows[0].ItemArray);
        // An empty field in a typed column comes back as DBNull, not zero.
        Assert.Equal(DBNull.Value, Table.Rows[1]["T02"]);
        Assert.Equal(9.5f, Table.Rows[9]["TESTTIME"]);
    }

    [Fact]
    public void DelimitedFileIsThinnedByTargetCountAndFramedByStartCount()
    {
        DBToolsDataSourceAddressInfoType Address = NewDelimFile();
        uint Skip;

        DataTable Thinned = Get(Address, "", 3, out Skip);
        // With ten rows and Skip 3, rows 0, 3, 6 and 9 remain, which is four values.
        Assert.Equal(3U, Skip);
        Assert.Equal(new object[] { 0.5f, 3.5f, 6.5f, 9.5f }, Column(Thinned, "TESTTIME"));

        // Start 2 and Count 3 give rows 2 to 4; the brackets around REFTAG still yield a column
        // named REFTAG, and the columns keep the listed order.
        DataTable Framed = Get(Address, "TESTTIME, [REFTAG]", 0, out Skip, true, 2, 3);
        Assert.Equal(new[] { "TESTTIME", "REFTAG" }, Framed.Columns.Cast<DataColumn>().Select(Col => Col.ColumnName));
        Assert.Equal(new object[] { 2.5f, 3.5f, 4.5f }, Column(Framed, "TESTTIME"));
        Assert.Equal(new object[] { "TAG2", "TAG3", "TAG4" }, Column(Framed, "REFTAG"));
    }

    [Fact]
    public void FixedWidthFileGivesValuesAndRecordCount()
    {
        string FolderFQP = TestGlobals.NewTempFolder();
        string SchemaFQP = Path.Combine(FolderFQP, "fixed.SRC");
        File.WriteAllLines(SchemaFQP, new[] { "Format=FixedLength", "ColNameHeader=False", "Col1=TESTTIME Single Width 8", "Col2=T1 Double Width 8", "Col3=NAME Char Width 6" });
        // The widths are 8 + 8 + 6 = 22 characters; trailing spaces are trimmed from NAME, and '
        // 1234567' parses as a Double.
        string Records = "     0.5   41.25ABC   \n     1.5      -2DEFGHI\n     2.5 1234567XY    \n";

        // 22 bytes of fields and CRLF: 24-byte records. Then LF alone (23 bytes) after a 3-byte UTF-8 BOM.
        var Files = new[] { ("crlf.txt", Records.Replace("\n", "\r\n"), 24, 0), ("lf.txt", "\uFEFF" + Records, 23, 3) };
        foreach (var (Name, Text, RecordSize, NonRecordBytes) in Files)
        {
            File.WriteAllText(Path.Combine(FolderFQP, Name), Text);
            DBToolsDataSourceAddressInfoType Address;
            string ErrorText;
            uint Skip, RecCount;
            Assert.True(LIB_DBTools.DBTools_BuildDataSourceAddress_FIXEDTEXTFILE(Path.Combine(FolderFQP, Name), SchemaFQP, RecordSize, NonRecordBytes, out Address, out ErrorText), ErrorText);

            DataTable Table = Get(Address, "", 0, out Skip);
            Assert.Equal(new object[] { 0.5f, 1.5f, 2.5f }, Column(Table, "TESTTIME"));
            Assert.Equal(new object[] { 41.25, -2.0, 1234567.0 }, Column(Table, "T1"));
            Assert.Equal(new object[] { "ABC", "DEFGHI", "XY" }, Column(Table, "NAME"));

            // crlf.txt is 3 × 24 = 72 bytes and lf.txt is 3 + 3 × 23 = 72 bytes; both must count 3
            // records.
            Assert.True(LIB_DBTools.DBTools_GetRecCount(Address, out RecCount, out ErrorText), ErrorText);
            Assert.Equal(3U, RecCount);
        }
    }

    [Fact]
    public void MissingFileOrColumnGivesErrorTextAndNoDataSet()
    {
        // The first case points at a file that was never written, and the second asks for a column
        // NOPE that the schema lacks.
        var Cases = new[] { (NewDelimFile("missing.csv", false), "", "missing.csv"), (NewDelimFile(), "TESTTIME, NOPE", "NOPE") };
        foreach (var (Address, Fields, Named) in Cases)
        {
            DataSet Data = null;
            uint PreSkip, Skip;
            string ErrorText;
            Assert.False(LIB_DBTools.DBTools_GetDataSet(Address, Fields, "", "", 0, out PreSkip, out Skip, ref Data, out ErrorText));
            // On failure Data stays null rather than holding a partial set, and ErrorText names
            // the missing file or column.
            Assert.Null(Data);
            Assert.Contains(Named, ErrorText);
        }
    }
}
