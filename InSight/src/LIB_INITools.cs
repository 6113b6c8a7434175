/*
 * Reads and writes single key values in Windows INI files through the kernel32 profile-string
 * functions. Each operation comes in three layers: a form using the app's INI path from
 * _InSight_Globals, a form taking a path that turns failure into an empty string or a message box,
 * and a core form returning success plus error text. The core forms clear the Win32 last error
 * before the call and read it right after, treating any nonzero code as failure.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

using System.IO;

internal static class LIB_INITools
{
  private const int ERROR_SUCCESS = 0;

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
  static extern long WritePrivateProfileString(string WPPS_Section, string WPPS_Key, string WPPS_Val, string WPPS_FilePath);

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
  static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

  [DllImport("kernel32")]
  static extern void SetLastError(int SLE_ErrorCode);

  public static string ReadINIKeyInfo(string Section, string Key)
  {
    // Returns an empty string when the path is unset or the file does not exist, so a missing file
    // reads the same as an empty value.
    if ((_InSight_Globals.InSight_AppINIFileFQP != null) && (_InSight_Globals.InSight_AppINIFileFQP != "") && (File.Exists(_InSight_Globals.InSight_AppINIFileFQP) == true))
    {
      return ReadINIKeyInfo(_InSight_Globals.InSight_AppINIFileFQP, Section, Key);
    }
    else
    {
      return "";
    }
  }

  public static string ReadINIKeyInfo(string INIFileFQP, string Section, string Key)
  {
    string RetVal;
    string ErrorText;

    ReadINIKeyInfo(INIFileFQP, Section, Key, out RetVal, out ErrorText);

    if (ErrorText != "")
    {
      DebugOutput.ODSN(ErrorText);
      return "";
    }
    else
    {
      return RetVal;
    }
  }

  public static bool ReadINIKeyInfo(string RINIKI_INIFileFQP, string RINIKI_INIFileSEC, string RINIKI_INIFileKEY, out string RINIKI_INIFileVAL, out string RINIKI_ErrorText) //47S:
  {
    // The same size is passed as nSize, so the API limits the value it copies to this buffer.
    const int INI_MAXBUFSIZE = 1024;

    StringBuilder RINIKI_LocalBuf = new StringBuilder(INI_MAXBUFSIZE);
    int RINIKI_Win32ErrorCode;

    RINIKI_ErrorText = "<Undefined>";
    RINIKI_INIFileVAL = "";

    // Cleared first so that a code left by an earlier call is not taken as a failure of this one;
    // SetLastError = true on the import lets Marshal.GetLastWin32Error read the value.
    SetLastError(ERROR_SUCCESS);

    // The returned character count is not used; success is judged only from the last-error code.
    GetPrivateProfileString(RINIKI_INIFileSEC, RINIKI_INIFileKEY, "", RINIKI_LocalBuf, INI_MAXBUFSIZE, RINIKI_INIFileFQP);
    RINIKI_Win32ErrorCode = Marshal.GetLastWin32Error();
    if (RINIKI_Win32ErrorCode != ERROR_SUCCESS)
    {
      RINIKI_ErrorText = "Unable to read INI file info [Win32 Error Code=" + RINIKI_Win32ErrorCode + "]";
    }
    else
    {
      RINIKI_INIFileVAL = RINIKI_LocalBuf.ToString();
      RINIKI_ErrorText = "";
    }

    if (RINIKI_ErrorText == "")
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static void WriteINIKeyInfo(string Section, string Key, string Value)
  {
    // Unlike the reader, this checks only that the path is set, not that the file exists.
    if ((_InSight_Globals.InSight_AppINIFileFQP != null) && (_InSight_Globals.InSight_AppINIFileFQP != ""))
    {
      WriteINIKeyInfo(_InSight_Globals.InSight_AppINIFileFQP, Section, Key, Value);
    }
    else
    {
      MessageBox.Show("Error in WriteINIKeyInfo(string Section, string Key, string Value): Cannot access .ini file: \"" + _InSight_Globals.InSight_AppINIFileFQP + "\"");
    }
  }

  public static void WriteINIKeyInfo(string INIFileFQP, string Section, string Key, string Value)
  {
    string ErrorText;

    WriteINIKeyInfo(INIFileFQP, Section, Key, Value, out ErrorText);

    if (ErrorText != "")
    {
      MessageBox.Show(ErrorText);
    }
  }

  public static bool WriteINIKeyInfo(string WINIKI_INIFileFQP, string WINIKI_INIFileSEC, string WINIKI_INIFileKEY, string WINIKI_INIFileVAL, out string WINIKI_ErrorText) //47S:
  {
    int WINIKI_Win32ErrorCode;

    WINIKI_ErrorText = "<Undefined>";

    SetLastError(ERROR_SUCCESS);

    WritePrivateProfileString(WINIKI_INIFileSEC, WINIKI_INIFileKEY, WINIKI_INIFileVAL, WINIKI_INIFileFQP);
    WINIKI_Win32ErrorCode = Marshal.GetLastWin32Error();
    if (WINIKI_Win32ErrorCode != ERROR_SUCCESS)
    {
      WINIKI_ErrorText = "Unable to write INI file info [Win32 Error Code=" + WINIKI_Win32ErrorCode + "]";
    }
    else
    {
      WINIKI_ErrorText = "";
    }

    if (WINIKI_ErrorText == "")
    {
      return true;
    }
    else
    {
      return false;
    }
  }

}
