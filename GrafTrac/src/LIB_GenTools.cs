/*
 * Splits a string into tokens at any of a set of delimiter characters, and filters a string's
 * characters by whether they appear in a given set. Both methods are static and share no state.
 */
using System;

// Module: LIB_GenTools
// Shared Functions

// Parsing/Stripping Functions
// Parse String
// Strip Chars From String

internal static partial class LIB_GenTools
{
    /// <summary>
    /// Each delimiter ends the current token, even if it is empty, so the count returned is the
    /// number of delimiters plus one; for example "a,,b" with "," gives {"a","","b"} and returns 3.
    /// </summary>
    public static int ParseString(string PS_StringToParse, string PS_DelimChars, out string[] PS_StringComponentSet)
    {
        PS_StringComponentSet = (string[]) System.Array.CreateInstance(typeof (string), 0);
        string PSC_CurrToken;
        int PSC_I = 0;
        int PSC_UBound = PS_StringToParse.Length;

        PSC_CurrToken = "";

        for (; PSC_I < PSC_UBound; PSC_I++)
        {
            string PSC_CurrChar = PS_StringToParse[PSC_I].ToString();

            if (PS_DelimChars.IndexOf(PSC_CurrChar) != -1)
            {
                System.Array.Resize(ref PS_StringComponentSet, PS_StringComponentSet.Length + 1);
                PS_StringComponentSet[PS_StringComponentSet.Length - 1] = PSC_CurrToken;
                PSC_CurrToken = "";
            }
            else
            {
                PSC_CurrToken += PSC_CurrChar;
            };
        };

        // The last token is always appended, so empty input yields one empty string.
        System.Array.Resize(ref PS_StringComponentSet, PS_StringComponentSet.Length + 1);
        PS_StringComponentSet[PS_StringComponentSet.Length - 1] = PSC_CurrToken;

        return PS_StringComponentSet.Length;
    } //Function ParseString

    public static string StripCharsFromString(string SCFS_StringToStrip, string SCFS_CharsToCheck, bool SCFS_KeepCharsToCheck)
    {
        string SCFS_RetEvalString;
        int SCFS_I = 0;
        int SCFS_UBound = SCFS_StringToStrip.Length;

        SCFS_RetEvalString = "";

        for (; SCFS_I < SCFS_UBound; SCFS_I++)
        {
            string SCFS_CurrChar = SCFS_StringToStrip.Substring(SCFS_I, 1);

            // The XOR flips the test: with keep false, characters not in the set survive ("a1b2"
            // minus "12" gives "ab"); with keep true, only set members survive, giving "12".
            if ((SCFS_CharsToCheck.IndexOf(SCFS_CurrChar) == -1) ^ SCFS_KeepCharsToCheck)
            {
                SCFS_RetEvalString += SCFS_CurrChar;
            }
        };
        return SCFS_RetEvalString;

    } //Function StripCharsFromString
} //Module: LIB_GenTools
