/*
 * Writes debug text to System.Diagnostics.Trace, formatting bools, ints, hex words, bytes, byte
 * dumps, string arrays and either-or strings, plus elapsed time. Every method ends in ODS, the
 * single call to Trace.Write. The "i" variants first call ODSi, which adds the current indent as
 * spaces, and the "N" variants end the line through ODSN. The indent level and the start time are
 * static, so a change by one caller shows up in every later call. ODTimeStart should run before
 * ODTimeShowDeltaNi, because the delta is measured from the stored start.
 */
using System;
using System.Diagnostics;



internal static class DBGT
// : class because all functions and attributes of DBG are shared among
// any invocation of the class. Only one instance can possibly exist.
// (Meaning: once one function sets an attribute, like DBGT_DebugStringIndentLevel,
// then other functions and DBG users see the effective attribute change, too.)
{
  /// <summary>
  /// Number of spaces that ODSi adds before its text; ODIndentPlus adds to it unchecked,
  /// ODIndentMinus clamps it at zero.
  /// </summary>
  static int DBGT_DebugStringIndentLevel = 0; // # of spaces.


  public  static  void   ODIndentPlus       (int   ODIP_IndentIncrease)
  {
    DBGT_DebugStringIndentLevel  +=  ODIP_IndentIncrease;
  }
  //  ODIndentPlus()






  public  static  void   ODIndentMinus      (int   ODIM_IndentDecrease)
  {
    // Clamped at zero, e.g. level 2 minus 4 gives 0, not -2.
    DBGT_DebugStringIndentLevel  = 
      System.Math.Max(DBGT_DebugStringIndentLevel - ODIM_IndentDecrease, 0);
  }
  //  ODIndentMinus()






  static  DateTime  DBGT_DebugStartingTime  =   DateTime.MinValue;

  public  static  void   ODTimeStart        ()
  {
    // Until this runs the start is DateTime.MinValue, so a delta would span nearly the whole
    // calendar.
    DBGT_DebugStartingTime  = System.DateTime.Now;
  }





  public  static  void   ODTimeShowDeltaNi  (string  ODTSD_TimeDeltaPrefix)
  {
    ODSi  (ODTSD_TimeDeltaPrefix);

    // TimeSpan.ToString prints the elapsed time as hours, minutes, seconds and a fraction.
    ODSN  (
            (System.DateTime.Now
               -  
             DBGT_DebugStartingTime
            ).ToString
            ()
          );
  }





  public  static  void           ODS              (string    ODS_DebugStr)
  {
    // Trace.Write hands the text to the registered trace listeners; nothing here adds a newline.
    Trace.Write  (ODS_DebugStr);
  }



  public  static  void           ODSN             (string    ODSN_DebugStr)
  {
    ODS(ODSN_DebugStr);
    // Ends the line with a bare "\n", not Environment.NewLine.
    ODS("\n");
  }




  public  static  void           ODB              (bool ODB_DebugBool)
  {
    if ( ODB_DebugBool )
    {
      ODS  ("TRUE");
    }
    else
    {
      ODS  ("FALSE");
    }
  }

  public  static  void           ODBN             (bool ODBN_DebugBool)
  {
    ODB(ODBN_DebugBool);
    ODSN("");
  }


  public  static  void           ODBi             (bool ODBi_DebugBool)
  {
    // ODSi with an empty string writes only the indent, so the value follows the indentation.
    ODSi("");
    ODB(ODBi_DebugBool);
  }

  public  static  void           ODBNi            (bool ODBNi_DebugBool)
  {
    ODBi(ODBNi_DebugBool);
    ODSN("");
  }











  public  static  void           ODSi             (string    ODSi_DebugStr)
  {
    ODS("".PadLeft
           (
             DBGT_DebugStringIndentLevel
           )
           +
          ODSi_DebugStr
         );
  }


  public  static  void           ODSNi            (string    ODSNi_DebugStr)
  {
    ODSi(ODSNi_DebugStr);
    ODSN("");
  }








  public  static  void           ODI              (int       ODI_DebugVal)
  {
    ODS  (ODI_DebugVal.ToString());
  }


  public  static  void           ODIN             (int       ODIN_DebugVal)
  {
    ODI(ODIN_DebugVal);
    ODSN("");
  }










  public  static  void           ODIi            (int       ODIi_DebugVal)
  {
    ODSi          ("");
    ODI           (ODIi_DebugVal);
  }


  public  static  void           ODINi           (int       ODINi_DebugVal)
  {
    ODSi          ("");
    ODIN          (ODINi_DebugVal);
  }








  public  static  void           ODH              (uint      ODH_DebugVal)
  {
    // "X8" gives eight uppercase hex digits after a "$", e.g. 255 prints $000000FF.
    ODS ("$" + ODH_DebugVal.ToString("X8"));
  }




  public  static  void           ODHi             (uint      ODHi_DebugVal)
  {
    ODSi(""); 
    ODH (ODHi_DebugVal); 
  }




  public  static  void           ODHN             (uint      ODHN_DebugVal)
  {
    ODH(ODHN_DebugVal);
    ODS("\n");
  }




  public  static  void           ODHNi            (uint      ODHNi_DebugVal)
  {
    ODHi (ODHNi_DebugVal);
    ODSN ("");
  }




  public  static  void           ODByte           (byte      ODByte_ByteVal)
  {
    // Two uppercase hex digits with no prefix, e.g. 10 prints 0A.
    ODS (ODByte_ByteVal.ToString("X2"));
  }




  public  static  void           ODBytei          (byte      ODBytei_ByteVal)
  {
    ODSi  (""); 
    ODByte(ODBytei_ByteVal); 
  }


  public  static  void           ODByteN          (byte      ODByteN_ByteVal)
  {
    ODByte(ODByteN_ByteVal); 
    ODSN  ("");
  }

  public  static  void           ODByteNi         (byte      ODByteNi_ByteVal)
  {
    ODBytei(ODByteNi_ByteVal); 
    ODSN   ("");
  }








  /// <summary>
  /// Dumps the first ODBAHi_ByteArrayLen bytes as lines of hex pairs, each line followed by the
  /// same bytes as text, with every line indented.
  /// </summary>
  public  static  void           ODByteArrayHorzi
                                                  (byte[]  ODBAHi_ByteArrayRef, 
                                                   int     ODBAHi_ByteArrayLen, 
                                                   int     ODBAHi_BytesPerLine)
  {
    int   ODBAHi_BufIndex           = 0;
    int   ODBAHi_Remainder          = 0;
    string ODBAHi_DisplayBuf        = "";
    byte  ODBAHi_Byte               = 0;
    bool  ODBAHi_WasLineOutputEarlier = false;



    ODSi("");
    while 
    (
      ODBAHi_BufIndex < ODBAHi_ByteArrayLen
    )
    {
      // Only indexes below ODBAHi_ByteArrayLen are read, so the length may be shorter than the
      // array; a longer one throws IndexOutOfRangeException.
      ODBAHi_Byte = ODBAHi_ByteArrayRef[ODBAHi_BufIndex];


      ODByte(ODBAHi_Byte);

      ODS(" ");



      // Bytes outside printable ASCII 32 to 126 show as 46, the '.' character, in the text column.
      if (
           ODBAHi_Byte < 32
           || 
           ODBAHi_Byte > 126
         )
      {
        ODBAHi_Byte = 46;
      }

      ODBAHi_DisplayBuf = 
        ODBAHi_DisplayBuf + System.Convert.ToChar(ODBAHi_Byte);




      ODBAHi_BufIndex++;



      // Tested after the increment, so a remainder of zero means the line just filled; a
      // BytesPerLine of zero throws DivideByZeroException.
      System.Math.DivRem
         (
           ODBAHi_BufIndex, 
           ODBAHi_BytesPerLine,
           out  ODBAHi_Remainder
         );

      if (ODBAHi_Remainder == 0)
      {
        // The extra space parts the hex column from the text; the new indent starts the next line.
        ODS(" ");
        ODSN(ODBAHi_DisplayBuf);
        ODBAHi_DisplayBuf = "";
        ODSi("");

        ODBAHi_WasLineOutputEarlier = true;
      }
      else
      {
        ODBAHi_WasLineOutputEarlier = false;
      }

    }




    // Example: length 10, 8 per line; one full line is written, the loop ends at index 10 with
    // remainder 2, and the flag stays false. The tail then pads 6 cells. A length of 0 also lands
    // here and prints a full row of padding with empty text.
    if  
    (
      !ODBAHi_WasLineOutputEarlier
    )
    // This is the special case, where the last line
    // that was output wasn't full.
    {
      ODBAHi_BufIndex = 
        ODBAHi_ByteArrayLen % ODBAHi_BytesPerLine;

      // Each pad cell is three spaces, matching the "XX " width of a hex byte, so the text column
      // lines up with full lines.
      for 
      (
        int ODBAHi_PadCell = 0, ODBAHi_PadCellCount = ODBAHi_BytesPerLine - ODBAHi_BufIndex; 
        ODBAHi_PadCell < 
        ODBAHi_PadCellCount; 
        ODBAHi_PadCell++
      )
      {
        ODS("   ");
      }


      ODS  (" ");
      ODSN (ODBAHi_DisplayBuf);      
    }


  }
  //  ODByteArrayHorzi()








  public  static  void           ODStrSet         (string [] ODSS_StrSet)
  {
    // Null and zero-length arrays print different markers, so the two cases can be told apart.
    if (ODSS_StrSet == null)
    {
      ODSN  ("{nothing}");       
      return;
    }



    int ODSS_StrSetSize = ODSS_StrSet.Length;

    if (ODSS_StrSetSize == 0)
    {
      ODSN  ("{empty}");
      return;
    }



    for (int a= 0; a < ODSS_StrSetSize; a++)
    {
      // One line per element, with no indent.
      ODSN  (ODSS_StrSet[a]);
    }
  }








  public  static  void           ODSOpt          (string  ODSO_PrefixStr,
                                                  bool    ODSO_ShowTRUEStr,
                                                  string  ODSO_TRUEStr,
                                                  string  ODSO_FALSEStr)
  {
    ODS  (ODSO_PrefixStr);
  
    // Prints one of the two strings after the prefix.
    if (ODSO_ShowTRUEStr)
    {
      ODS  (ODSO_TRUEStr);
    }
    else
    {
      ODS  (ODSO_FALSEStr);
    }
  }




  public  static  void           ODSNOpt         (string  ODSNO_PrefixStr,
                                                  bool    ODSNO_ShowTRUEStr,
                                                  string  ODSNO_TRUEStr,
                                                  string  ODSNO_FALSEStr)
  {
    ODSOpt  (
              ODSNO_PrefixStr,
              ODSNO_ShowTRUEStr,
              ODSNO_TRUEStr,
              ODSNO_FALSEStr
            );
    
    ODSN  ("");
  }












  public  static  void           ODSiOpt         (string  ODSiO_PrefixStr,
                                                  bool    ODSiO_ShowTRUEStr,
                                                  string  ODSiO_TRUEStr,
                                                  string  ODSiO_FALSEStr)
  {
    // The indent goes before the prefix, not between the prefix and the chosen string.
    ODSi  ("");

    ODSOpt
         (
           ODSiO_PrefixStr,
           ODSiO_ShowTRUEStr,
           ODSiO_TRUEStr,
           ODSiO_FALSEStr
         );
  }


  public  static  void           ODSNiOpt        (string  ODSNiO_PrefixStr,
                                                  bool    ODSNiO_ShowTRUEStr,
                                                  string  ODSNiO_TRUEStr,
                                                  string  ODSNiO_FALSEStr)
  {
    ODSiOpt
           (
             ODSNiO_PrefixStr,
             ODSNiO_ShowTRUEStr,
             ODSNiO_TRUEStr,
             ODSNiO_FALSEStr
           );
    
    ODSN  ("");
  }
}
