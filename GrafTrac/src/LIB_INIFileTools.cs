using System.Runtime.InteropServices;

/// <summary>
/// The Win32 profile call that LIB_DBTools uses to write SCHEMA.INI sections; a null key removes
/// the whole section.
/// </summary>
internal static class LIB_INIFileTools
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool WritePrivateProfileString(string WPPS_Section, string WPPS_Key, string WPPS_Val, string WPPS_FilePath);
}
