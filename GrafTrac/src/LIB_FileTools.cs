/*
 * Wraps file reading, file writing, size lookup and folder creation. Every method except folder
 * creation catches exceptions, returns a bool for success and puts the exception message in an out
 * string. Reading first runs the private validator, which only accepts an existing, empty array as
 * the target.
 */
using System;
using System.IO;

internal static class LIB_FileTools
{
    /// <summary>
    /// Only a non-null, zero-length array passes. An empty error text doubles as the success
    /// result.
    /// </summary>
    private static bool IsValidTargetStringArray(
        string[] IVTSA_StringArrayToCheck,
        out string IVTSA_InvalidTargetStringArrayErrTxt
    )
    {
        if (IVTSA_StringArrayToCheck == null)
        {
            IVTSA_InvalidTargetStringArrayErrTxt = "Uninitialized target string array";
        }
        else if (IVTSA_StringArrayToCheck.Length != 0)
        {
            IVTSA_InvalidTargetStringArrayErrTxt = "Non-empty target string array";
        }
        else
        {
            IVTSA_InvalidTargetStringArrayErrTxt = "";
        }

        return IVTSA_InvalidTargetStringArrayErrTxt == "";
    }

    public static bool ReadTextFileLines(
        string RTFL_TextFileFQP,
        ref string[] RTFL_TextFileLines,
        out string RTFL_ErrorText
    )
    {
        RTFL_ErrorText = "<Undefined>";
        string VTSA_ErrorText;

        // The caller must pass an initialized empty array, such as new string[0]; otherwise the
        // file is not read and the array is left as it was.
        if (!IsValidTargetStringArray(RTFL_TextFileLines, out VTSA_ErrorText))
        {
            RTFL_ErrorText = VTSA_ErrorText;
        }
        else
        {
            try
            {
                RTFL_TextFileLines = System.IO.File.ReadAllLines(RTFL_TextFileFQP);
            }
            catch (Exception e)
            {
                // On failure the array keeps the caller's empty value.
                RTFL_ErrorText = e.Message;
                return RTFL_ErrorText == "";
            }

            RTFL_ErrorText = "";
        }

        return RTFL_ErrorText == "";
    }

    public static bool WriteTextFileLines(string WTFL_TextFileFQP, string[] WTFL_TextFileLines, out string WTFL_ErrorText)
    {
        try
        {
            // WriteAllLines creates the file or overwrites an existing one.
            System.IO.File.WriteAllLines(WTFL_TextFileFQP, WTFL_TextFileLines);
            WTFL_ErrorText = "";
        }
        catch (Exception e)
        {
            WTFL_ErrorText = e.Message;
        }

        return WTFL_ErrorText == "";
    }

    public static void CreateDirectory(string CD_DirectoryFQP)
    {
        // Creates any missing parent folders too; a folder that exists already is no error.
        System.IO.Directory.CreateDirectory(CD_DirectoryFQP);
    }

    public static bool GetFileSize(string GFS_FileFQP, out long GFS_FileSize, out string GFS_ErrorText)
    {
        try
        {
            var FileInformation = new System.IO.FileInfo(GFS_FileFQP);
            // Length throws for a missing file, so that case gives size 0, false and the exception
            // message.
            GFS_FileSize = FileInformation.Length;
            GFS_ErrorText = "";
        }
        catch (Exception e)
        {
            GFS_FileSize = 0;
            GFS_ErrorText = e.Message;
        }

        return GFS_ErrorText == "";
    }
}
