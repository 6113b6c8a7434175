using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;

static class _InSight_Globals
{
  public const string InSight_AppName = "Ci4400 Viewer";
  public const string InSight_AppOwner = "Contoso Instruments";
  public const string InSight_AppCopyright = "Copyright © 2012 Contoso Instruments";

  public const int InSight_MillisecondsPerSecond = 1000;

  public static string InSight_TempFilePath;
  public static string InSight_AppPath;
  public static string InSight_AppINIFileFQP;

  public static System.Drawing.Color InSight_Color_AtlasYellow = Color.FromArgb(254, 196, 35);       //Corporate yellow

  //==============================================================================

  public static bool InitGlobals_InSight(out string IGIS_ErrorText)
  {
    IGIS_ErrorText = "<Undefined>";

    // Settings live in a per-user folder named after the application under the roaming application
    // data folder.
    string SettingsFolderPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), InSight_AppName);

    InSight_AppINIFileFQP = Path.Combine(SettingsFolderPath, "WXView Reader.INI");

    LIB_FileTools.CreateDirectory(SettingsFolderPath);        //49002L Fixed permissions issue on ApplicationData path

    // An empty file is created with Unicode encoding so later profile writes store entries as
    // UTF-16 rather than ANSI.
    if (File.Exists(InSight_AppINIFileFQP) == false)
    {
      using (StreamWriter InSight_INIFileStreamWriter = new StreamWriter(InSight_AppINIFileFQP, false, Encoding.Unicode))
      {
        //Do nothing here since we're just creating the .ini file to establish a base INI file
      }
    }

    //--------------

    InSight_TempFilePath = Path.Combine(Path.GetTempPath(), InSight_AppName);
    LIB_FileTools.CreateDirectory(InSight_TempFilePath);                                  //49002D Fixed permissions issue here as well in this case for the Temp path

    // Translations are loaded from a folder beside the executable, so they must ship with it.
    InSight_AppPath = Path.GetDirectoryName(Application.ExecutablePath);

    InSight.Translation.SetupTranslation(Path.Combine(InSight_AppPath, "Translations"));

    IGIS_ErrorText = "";
    // Always true here; a failure would surface as an exception from the file or directory calls.
    return IGIS_ErrorText == "";
  }
}
