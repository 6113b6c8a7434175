/*
 * Runs the shared one-time start-up, then checks the temp folder, that English is loaded, and that
 * the main window builds with the app name and an icon.
 */
using System.IO;
using System.Linq;
using Xunit;

public class StartupTests
{
    [Fact]
    public void InitGlobalsAndMainWindowStart()
    {
        TestGlobals.Init();
        Assert.True(Directory.Exists(_InSight_Globals.InSight_TempFilePath));
        Assert.Contains("English", InSight.Translation.Languages.Cast<string>());

        using (InSight.FRM_InSightAppWin AppWin = new InSight.FRM_InSightAppWin())
        {
            Assert.StartsWith(_InSight_Globals.InSight_AppName, AppWin.Text);
            Assert.NotNull(AppWin.Icon);
        }
    }
}
