using System;
using System.IO;

/// <summary>
/// Static helpers for cursor swapping, splitting text by delimiter characters, turning a char
/// buffer into a string and finding a string in an array.
/// </summary>
internal static partial class LIB_GenTools
{
  //===============================================================

  static System.Windows.Forms.Cursor _LIB_GenTools_LastCursor;

  public static void SetCursor(System.Windows.Forms.Cursor SC_CursorToSet)
  {
    // Only one previous cursor is kept, so nested SetCursor calls overwrite it and RestoreCursor
    // returns to the cursor before the latest call only.
    _LIB_GenTools_LastCursor = System.Windows.Forms.Cursor.Current;
    System.Windows.Forms.Cursor.Current = SC_CursorToSet;
  }

  public static void RestoreCursor()
  {
    System.Windows.Forms.Cursor.Current = _LIB_GenTools_LastCursor;
  }

  //When parsing strings/commands a simple manifestation of a tokenizer is required
  //   and used. In C# this is done with the .Split(<string>) function. However, since
  //   we use the PS_NumStringComponents to control/limit various syntax forms, the .Split(<string>)
  //   function which will then parse all remaining components. So we've written our own
  //   string parsing logic here, which provides the actual number of recognized components.
  //   To get conventional string parsing, the PS_NumStringComponents to be the expected
  //   number. If more strings are found, it can be determined, as well as which of the
  //   actual strings were omitted. If fewer strings are found, it can determined explicitly as well.
  public static int ParseString(string PS_StringToParse, string PS_DelimChars, 
    out string[] PS_StringComponentSet, bool PS_OmitEmptyComponentStrings=false)
  {
    PS_StringComponentSet = new string[0];      //Initialize the return component array as empty

    string TempStr;
    int I;
    int ILimit;

    TempStr = "";
    for (I=0,ILimit=PS_StringToParse.Length; I<ILimit; I++)
    {
      String CurrentCharStr = PS_StringToParse[I].ToString();
      // Each character of PS_DelimChars is a separate delimiter, so ",;" splits on either
      // character and not on the pair.
      if (PS_DelimChars.IndexOf(CurrentCharStr) != -1)
      {
        //We found a delimiter character
        if ((TempStr != "") || (PS_OmitEmptyComponentStrings==false))
        {
          // The array grows by one for each component, which is quadratic but keeps the count
          // exact without a list.
          Array.Resize(ref PS_StringComponentSet, PS_StringComponentSet.Length + 1);
          PS_StringComponentSet[PS_StringComponentSet.Length - 1] = TempStr;
        }
        TempStr = "";
      }
      else
      {
        TempStr += CurrentCharStr;
      }
    }

    //At the end now, so save the numstring, if appropriate (we're actually going to save the last string in TempStr 
    //   even if it's empty, because otherwise this function will always toss out what the caller may consider
    //   the next component following the delimiter, which may be empty
    if ((TempStr != "") || (PS_OmitEmptyComponentStrings==false))
    {
      // The trailing component is kept even when empty, so "a,b," gives 3 components ("a", "b",
      // "") unless empty components are omitted; an empty input gives 1 empty component, or 0 when
      // omitting.
      Array.Resize(ref PS_StringComponentSet, PS_StringComponentSet.Length + 1);
      PS_StringComponentSet[PS_StringComponentSet.Length - 1] = TempStr;
    }

    return PS_StringComponentSet.Length;
  }

  public static string GetStringFromCharArray(char[] GSFCA_SourceCharSet, int GSFCA_SourceCharCnt)
  {
    // GSFCA_SourceCharCnt must not exceed the array length or Write throws; characters after the
    // count are ignored.
    System.Text.StringBuilder GSFCA_Builder = new System.Text.StringBuilder(GSFCA_SourceCharCnt);
    StringWriter GSFCA_Writer = new StringWriter(GSFCA_Builder);

    GSFCA_Writer.Write(GSFCA_SourceCharSet, 0, GSFCA_SourceCharCnt);
    GSFCA_Writer.Close();

    return GSFCA_Builder.ToString();

    //Note: a string can contain ASCII 0 characters (Chr(0)), so the above method handles ASCII NUL(0) characters just fine
  }

  public static int FindStringInSet(string[] FDIS_StringToSearchSet, string FDIS_StringToFind)
  {
    int I = 0;
    int ILimit = FDIS_StringToSearchSet.Length;
    bool Found = false;

    // Ordinal, case-sensitive comparison; the first match wins on duplicates and -1 means not
    // found.
    while ((I < ILimit) && !(Found))
    {
      if (FDIS_StringToSearchSet[I] == FDIS_StringToFind)
      {
        Found = true;
      }
      else
      {
        I += 1;
      }
    }
    if (!(Found))
    {
      I = -1;
    }
    return I;
  }
}
