using System.Drawing;    // Grafix
using System.Windows.Forms;   // Needed for dialog boxes

static class LIB_UITools
{
    //----------------------------------------------------------------------------------------------------------------------------------
    /// <summary>   
    /// Fade-in or -out of a form; currently performs no fade
    /// </summary>  
    /// 
    /// <param name="DTP_FormToFadeRef">
    /// The reference to the Form to fade in/out
    /// </param>
    /// 
    /// <param name="DTP_DoFadeIn">
    /// The true/false flag indicating fade-IN - true if we ae fading-in, false for fade out
    /// </param>
    /// 
    /// <returns>
    /// always true
    /// </returns>
    public static bool DoTransparancyFade(Form DTP_FormToFadeRef, bool DTP_DoFadeIn)
    {
         // Both arguments are ignored and the form is left untouched, so callers get true at once,
         // with no visual change or delay.
         return true;
    } // end of DoTransparancyFade()

} // end of LIB_UITools
