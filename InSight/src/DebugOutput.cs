/*
 * Formats debug text and values (strings, booleans, integers, hex words, bytes, byte dumps, string
 * arrays, elapsed time) and sends every piece through Write to Trace.Write. All methods share
 * static state: an indent level that the Indented variants turn into leading spaces, a start time
 * for elapsed-time reports, and options that make Write prefix each new line with an application
 * context and thread ID. Line-ending variants call ODSN(""), so the newline passes through Write
 * and picks up that prefix.
 */
using System;
using System.Threading;

using System.Diagnostics;

internal static class DebugOutput
{
  /// <summary>
  /// Number of spaces WriteIndented puts before its text; ODIndentMinus keeps it from going below
  /// zero.
  /// </summary>
  private static int DBGT_DebugStringIndentLevel = 0;
  /// <summary>
  /// Stays MinValue until ODTimeStart is called, so a delta shown before that is measured from
  /// MinValue.
  /// </summary>
  private static DateTime DBGT_DebugStartingTime = DateTime.MinValue;
  private static bool DBGT_DebugShowThreadID = false;
  private static bool DBGT_DebugShowAppContext = false;
  private static string DBGT_DebugAppContext = "";

  internal static void ODSetOptions(bool ODSO_ShowThreadID, string ODSO_AppContext)
  {
    DBGT_DebugShowThreadID = ODSO_ShowThreadID;
    DBGT_DebugAppContext = ODSO_AppContext;
    // Any non-empty context turns the context prefix on; an empty string turns it off.
    DBGT_DebugShowAppContext = DBGT_DebugAppContext != "";
  }

  internal static void ODIndentPlus(int ODIP_IndentIncrease)
  {
    DBGT_DebugStringIndentLevel += ODIP_IndentIncrease;
  }

  internal static void ODIndentMinus(int ODIM_IndentDecrease)
  {
    // Clamped at zero: at level 2, ODIndentMinus(5) leaves 0, not -3.
    DBGT_DebugStringIndentLevel = Math.Max(DBGT_DebugStringIndentLevel - ODIM_IndentDecrease, 0);
  }

  internal static void Write(string ODS_DebugStr)
  {
    string DecoratedString;

    // Prefixes go after each newline inside the text, not at its start, so a line's prefix is
    // written when the previous line ends and the very first line gets none. With context X and
    // thread 5, the text a\nb becomes a\nX:#05 b, and a trailing \n leaves X:#05 waiting for the
    // next text. The thread ID is that of the thread writing the newline.
    if ((DBGT_DebugShowThreadID) || (DBGT_DebugShowAppContext))
    {
      string[] StrLines = ODS_DebugStr.Split(new string[] { "\n" }, StringSplitOptions.None);

      DecoratedString = "";
      for (int I = 0, ILimit = StrLines.Length - 1; I <= ILimit; ++I)
      {
        DecoratedString += StrLines[I];
        if (I < ILimit)
        {
          DecoratedString += "\n";

          if (DBGT_DebugShowAppContext)
          {
            DecoratedString += DBGT_DebugAppContext + ":";
          }

          if (DBGT_DebugShowThreadID)
          {
            // The {0:00} format pads to at least two digits: 5 gives 05, 123 stays 123.
            DecoratedString += "#" + String.Format("{0:00}", Thread.CurrentThread.ManagedThreadId) + " ";
          }
        }
      }
    }
    else
    {
      DecoratedString = ODS_DebugStr;
    }

    Trace.Write(DecoratedString);
  }

  internal static void ODSN(string ODSN_DebugStr)
  {
    Write(ODSN_DebugStr);
    Write("\n");
  }

  internal static void WriteBool(bool ODB_DebugBool)
  {
    if (ODB_DebugBool) 
    {
      Write("TRUE");
    }
    else 
    {
      Write("FALSE");
    }
  }

  internal static void WriteBoolLine(bool ODBN_DebugBool)
  {
    WriteBool(ODBN_DebugBool);
    ODSN("");
  }

  internal static void WriteBoolIndented(bool ODBi_DebugBool)
  {
    WriteIndented("");
    WriteBool(ODBi_DebugBool);
  }
  
  internal static void WriteBoolLineIndented(bool ODBNi_DebugBool)
  {
    WriteBoolIndented(ODBNi_DebugBool);
    ODSN("");
  }

  internal static void WriteIndented(string ODSi_DebugStr)
  {
    // PadLeft on an empty string yields exactly as many spaces as the indent level.
    Write("".PadLeft(DBGT_DebugStringIndentLevel) + ODSi_DebugStr);
  }

  internal static void WriteLineIndented(string ODSNi_DebugStr)
  {
    WriteIndented(ODSNi_DebugStr);
    ODSN("");
  }

  internal static void WriteInt(int ODI_DebugVal)
  {
    Write(ODI_DebugVal.ToString());
  }

  internal static void ODIN(int ODIN_DebugVal)
  {
    WriteInt(ODIN_DebugVal);
    ODSN("");
  }

  internal static void WriteIntIndented(int ODIi_DebugVal)
  {
    DebugOutput.WriteIndented("");
    DebugOutput.WriteInt(ODIi_DebugVal);
  }

  internal static void WriteIntLineIndented(int ODINi_DebugVal)
  {
    DebugOutput.WriteIndented("");
    DebugOutput.ODIN(ODINi_DebugVal);
  }

  internal static void WriteHex(uint ODH_DebugVal)
  {
    // Eight uppercase hex digits after a dollar sign: 255 prints $000000FF.
    Write("$" + ODH_DebugVal.ToString("X8"));
  }

  internal static void WriteHexIndented(uint ODHi_DebugVal)
  {
    WriteIndented("");
    WriteHex(ODHi_DebugVal);
  }

  internal static void WriteHexLine(uint ODHN_DebugVal)
  {
    WriteHex(ODHN_DebugVal);
    Write("\n");
  }

  internal static void WriteHexLineIndented(uint ODHNi_DebugVal)
  {
    WriteHexIndented(ODHNi_DebugVal);
    ODSN("");
  }

  internal static void ODByte(byte ODByte_ByteVal)
  {
    Write(ODByte_ByteVal.ToString("X2"));
  }

  internal static void WriteByteIndented(byte ODBytei_ByteVal)
  {
    WriteIndented("");
    ODByte(ODBytei_ByteVal);
  }

  internal static void ODByteN(byte ODByteN_ByteVal)
  {
    ODByte(ODByteN_ByteVal);
    ODSN("");
  }

  internal static void ODByteNi(byte ODByteNi_ByteVal)
  {
    WriteByteIndented(ODByteNi_ByteVal);
    ODSN("");
  }

  /// <summary>
  /// Dumps the first ByteArrayLen bytes as rows of BytesPerLine two-digit hex values, each followed
  /// by a space, then a space and the same bytes as text.
  /// </summary>
  internal static void ODByteArrayHorzi(byte[] ODBAHi_ByteArrayRef, int ODBAHi_ByteArrayLen, int ODBAHi_BytesPerLine)
  {
    int I = 0;
    string AccumPrintStr = "";
    byte ByteData;
    bool LastLineComplete = false;

    WriteIndented("");
    while (I < ODBAHi_ByteArrayLen)
    {
      ByteData = ODBAHi_ByteArrayRef[I];
      ODByte(ByteData);
      Write(" ");

      if ((ByteData < 32) || (ByteData > 126))
      {
        ByteData = 46;        //46:<.> 32:< >
      }
      AccumPrintStr += Convert.ToChar(ByteData);

      ++I;

      int R;
      // A row ends when the count of bytes written is a multiple of BytesPerLine, and the next
      // row's indent is written at once.
      Math.DivRem(I, ODBAHi_BytesPerLine, out R);
      if (R == 0)
      {
        Write(" ");
        ODSN(AccumPrintStr);
        AccumPrintStr = "";
        WriteIndented("");
        LastLineComplete = true;
      }
      else
      {
        LastLineComplete = false;
      }
    }

    if (LastLineComplete == false)
    {
      int R;
      Math.DivRem(ODBAHi_ByteArrayLen, ODBAHi_BytesPerLine, out R);
      // Pads the short last row with three spaces per missing byte so its text column lines up: 10
      // bytes at 8 per line leave R=2 and add 6 pads, 18 spaces.
      for (int J = 0, JLimit = ODBAHi_BytesPerLine - R; J < JLimit; ++J)
      {
        Write("   ");
      }

      Write(" ");
      ODSN(AccumPrintStr);
    }
  }

  internal static void ODStrSet(string[] ODSS_StrSet, bool ODSS_ShowStrSetIndicies = false, int ODSS_StrSetIndexOffs = 0)
  {
    // A null array prints {nothing} and an empty one {empty}, each on an unindented line.
    if (ODSS_StrSet == null)
    {
      DebugOutput.ODSN("{nothing}");
    }
    else
    {
      int I;
      int ILimit = ODSS_StrSet.Length;

      if (ILimit == 0)
      {
        DebugOutput.ODSN("{empty}");
      }
      else
      {
        for (I = 0; I < ILimit; ++I)
        {
          DebugOutput.WriteIndented("");
          if (ODSS_ShowStrSetIndicies)
          {
            // Index plus offset, at least three digits: an offset of 1 makes the first line start
            // with 001:.
            Write((I + ODSS_StrSetIndexOffs).ToString("000") + ":");
          }
          DebugOutput.ODSSpecial(ODSS_StrSet[I]);
          DebugOutput.ODSN("");
        }
      }
    }
  }

  internal static void ODSOpt(string ODSO_PrefixStr, bool ODSO_ShowTRUEStr, string ODSO_TRUEStr, string ODSO_FALSEStr)
  {
    Write(ODSO_PrefixStr);
    if (ODSO_ShowTRUEStr)
    {
      Write(ODSO_TRUEStr);
    }
    else
    {
      Write(ODSO_FALSEStr);
    }
  }

  internal static void ODSNOpt(string ODSNO_PrefixStr, bool ODSNO_ShowTRUEStr, string ODSNO_TRUEStr, string ODSNO_FALSEStr)
  {
    ODSOpt(ODSNO_PrefixStr, ODSNO_ShowTRUEStr, ODSNO_TRUEStr, ODSNO_FALSEStr);
    DebugOutput.ODSN("");
  }

  internal static void ODSiOpt(string ODSiO_PrefixStr, bool ODSiO_ShowTRUEStr, string ODSiO_TRUEStr, string ODSiO_FALSEStr)
  {
    DebugOutput.WriteIndented("");
    ODSOpt(ODSiO_PrefixStr, ODSiO_ShowTRUEStr, ODSiO_TRUEStr, ODSiO_FALSEStr);
  }

  internal static void ODSNiOpt(string ODSNiO_PrefixStr, bool ODSNiO_ShowTRUEStr, string ODSNiO_TRUEStr, string ODSNiO_FALSEStr)
  {
    ODSiOpt(ODSNiO_PrefixStr, ODSNiO_ShowTRUEStr, ODSNiO_TRUEStr, ODSNiO_FALSEStr);
    DebugOutput.ODSN("");
  }

  internal static void ODTimeStart()
  {
    DBGT_DebugStartingTime = System.DateTime.Now;
  }

  internal static void ODTimeShowDeltaNi(string ODTSD_TimeDeltaPrefix)
  {
    TimeSpan TimeDelta;

    WriteIndented(ODTSD_TimeDeltaPrefix);
    TimeDelta = System.DateTime.Now - DBGT_DebugStartingTime;
    ODSN(TimeDelta.ToString());
  }

  internal static void ODSSpecial(string ODSSp_StringToShow)
  {
    string PrintStr;
    char[] CurrentCharArr;

    PrintStr = "";
    for (int P=0, Q=ODSSp_StringToShow.Length; P < Q; P++)
    {
      CurrentCharArr = ODSSp_StringToShow.ToCharArray(P,1);
      // Characters outside 32..126 appear as <XX>; a tab prints <09>, and since X2 is only a
      // minimum width, a code above 255 prints more digits.
      if (CurrentCharArr[0] >= 32 && CurrentCharArr[0] <= 126)
      {
        PrintStr += CurrentCharArr[0].ToString();
      }
      else
      {
        PrintStr += "<" + ((int)CurrentCharArr[0]).ToString("X2") + ">";       //Show unprintable char as hex value base 16
      }
    }

    Write(PrintStr);
  }
}
