using System;
using System.Collections.Generic;

using System.IO;                     // File and directory utility functions
using System.Drawing;                // Colors and Bitmap creations

/// <summary>
/// Static helpers that load palette colours from a binary palette file and supply a fixed 48-colour
/// fallback. All state is static and shared by every caller.
/// </summary>
static class SRC_ColorPalatteTools
{
    /// <summary>
    /// Return codes of LoadColorSet: TRUE when the file was read and scanned, FALSE when loading
    /// failed and the default set was returned instead, ERROR when loading failed without fallback.
    /// </summary>
    public enum CPToolsBoolWithErrType { CPBoolWErr_FALSE, CPBoolWErr_TRUE, CPBoolWErr_ERROR };

    /// <summary>
    /// The array below is sized from this count once, at type initialisation.
    /// InitGlobals_ColorPalatteTools writes indices 0 to 47 by hand, so a count below 48 makes that
    /// method throw and a count above 48 leaves trailing entries unset.
    /// </summary>
    private static int _ColorPallateTools_DefaultColorCnt = 48;
    private static Color[] _ColorPalatteTools_DefaultColorSet = new Color[_ColorPallateTools_DefaultColorCnt];

    /// <summary>
    /// Must run before any LoadColorSet call that may fall back. Until it runs, the fallback copies
    /// 48 unset Color values.
    /// </summary>
    public static void InitGlobals_ColorPalatteTools()
    {
        _ColorPalatteTools_DefaultColorSet[0] = Color.FromArgb(0, 0, 0);
        _ColorPalatteTools_DefaultColorSet[1] = Color.FromArgb(255, 0, 0);
        _ColorPalatteTools_DefaultColorSet[2] = Color.FromArgb(255, 215, 0);
        _ColorPalatteTools_DefaultColorSet[3] = Color.FromArgb(0, 0, 255);
        _ColorPalatteTools_DefaultColorSet[4] = Color.FromArgb(0, 255, 0);
        _ColorPalatteTools_DefaultColorSet[5] = Color.FromArgb(128, 255, 255);
        _ColorPalatteTools_DefaultColorSet[6] = Color.FromArgb(128, 0, 128);
        _ColorPalatteTools_DefaultColorSet[7] = Color.FromArgb(0, 128, 0);
        _ColorPalatteTools_DefaultColorSet[8] = Color.FromArgb(255, 128, 0);
        _ColorPalatteTools_DefaultColorSet[9] = Color.FromArgb(255, 255, 0);
        _ColorPalatteTools_DefaultColorSet[10] = Color.FromArgb(255, 128, 255);
        _ColorPalatteTools_DefaultColorSet[11] = Color.FromArgb(192, 192, 192);
        _ColorPalatteTools_DefaultColorSet[12] = Color.FromArgb(255, 147, 147);
        _ColorPalatteTools_DefaultColorSet[13] = Color.FromArgb(128, 128, 255);
        _ColorPalatteTools_DefaultColorSet[14] = Color.FromArgb(64, 0, 128);
        _ColorPalatteTools_DefaultColorSet[15] = Color.FromArgb(0, 215, 107);
        _ColorPalatteTools_DefaultColorSet[16] = Color.FromArgb(128, 0, 0);
        _ColorPalatteTools_DefaultColorSet[17] = Color.FromArgb(0, 64, 0);
        _ColorPalatteTools_DefaultColorSet[18] = Color.FromArgb(0, 0, 128);
        _ColorPalatteTools_DefaultColorSet[19] = Color.FromArgb(128, 128, 0);
        _ColorPalatteTools_DefaultColorSet[20] = Color.FromArgb(176, 0, 0);
        _ColorPalatteTools_DefaultColorSet[21] = Color.FromArgb(0, 0, 183);
        _ColorPalatteTools_DefaultColorSet[22] = Color.FromArgb(0, 145, 0);
        _ColorPalatteTools_DefaultColorSet[23] = Color.FromArgb(186, 237, 206);
        _ColorPalatteTools_DefaultColorSet[24] = Color.FromArgb(125, 151, 193);
        _ColorPalatteTools_DefaultColorSet[25] = Color.FromArgb(84, 95, 186);
        _ColorPalatteTools_DefaultColorSet[26] = Color.FromArgb(228, 191, 80);
        _ColorPalatteTools_DefaultColorSet[27] = Color.FromArgb(85, 115, 72);
        _ColorPalatteTools_DefaultColorSet[28] = Color.FromArgb(204, 60, 193);
        _ColorPalatteTools_DefaultColorSet[29] = Color.FromArgb(153, 46, 224);
        _ColorPalatteTools_DefaultColorSet[30] = Color.FromArgb(215, 0, 0);
        _ColorPalatteTools_DefaultColorSet[31] = Color.FromArgb(255, 202, 202);
        _ColorPalatteTools_DefaultColorSet[32] = Color.FromArgb(255, 100, 26);
        _ColorPalatteTools_DefaultColorSet[33] = Color.FromArgb(255, 100, 126);
        _ColorPalatteTools_DefaultColorSet[34] = Color.FromArgb(128, 100, 66);
        _ColorPalatteTools_DefaultColorSet[35] = Color.FromArgb(193, 160, 136);
        _ColorPalatteTools_DefaultColorSet[36] = Color.FromArgb(184, 187, 74);
        _ColorPalatteTools_DefaultColorSet[37] = Color.FromArgb(186, 232, 30);
        _ColorPalatteTools_DefaultColorSet[38] = Color.FromArgb(64, 128, 128);
        _ColorPalatteTools_DefaultColorSet[39] = Color.FromArgb(128, 128, 128);
        _ColorPalatteTools_DefaultColorSet[40] = Color.FromArgb(213, 0, 0);
        _ColorPalatteTools_DefaultColorSet[41] = Color.FromArgb(0, 0, 234);
        _ColorPalatteTools_DefaultColorSet[42] = Color.FromArgb(244, 244, 0);
        _ColorPalatteTools_DefaultColorSet[43] = Color.FromArgb(101, 202, 0);
        _ColorPalatteTools_DefaultColorSet[44] = Color.FromArgb(64, 64, 64);
        _ColorPalatteTools_DefaultColorSet[45] = Color.FromArgb(96, 96, 176);
        _ColorPalatteTools_DefaultColorSet[46] = Color.FromArgb(196, 0, 98);
        _ColorPalatteTools_DefaultColorSet[47] = Color.FromArgb(223, 0, 223);
    }

    //----------------------------------------------------------------------------------------------------------------------------------
    /// <summary>   
    /// Indicates if the byte seq to check matches the byte seq to match
    /// </summary>  
    /// 
    /// <param name="IBSM_ByteSeqToCheck">
    /// The reference to the byte array to check for a match
    /// </param>
    /// 
    /// <param name="IBSM_ByteSeqToCheckOffs">
    /// The start offset to the sequence to check for a match
    /// </param>
    /// 
    /// <param name="IBSM_ByteSeqToMatch">
    /// The reference to the byte array to match
    /// </param>
    ///
    /// <returns>
    /// True if the bytes to check match, false otherwise
    /// </returns>
    private static bool IsByteSeqMatch(byte[] IBSM_ByteSeqToCheck, int IBSM_ByteSeqToCheckOffs, byte[] IBSM_ByteSeqToMatch)
    {
        // Precondition: IBSM_ByteSeqToCheckOffs plus the match length must not pass the end of the
        // checked array, because nothing here bounds the index. An empty match sequence returns
        // true.
        int IBSM_LoopIndex;
        int IBSM_ByteSeqToMatchLenght;
        bool IBSM_WeHaveMatch;

        IBSM_LoopIndex = 0;
        IBSM_ByteSeqToMatchLenght = IBSM_ByteSeqToMatch.Length;
        // could check length of seq to check here too, but, our height-level callers are taking care of it

        IBSM_WeHaveMatch = true; // be optimistic!

        // Stops at the first differing byte.
        while (((IBSM_LoopIndex < IBSM_ByteSeqToMatchLenght)) && (IBSM_WeHaveMatch != false))
        {
            if (IBSM_ByteSeqToCheck[IBSM_ByteSeqToCheckOffs + IBSM_LoopIndex] == IBSM_ByteSeqToMatch[IBSM_LoopIndex])
            {
                // match
                IBSM_LoopIndex++;
            }
            else
            {
                // no match
                IBSM_WeHaveMatch = false;
            }
        } // end of while loop

        return IBSM_WeHaveMatch;
    } // end of IsByteSeqMatch()

    //----------------------------------------------------------------------------------------------------------------------------------
    /// <summary>   
    /// Loads a color palatte file into a color array
    /// </summary>  
    /// 
    /// <param name="LCS_ColorPalatteFileFQP">
    /// The reference to the .COLOR palatte file fully qualified path
    /// </param>
    /// 
    /// <param name="LCS_UseDefaultAsErrorFallback">
    /// The true/false flag indicating that the default color palatte should be returned as the target color set instead of error
    /// </param>
    /// 
    /// <param name="LCS_TargetColorSet">
    /// The callee allocated color array to return the loaded color palate or default palatte as fallback if indicated
    /// </param>
    ///
    /// <returns>
    /// True if load was succesful, Fallback if Error occurred but fallback to default was enabled, FALSE AND OUTPUT PARAMS AS ERROR TEXT if generic warning or ERROR
    /// </returns>
    public static CPToolsBoolWithErrType LoadColorSet(  string LCS_ColorPalatteFileFQP, 
                                                        bool LCS_UseDefaultAsErrorFallback,
                                                    ref Color[] LCS_TargetColorSet, out string LCS_ErrorText)
    {
        // Scans the whole file for every 7-byte marker followed by three colour bytes and appends
        // one colour per hit, in file order. A readable file with no marker still returns TRUE
        // with an empty array. On failure the out text keeps the reason even when the fallback set
        // is returned.
        CPToolsBoolWithErrType LCS_FunctionReturnValue;

        byte[] LCS_ColorPaletteFileByteArray = null;
        int LCS_ColorPaletteFileByteArrayNumberOfBytes;
        BinaryReader LCS_ColorPaletteFileByteArrayReaderCtrlRef = null;
        byte[] LCS_TargetColorInfoHeaderByteSequence;
        int LCS_TargetColorInfoHeaderByteSequenceLength;
        int LCS_TargetColorInfoSetByteLength;
        int LCS_LoopIndex;
        byte LCS_Red;
        byte LCS_Green;
        byte LCS_Blue;

        DebugOutput.ODSN("");
        DebugOutput.WriteLineIndented("LoadColorSet() BEGIN");
        DebugOutput.ODIndentPlus(2);
        // This placeholder is non-empty, so any jump to the exit label before the success
        // assignment is reported as a failure.
        LCS_ErrorText = "<Undefined>";
        try
        {
            DebugOutput.WriteIndented(".Open '" + LCS_ColorPalatteFileFQP + "'...");
            // A missing or locked file throws here, and the reader is still null when the catch
            // runs.
            LCS_ColorPaletteFileByteArrayReaderCtrlRef = new BinaryReader(File.Open(LCS_ColorPalatteFileFQP, FileMode.Open, FileAccess.Read));
            DebugOutput.ODSN("OK");

            DebugOutput.WriteIndented(".Determine file length...");
            LCS_ColorPaletteFileByteArrayNumberOfBytes = (int)LCS_ColorPaletteFileByteArrayReaderCtrlRef.BaseStream.Length;
            DebugOutput.ODSN("" + LCS_ColorPaletteFileByteArrayNumberOfBytes);

            // Files over 8192 bytes are refused before reading. This also caps the scan below at
            // about 819 colours (8192 / 10).
            if (LCS_ColorPaletteFileByteArrayNumberOfBytes > 8192)
            {
                LCS_ErrorText = "File size [" + LCS_ColorPaletteFileByteArrayNumberOfBytes + "] exceeds maximum allowed color palatte file size [" + 8192 + "]";
                goto _exit_;
            }
            
            DebugOutput.WriteIndented(".Allocate byte buffer...");
            LCS_ColorPaletteFileByteArray = new byte[LCS_ColorPaletteFileByteArrayNumberOfBytes];
            DebugOutput.ODSN("OK");

            DebugOutput.WriteIndented(".Read file bytes...");
            LCS_ColorPaletteFileByteArray = LCS_ColorPaletteFileByteArrayReaderCtrlRef.ReadBytes(LCS_ColorPaletteFileByteArrayNumberOfBytes);
            DebugOutput.ODSN("OK");
        }
        catch (Exception CATCH_Exc)
        {
            LCS_ErrorText = CATCH_Exc.Message;
            DebugOutput.ODSN(LCS_ErrorText);
            goto _exit_;
        }

        // at this point we have allocated an read ColorPaletteFileByteArray as our byte array source 

        // our seq to match is
        // 0x00 05 05 00 00 00 00 <bb> <gg> <rr> where bb = byte for blue, gg = byte for green and rr = byte for red
        LCS_TargetColorInfoHeaderByteSequence = new byte[7]{ 0x00, 0x05, 0x05, 0, 0, 0, 0 };
        LCS_TargetColorInfoHeaderByteSequenceLength = LCS_TargetColorInfoHeaderByteSequence.Length;
        LCS_TargetColorInfoSetByteLength = 3; // follows header byte pattern
        // The caller's previous colours are dropped just before the scan. A null array is
        // accepted, because Array.Resize creates a new one.
        LCS_LoopIndex = 0;

        // init target output color set with a 0 length array
        Array.Resize(ref LCS_TargetColorSet, 0);

        DebugOutput.ODSN("");

        // The bound keeps the 10-byte record (7 marker bytes plus 3 colour bytes) inside the
        // buffer, so neither IsByteSeqMatch nor the colour reads index past the end. For a 20-byte
        // file, offsets 0 to 10 are tested.
        while ((LCS_LoopIndex + LCS_TargetColorInfoHeaderByteSequenceLength + LCS_TargetColorInfoSetByteLength) <= LCS_ColorPaletteFileByteArrayNumberOfBytes)
        {
            // After a hit the index jumps over the full 10-byte record, so marker-like bytes
            // inside a colour are not matched again. Without a hit it slides forward by one byte.
            if (IsByteSeqMatch(LCS_ColorPaletteFileByteArray, LCS_LoopIndex, LCS_TargetColorInfoHeaderByteSequence) == true)
            {
                // Colour bytes follow the marker as blue, green, red. They are reordered for
                // Color.FromArgb, which takes red first and sets alpha to 255.
                DebugOutput.WriteHexIndented((uint)LCS_LoopIndex);
                DebugOutput.Write("...");

                // save colors as BGR
                LCS_Blue = LCS_ColorPaletteFileByteArray[LCS_LoopIndex + LCS_TargetColorInfoHeaderByteSequenceLength];
                LCS_Green = LCS_ColorPaletteFileByteArray[LCS_LoopIndex + LCS_TargetColorInfoHeaderByteSequenceLength + 1];
                LCS_Red = LCS_ColorPaletteFileByteArray[LCS_LoopIndex + LCS_TargetColorInfoHeaderByteSequenceLength + 2];

                // ingest it
                Array.Resize(ref LCS_TargetColorSet, LCS_TargetColorSet.Length + 1);
                // The array was grown by one just above, which copies it on every hit. The file
                // size cap limits this to about 819 copies.
                LCS_TargetColorSet[LCS_TargetColorSet.Length - 1] = Color.FromArgb(LCS_Red, LCS_Green, LCS_Blue);

                // display it
                DebugOutput.ODByte(LCS_Red);
                DebugOutput.Write(",");
                DebugOutput.ODByte(LCS_Green);
                DebugOutput.Write(",");
                DebugOutput.ODByte(LCS_Blue);

                DebugOutput.ODSN("");

                // advance
                LCS_LoopIndex = LCS_LoopIndex + LCS_TargetColorInfoHeaderByteSequenceLength + LCS_TargetColorInfoSetByteLength;
            }
            else
            {
                // no match
                LCS_LoopIndex++;
            }
        } // end of while loop

        LCS_ErrorText = "";

        // Reached by falling through on success and by the jumps from the size check and the
        // catch. The reader is closed on every path that opened it.
        _exit_:
        if (LCS_ColorPaletteFileByteArrayReaderCtrlRef != null)
        {
            LCS_ColorPaletteFileByteArrayReaderCtrlRef.Close();
        }

        // Empty error text is the only success signal.
        if (LCS_ErrorText == "")
        {
            LCS_FunctionReturnValue = CPToolsBoolWithErrType.CPBoolWErr_TRUE;
        }
        else
        {
            // With fallback, the caller gets its own copy of the 48 default colours, so changing
            // it does not alter the stored set. The status is then FALSE, not TRUE.
            if (LCS_UseDefaultAsErrorFallback == true)
            {
                // set target to default colors
                Array.Resize(ref LCS_TargetColorSet, _ColorPallateTools_DefaultColorCnt);
                _ColorPalatteTools_DefaultColorSet.CopyTo(LCS_TargetColorSet, 0);
                LCS_FunctionReturnValue = CPToolsBoolWithErrType.CPBoolWErr_FALSE;
            }
            else
            {
                // set target to 0 array size
                Array.Resize(ref LCS_TargetColorSet, 0);
                LCS_FunctionReturnValue = CPToolsBoolWithErrType.CPBoolWErr_ERROR;
            }
        }
        DebugOutput.ODIndentMinus(2);
        DebugOutput.WriteLineIndented("LoadColorSet() END");
        DebugOutput.ODSN("");
        return LCS_FunctionReturnValue;

    } // end of LoadColorSet()()

} // end of class
