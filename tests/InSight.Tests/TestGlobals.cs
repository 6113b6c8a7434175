using System.IO;
using Xunit;

// The program keeps its state in static classes and windows: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program's start-up once a test run (Translations is looked for beside the running
/// program, here the test host, so the build's copy is put there first) (a second InitGlobals_InSight would load the
/// translations again and stop on the duplicate-language message box), then points the settings
/// file at a fresh temp copy so that tests leave the user's settings alone.
/// </summary>
internal static class TestGlobals
{
    private static bool InitDone;

    public static void Init()
    {
        if (!InitDone)
        {
            string HostTranslationsFQD = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Translations");
            Directory.CreateDirectory(HostTranslationsFQD);
            foreach (string TranslationFQP in Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Translations")))
            {
                File.Copy(TranslationFQP, Path.Combine(HostTranslationsFQD, Path.GetFileName(TranslationFQP)), true);
            }
            string ErrorText;
            Assert.True(_InSight_Globals.InitGlobals_InSight(out ErrorText), ErrorText);
            SRC_ColorPalatteTools.InitGlobals_ColorPalatteTools();
            string TestINIFileFQP = Path.Combine(Path.GetTempPath(), "InSight.Tests.INI");
            File.WriteAllBytes(TestINIFileFQP, new byte[] { 0xFF, 0xFE });
            _InSight_Globals.InSight_AppINIFileFQP = TestINIFileFQP;
            InitDone = true;
        }
    }

    public static string NewTempFolder()
    {
        string FolderFQP = Path.Combine(Path.GetTempPath(), "InSight.Tests", Path.GetRandomFileName());
        Directory.CreateDirectory(FolderFQP);
        return FolderFQP;
    }
}
