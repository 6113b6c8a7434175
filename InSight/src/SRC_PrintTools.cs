/*
 * Prints a graph view. PrintGraphView shows the caller's print dialog, copies the graph handle,
 * page margin fractions, title and logo flag into static fields, and then calls Print on a new
 * PrintDocument. The PrintPage handler turns the margin fractions into a rectangle on the
 * printable area and passes it to RenderGraphView. RenderGraphView fetches the graph's export
 * image from GrafTrac, can draw a header band with a centred title and two logos scaled by
 * DrawImageWhileMaintainingAspectRatio, and draws the graph below it. Error text flows back from
 * RenderGraphView's out parameter, through a static field set by the handler, to PrintGraphView
 * once Print returns; this is why the static fields must be set before Print is called.
 */
using System;

using System.Drawing;                // Colors and Bitmap creations
using System.Drawing.Imaging;        // Access & Manipulate images
using System.Windows.Forms;          // Dialog and message box controls *
using System.Drawing.Printing;       // Printing

using GrafTrac;                      // App graph view library

using WXViewLite.Properties;         // For title logo image resource file load
using System.Drawing.Drawing2D;      // For high quality image resize

class SRC_PrintTools
{
    /// <summary>
    /// FALSE means the user cancelled the dialog, with empty error text; ERROR always comes with
    /// error text; TRUE means the page rendered without error.
    /// </summary>
    public enum PrintToolsBoolWithErrType { PTBoolWErr_FALSE, PTBoolWErr_TRUE, PTBoolWErr_ERROR };

    //----------------------------------------------------------------------------------------------------------------------------------
    public struct RealRect
    {
        /// <summary>
        /// Each side is a fraction of the page, used as an inset from that edge rather than as a
        /// coordinate; LEFT 0.1 and RIGHT 0.1 leave the middle 80% of the width for the graph.
        /// </summary>
        public float LEFT;
        public float TOP;
        public float RIGHT;
        public float BOTTOM;
    } // end of RealRect

    //----------------------------------------------------------------------------------------------------------------------------------
    private static int _PrintTools_GrafContextHandle;
    /// <summary>
    /// Set by PrintGraphView just before Print, and read by the PrintPage handler to place the
    /// graph.
    /// </summary>
    private static RealRect _PrintTools_GraphTargetPagePcntRect;

    //----------------------------------------------------------------------------------------------------------------------------------
    /// <summary>   
    /// Renders the graph view to the references specified GDI
    /// </summary>  
    /// 
    /// <param name="RGV_GraphViewGrafContextHandle">
    /// The graph view grafcontext handle
    /// </param>
    /// 
    /// <param name="RGV_GraphViewTargetGDI">
    /// The GDI to use as target
    /// </param>
    /// 
    /// <param name="RGV_GraphViewTargetRect">
    /// The rectangle within target GDI to render graph view within
    /// </param>
    /// 
    /// <param name="RGV_ErrorText">
    /// The callee allocated error text string
    /// </param>
    ///
    /// <returns>
    /// The true/false render status, FALSE - AND ERROR TEXT with failure reason
    /// </returns>
    public static bool RenderGraphView(int RGV_GraphViewGrafContextHandle,
                                       System.Drawing.Graphics RGV_GraphViewTargetGDI, RectangleF RGV_GraphViewTargetRect,
                                       out string RGV_ErrorText)
    {
        // Receives GrafTrac's failure text so it can be passed on unchanged as RGV_ErrorText.
        string RGV_APIErrorText;
        // Starting as null lets the exit block dispose the image only when GrafTrac actually
        // handed one back.
        Image RGV_GrafContextImage = null;

        // The placeholder keeps the result false unless the success line is reached, because the
        // return value is just a test for empty text.
        RGV_ErrorText = "<Undefined>";

        // The image comes from the handle stored in _PrintTools_GrafContextHandle, so
        // PrintGraphView must store it before any page is rendered.
        if (GrafTrac.API.GrafTrac_GetGrafContextImage(_PrintTools_GrafContextHandle, GrafTrac.API.ImageType.ExportImage, out RGV_GrafContextImage, out RGV_APIErrorText) == false)
        {
            RGV_ErrorText = RGV_APIErrorText;
            goto _exit_;
        }

        //------------------------------------------------------------------------------------------------------------------------
        try
        {
            // The header band is reserved only when there is a title or logos; otherwise the whole
            // target rectangle goes to the graph.
            if (_PrintTools_Title != "" || _PrintTools_ShowLogo)
            {
                // These sizes are in the target Graphics object's units and are fixed, so they do
                // not scale with the size of the target rectangle.
                int RGV_PRINTTITLE_HeaderBandHeightPX = 60;
                int RGV_PRINTTITLE_HeaderToGraphGapPX = 5;

                int RGV_PRINTTITLE_TitleHeightPX = 60;
                int RGV_PRINTTITLE_LeftLogoWidthPX = 160;

                int RGV_PRINTTITLE_LeftLogoHeightPX = 60;
                int RGV_PRINTTITLE_RightLogoWidthPX = 120;

                int RGV_PRINTTITLE_RightLogoHeightPX = 45;

                // 60 for the band plus a 5 gap, so 65 units are taken off the top of the graph
                // area.
                int RGV_PRINTTITLE_HeaderTotalHeightPX = RGV_PRINTTITLE_HeaderBandHeightPX + RGV_PRINTTITLE_HeaderToGraphGapPX;

                // With the values above none of these clamps fire; they only keep title and logo
                // heights inside the band if the sizes are changed.
                if (RGV_PRINTTITLE_TitleHeightPX > RGV_PRINTTITLE_HeaderBandHeightPX)
                {
                    RGV_PRINTTITLE_TitleHeightPX = RGV_PRINTTITLE_HeaderBandHeightPX;
                }
                if (RGV_PRINTTITLE_LeftLogoHeightPX > RGV_PRINTTITLE_HeaderBandHeightPX)
                {
                    RGV_PRINTTITLE_LeftLogoHeightPX = RGV_PRINTTITLE_HeaderBandHeightPX;
                }
                if (RGV_PRINTTITLE_RightLogoHeightPX > RGV_PRINTTITLE_HeaderBandHeightPX)
                {
                    RGV_PRINTTITLE_RightLogoHeightPX = RGV_PRINTTITLE_HeaderBandHeightPX;
                }

                // Both logos have their tops at band bottom minus the taller logo height, so they
                // share one top edge; with 60 and 45 that edge is the top of the target.
                int RGV_PRINTTITLE_MaxLogoHeightPX = RGV_PRINTTITLE_LeftLogoHeightPX;
                if (RGV_PRINTTITLE_RightLogoHeightPX > RGV_PRINTTITLE_MaxLogoHeightPX)
                {
                    RGV_PRINTTITLE_MaxLogoHeightPX = RGV_PRINTTITLE_RightLogoHeightPX;
                }

                // pixel offsets on target rect for graph
                RectangleF RGV_PRINTTITLETitleRectangleF = new RectangleF(RGV_GraphViewTargetRect.X + RGV_PRINTTITLE_LeftLogoWidthPX,
                                                                          RGV_GraphViewTargetRect.Y + RGV_PRINTTITLE_HeaderBandHeightPX - RGV_PRINTTITLE_TitleHeightPX,
                                                                          RGV_GraphViewTargetRect.Width - RGV_PRINTTITLE_LeftLogoWidthPX - RGV_PRINTTITLE_RightLogoWidthPX,
                                                                          RGV_PRINTTITLE_TitleHeightPX);

                // The left logo box is 160 by 60 at the top-left corner; e.g. for a target of
                // (50,100,700,500) the title box is (210,100,420,60), between the two logo boxes.
                RectangleF RGV_PRINTTITLELogoLeftTitleRectangleF = new RectangleF(RGV_GraphViewTargetRect.X,
                                                                                  RGV_GraphViewTargetRect.Y + RGV_PRINTTITLE_HeaderBandHeightPX - RGV_PRINTTITLE_MaxLogoHeightPX,
                                                                                  RGV_PRINTTITLE_LeftLogoWidthPX,
                                                                                  RGV_PRINTTITLE_LeftLogoHeightPX);

                // The right logo box is 120 by 45 against the right edge; for the example target
                // it is (630,100,120,45).
                RectangleF RGV_PRINTTITLELogoRightTitleRectangleF = new RectangleF(RGV_GraphViewTargetRect.X + RGV_GraphViewTargetRect.Width - RGV_PRINTTITLE_RightLogoWidthPX,
                                                                                   RGV_GraphViewTargetRect.Y + RGV_PRINTTITLE_HeaderBandHeightPX - RGV_PRINTTITLE_MaxLogoHeightPX,
                                                                                   RGV_PRINTTITLE_RightLogoWidthPX,
                                                                                   RGV_PRINTTITLE_RightLogoHeightPX);
                // adjust fro graph image
                RGV_GraphViewTargetRect.Y = RGV_GraphViewTargetRect.Y + RGV_PRINTTITLE_HeaderTotalHeightPX;
                // For the example target the graph moves to Y 165 with height 435, so the graph
                // never overlaps the header band.
                RGV_GraphViewTargetRect.Height = RGV_GraphViewTargetRect.Height - RGV_PRINTTITLE_HeaderTotalHeightPX;

                // print title text
                if (_PrintTools_Title != "")
                {
                    // The font size is given in GraphicsUnit.Pixel, so it does not follow the page
                    // units used for the rectangles.
                    Font RGV_PRINTTITLETitleTxtFont = new Font("Arial", 18, FontStyle.Bold, GraphicsUnit.Pixel);
                    SolidBrush RGV_PRINTTITLETitleTxtBrush = new SolidBrush(Color.Black);

                    // NoClip lets text longer than the title box still be drawn, and the two
                    // Center settings centre it both ways in the box.
                    StringFormat RGV_PRINTTITLETitleStringFormatStyle = new StringFormat(StringFormatFlags.NoClip);
                    RGV_PRINTTITLETitleStringFormatStyle.Alignment = StringAlignment.Center;
                    RGV_PRINTTITLETitleStringFormatStyle.LineAlignment = StringAlignment.Center;

                    RGV_GraphViewTargetGDI.DrawString(_PrintTools_Title, RGV_PRINTTITLETitleTxtFont, RGV_PRINTTITLETitleTxtBrush, RGV_PRINTTITLETitleRectangleF, RGV_PRINTTITLETitleStringFormatStyle);
                    // These GDI objects are created for each title draw and released straight
                    // after use.
                    RGV_PRINTTITLETitleStringFormatStyle.Dispose();
                    RGV_PRINTTITLETitleTxtBrush.Dispose();
                    RGV_PRINTTITLETitleTxtFont.Dispose();
                }

                if (_PrintTools_ShowLogo)
                {
                    // Each logo is fitted into its own box, keeping its proportions, rather than
                    // stretched to fill it.
                    DrawImageWhileMaintainingAspectRatio(WXViewLite.Properties.Resources.Print_Logo_TopLeft, RGV_GraphViewTargetGDI, RGV_PRINTTITLELogoLeftTitleRectangleF); 
                    DrawImageWhileMaintainingAspectRatio(WXViewLite.Properties.Resources.Print_Logo_TopRight, RGV_GraphViewTargetGDI, RGV_PRINTTITLELogoRightTitleRectangleF);
                }
            }

            // draw graph image into the remaining target rect
            RGV_GraphViewTargetGDI.DrawImage(RGV_GrafContextImage, RGV_GraphViewTargetRect);
        }
        catch (Exception CATCH_Exc)
        {
            // Any drawing failure, including one from the logo helper, becomes error text and a
            // false return.
            RGV_ErrorText = CATCH_Exc.Message;
            goto _exit_;
        }
        //------------------------------------------------------------------------------------------------------------------------

        RGV_ErrorText = ""; // success

        // The exit block runs on both the failure and success paths, so the image is released
        // either way.
        _exit_:

        if (RGV_GrafContextImage != null)
        {
            // The caller owns the image returned by GrafTrac, so it is disposed here after it has
            // been drawn.
            RGV_GrafContextImage.Dispose(); // free graph image as this is the act of getting it
        }

        // Success is known only from the empty error text.
        return (RGV_ErrorText == "");
    } // end of RenderGraphView()

    //----------------------------------------------------------------------------------------------------------------------------------
    private static void DrawImageWhileMaintainingAspectRatio(Image Source, Graphics DestinationGDI, RectangleF DestinationRect)
    {
        // Compute the appropriate ratio to use in all directions
        double width_ratio = DestinationRect.Width / Source.Size.Width;
        // Taking the smaller ratio makes the image fit in both directions; for a 200x100 logo in a
        // 160x60 box the ratios are 0.8 and 0.6, so 0.6 is used.
        double height_ratio = DestinationRect.Height / Source.Size.Height;
        double ratio = width_ratio;
        if (height_ratio < ratio)
            ratio = height_ratio;

        // Resize sizes
        RectangleF scaledrect = new RectangleF();
        // In that example the scaled size is 120x60, which leaves 40 spare units of width and none
        // of height.
        scaledrect.Width = (float)(Source.Size.Width * ratio);
        scaledrect.Height = (float)(Source.Size.Height * ratio);

        // Shift position to center of area
        scaledrect.X = (float)Math.Floor((DestinationRect.Width - scaledrect.Width) / 2);
        // The offsets are from the temporary bitmap's origin, not the destination's; in the
        // example X is floor(40/2)=20 and Y is 0.
        scaledrect.Y = (float)Math.Floor((DestinationRect.Height - scaledrect.Height) / 2);

        // Create a temporary, correctly shifted and sized bitmap
        using (Bitmap img = new Bitmap((int)DestinationRect.Width, (int)DestinationRect.Height))
        using (Graphics graphics = Graphics.FromImage(img))
        {
            // These settings affect only the drawing of the logo into the temporary bitmap; the
            // copy to the destination is not rescaled.
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;

            // Draw the original image on the new one
            graphics.DrawImage(Source, scaledrect);

            // Draw the final image on the destination surface
            DestinationGDI.DrawImageUnscaled(img, Rectangle.Round(DestinationRect));
        }
    }
    //----------------------------------------------------------------------------------------------------------------------------------
    private static PrintDocument _PrintTools_GraphTargetPrintDoc = null;
    /// <summary>
    /// Written by the PrintPage handler and read by PrintGraphView once Print returns; empty means
    /// the page rendered.
    /// </summary>
    private static string _PrintTools_PrintGraphViewErrorText = "";
    //----------------------------------------------------------------------------------------------------------------------------------
    private static string _PrintTools_Title = "";
    /// <summary>
    /// The title and logo flag are copied in by PrintGraphView, and RenderGraphView reads them to
    /// decide whether to reserve the header band.
    /// </summary>
    private static bool _PrintTools_ShowLogo = false;
    //----------------------------------------------------------------------------------------------------------------------------------
    private static void PringGraphView_PrintPageEvent(object PGVPPE_Sender, PrintPageEventArgs PGVPPE_PrintPageEventArgs)
    {
        DebugOutput.ODSN("");
        DebugOutput.WriteLineIndented("PringGraphView_PrintPageEvent() BEGIN");
        DebugOutput.ODIndentPlus(2);

        // The placeholder stays in place only until RenderGraphView writes its own text through
        // the out argument.
        _PrintTools_PrintGraphViewErrorText = "<Undefined>";

        float PGVPPE_PageTargetWidth;
        float PGVPPE_PageTargetHeight;

        DebugOutput.WriteLineIndented(".Page orientation=");
        // In landscape the printable area's width and height are swapped, so the margin fractions
        // apply to the page as it is turned.
        if (_PrintTools_GraphTargetPrintDoc.DefaultPageSettings.Landscape == true) // base print area factored to selected orientation
        {
            PGVPPE_PageTargetWidth = _PrintTools_GraphTargetPrintDoc.DefaultPageSettings.PrintableArea.Height;
            PGVPPE_PageTargetHeight = _PrintTools_GraphTargetPrintDoc.DefaultPageSettings.PrintableArea.Width;
            DebugOutput.ODSN("PORTRAIT");
        }
        else
        {
            PGVPPE_PageTargetWidth = _PrintTools_GraphTargetPrintDoc.DefaultPageSettings.PrintableArea.Width;
            PGVPPE_PageTargetHeight = _PrintTools_GraphTargetPrintDoc.DefaultPageSettings.PrintableArea.Height;
            DebugOutput.ODSN("LANDSCAPE");
        }

        DebugOutput.WriteLineIndented(".Page Width=" + PGVPPE_PageTargetWidth);
        DebugOutput.WriteLineIndented(".Page Height=" + PGVPPE_PageTargetHeight);

        // local defined target rect on page
        RectangleF PGVPPE_PrinterTargetRect = new RectangleF(PGVPPE_PageTargetWidth * _PrintTools_GraphTargetPagePcntRect.LEFT,
                                                             PGVPPE_PageTargetHeight * _PrintTools_GraphTargetPagePcntRect.TOP,
                                                             PGVPPE_PageTargetWidth * (1 - _PrintTools_GraphTargetPagePcntRect.LEFT - _PrintTools_GraphTargetPagePcntRect.RIGHT),
                                                             PGVPPE_PageTargetHeight * (1 - _PrintTools_GraphTargetPagePcntRect.TOP - _PrintTools_GraphTargetPagePcntRect.BOTTOM));

        // For a 800x1050 area with LEFT 0.1, TOP 0.1, RIGHT 0.1, BOTTOM 0.2 this rectangle is X
        // 80, Y 105, width 640, height 735.
        DebugOutput.WriteLineIndented(".Printer Target Rect=" + PGVPPE_PrinterTargetRect);

        // The aspect ratio is only logged; RenderGraphView stretches the graph image to whatever
        // rectangle it receives.
        float PGVPPE_PrinterTargetAspectRatio = PGVPPE_PrinterTargetRect.Width / PGVPPE_PrinterTargetRect.Height;
        DebugOutput.WriteLineIndented(".Printer Target Aspect Ratio=" + PGVPPE_PrinterTargetAspectRatio);

        // RenderGraphView writes the shared error field directly through the out argument, so
        // failure text is already in place when the jump is taken.
        if (RenderGraphView(_PrintTools_GrafContextHandle, PGVPPE_PrintPageEventArgs.Graphics, PGVPPE_PrinterTargetRect, out _PrintTools_PrintGraphViewErrorText) == false)
        {
            goto _exit_;
        }

        // Clearing the field tells PrintGraphView that this page succeeded.
        _PrintTools_PrintGraphViewErrorText = "";

        _exit_:

        DebugOutput.ODIndentMinus(2);
        // The logged result is the shared field, which is empty on success.
        DebugOutput.WriteLineIndented("PringGraphView_PrintPageEvent() END..." + _PrintTools_PrintGraphViewErrorText);
        DebugOutput.ODSN("");

    } // end of PringGraphView_PrintPageEvent()

    //----------------------------------------------------------------------------------------------------------------------------------
    /// <summary>   
    /// Prints the current graph
    /// </summary>  
    /// 
    /// <param name="PGV_GrafContextHandle">
    /// The GrafContext handle to print
    /// </param>
    /// 
    /// <param name="PGV_GraphTargetPagePcntRect">
    /// The output graph target page percent rectangle
    /// </param>
    /// 
    /// <param name="PGV_PrintDialogCtrlRef">
    /// The parent calle allocated printer dialog
    /// </param>
    /// 
    /// <param name="PGV_PrintGraphViewErrorText">
    /// The callee set/returned error text string
    /// </param>
    ///
    /// <returns>
    /// The status, TRUE OR FALSE AND FALSE WITH OUTPUT PARAMS AS ERROR TEXT ON FAILURE
    /// </returns>
    public static PrintToolsBoolWithErrType PrintGraphView(int PGV_GrafContextHandle, RealRect PGV_GraphTargetPagePcntRect, PrintDialog PGV_PrintDialogCtrlRef, out string PGV_PrintGraphViewErrorText, string PGV_Title, bool PGV_ShowLogo)
    {
        // Every path sets this value before reaching the exit label.
        PrintToolsBoolWithErrType PGV_FunctionReturnValue;

        // The placeholder is replaced on every return path, including cancellation.
        PGV_PrintGraphViewErrorText = "<Undefined>";

        try
        {
            // event driven method
            _PrintTools_GraphTargetPrintDoc = new PrintDocument();
            // A new document and handler are made on each call, and PrintGraphView sets the
            // handler's inputs after the dialog closes.
            _PrintTools_GraphTargetPrintDoc.PrintPage += new PrintPageEventHandler(PringGraphView_PrintPageEvent);

            // Attaching the document before ShowDialog makes the user's choices in the dialog
            // apply to this document.
            PGV_PrintDialogCtrlRef.Document = _PrintTools_GraphTargetPrintDoc;
            if (PGV_PrintDialogCtrlRef.ShowDialog() != DialogResult.OK)
            {
                // canceled, not an error
                PGV_FunctionReturnValue = PrintToolsBoolWithErrType.PTBoolWErr_FALSE;
                // Cancelling returns FALSE with empty text so callers can tell it apart from an
                // ERROR.
                PGV_PrintGraphViewErrorText = "";
                goto _exit_;
            }

            // These values must be stored before Print, because the PrintPage handler reads them
            // rather than taking them as arguments.
            _PrintTools_GrafContextHandle = PGV_GrafContextHandle;
            _PrintTools_GraphTargetPagePcntRect = PGV_GraphTargetPagePcntRect;
            _PrintTools_Title = PGV_Title;
            _PrintTools_ShowLogo = PGV_ShowLogo;

            // kick-off the print -> PringGraphView_PrintPageEvent() sets _PrintTools_PrintGraphViewErrorText on error. "" success
            _PrintTools_GraphTargetPrintDoc.Print();

            // Any non-empty text left in the field by the handler turns into an ERROR with that
            // text.
            if (_PrintTools_PrintGraphViewErrorText != "")
            {
                PGV_FunctionReturnValue = PrintToolsBoolWithErrType.PTBoolWErr_ERROR;
                PGV_PrintGraphViewErrorText = _PrintTools_PrintGraphViewErrorText;
                goto _exit_;
            }
        }
        catch (Exception PGV_Exc)
        {
            // Failures in the dialog, the document or Print itself, such as printer errors, come
            // here.
            PGV_FunctionReturnValue = PrintToolsBoolWithErrType.PTBoolWErr_ERROR;
            PGV_PrintGraphViewErrorText = PGV_Exc.Message;
            goto _exit_;
        }

        // TRUE is reached only when Print returned and the handler left the shared error field
        // empty.
        PGV_FunctionReturnValue = PrintToolsBoolWithErrType.PTBoolWErr_TRUE;
        PGV_PrintGraphViewErrorText = "";

        // A single exit point returns the status chosen by whichever path ran.
        _exit_:
        return PGV_FunctionReturnValue;
    } // end of PrintGraphView()

} // end of class
