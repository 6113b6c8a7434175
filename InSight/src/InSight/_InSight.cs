using System;
using System.Windows.Forms;

using GrafTrac;

namespace InSight
{
  static class _InSight
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      string StartupErrorText = "<Undefined>";

      byte GrafTrac_MajorVersion;           //These GrafTrac version parts are currently unused here
      byte GrafTrac_MinorVersion;
      byte GrafTrac_Revision;
      string GrafTrac_VersionStage;
      string GrafTrac_VersionString;

      API.GrafTrac_GetGrafTracVersionInfo(out GrafTrac_MajorVersion, out GrafTrac_MinorVersion, out GrafTrac_Revision, out GrafTrac_VersionStage, out GrafTrac_VersionString);
      DebugOutput.WriteLineIndented("Active GrafTrac Version..." + GrafTrac_VersionString);

      // On failure StartupErrorText keeps the text set by InitGlobals_InSight and is shown after
      // the branch.
      if (_InSight_Globals.InitGlobals_InSight(out StartupErrorText) == false)
      {
        //Do nothing here as the error message will be displayed when the application exits
      }
      else
      {
        // Globals and the palette are set up before the main window is created so the form can use
        // them.
        SRC_ColorPalatteTools.InitGlobals_ColorPalatteTools();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new FRM_InSightAppWin());

        // Cleared only after Application.Run returns, so the exit dialog appears only when startup
        // failed.
        StartupErrorText = "";              //To offset the above StartupErrorText = "<Undefined>" for exit below
      }

      // Display any errors...
      if (StartupErrorText != "")
      {
        LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, StartupErrorText);
      }
    }
  }
}
