/*
 * Checks that detecting a data file's content type looks at the file's first line as well as at
 * its column header. The same header and data row are written under two different first lines, and
 * only one of them is recognised.
 */
using System.IO;
using System.Text;
using Xunit;

public class DataFileContentTypeTests
{
    [Fact]
    public void CISeriesDetectionReadsTheMachineLine()
    {
        string FolderFQP = TestGlobals.NewTempFolder();
        string DataFileFQP = Path.Combine(FolderFQP, "log.csv");
        string HeaderAndRow = "Date;Time;Test Time (h);Test Dose (kJ/m²);ChT;Message;\r\n01.05.2012;10:00:00;0,00;0,0;38,0;;\r\n";
        string ErrorText;

        // Another machine's first line over a Ci-Series header line is no Ci-Series file.
        File.WriteAllText(DataFileFQP, "Xenotest Beta log\r\n" + HeaderAndRow, new UTF8Encoding(true));
        Assert.Equal(SRC_DataFileTools.DataFileContentType.FileContent_UNKNOWN, SRC_DataFileTools.GetDataFileContentType(DataFileFQP, out ErrorText));
        // An unrecognised file is a result, not an error, so the error text stays empty.
        Assert.Equal("", ErrorText);

        // Written with a UTF-8 byte order mark like the first case, so the type is found on a
        // first line that follows the mark.
        File.WriteAllText(DataFileFQP, "Ci3000 Weather-Ometer\r\n" + HeaderAndRow, new UTF8Encoding(true));
        Assert.Equal(SRC_DataFileTools.DataFileContentType.FileContent_CISeries_Legacy, SRC_DataFileTools.GetDataFileContentType(DataFileFQP, out ErrorText));
    }
}
