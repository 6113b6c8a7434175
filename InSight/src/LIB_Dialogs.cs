/*
 * Wraps MessageBox.Show for a one-button notice and for an OK/Cancel question that returns a bool.
 */
using System.Windows.Forms;

internal static class LIB_Dialogs
{
  public static void DoOKBox(string DOKB_OKBoxTitle, string DOKB_OKBoxText)
  {
    System.Windows.Forms.MessageBox.Show(DOKB_OKBoxText, DOKB_OKBoxTitle, MessageBoxButtons.OK);
  }

  public static bool DoOKCancelBox(string DOKCB_OKCancelBoxTitle, string DOKCB_OKCancelBoxText)
  {
    System.Windows.Forms.DialogResult EventResult;

    EventResult = System.Windows.Forms.MessageBox.Show(DOKCB_OKCancelBoxText, DOKCB_OKCancelBoxTitle, MessageBoxButtons.OKCancel);
    // Any result other than OK returns false.
    if (EventResult == System.Windows.Forms.DialogResult.OK)
    {
      return true;
    }
    else
    {
      return false;
    }
  }
}
