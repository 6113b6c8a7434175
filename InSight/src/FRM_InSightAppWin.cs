/*
 * Builds the main window's fixed layout once in the constructor, then lets the user pick a folder,
 * graph a file, print it, choose a palette or switch language. Selecting a folder fills the file
 * list, and activating a file sends it through OpenDataFile. OpenDataFile detects the content type
 * and dispatches through GraphDataFile into the visible context held by GrafContextHandle. Only a
 * successful graph updates CurrentFileFQP and CurrentContentType, which then drive the status
 * text, button enabling, printing, palette changes and re-graphing. Printing builds a second
 * context on the hidden PrintPanel, using the visible one as template, prints it and disposes it.
 * Content descriptors and translations are set up before anything reads them, and the visible
 * context is disposed when the form closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using GrafTrac;
using WXViewLite.Properties;

namespace InSight
{
  /// <summary>
  /// The main window: the documents folder tree and its file list on the left, the graph context
  /// on the right, and a tool strip for print, palette and language. The layout is fixed at
  /// construction; the graph context keeps the bounds its panel had then.
  /// </summary>
  internal class FRM_InSightAppWin : Form
  {
    //  Page size the hidden print context is drawn at, in pixels (about A4 landscape)
    private const int _AppWin_PrintImageWidthPX = 1600;
    /// <summary>
    /// Used both for the hidden PrintPanel's size and for the print context's component dimensions,
    /// so the two stay the same.
    /// </summary>
    private const int _AppWin_PrintImageHeightPX = 1100;

    //  Controls
    internal ToolStrip ToolBar;
    internal ToolStripButton PrintButton;
    internal ToolStripButton SelectPalatteButton;
    internal ToolStripDropDownButton LanguageButton;
    internal StatusStrip StatusBar;
    internal ToolStripStatusLabel FileStatusLabel;
    internal SplitContainer MainSplit;
    internal SplitContainer NavSplit;
    internal TreeView FolderTree;
    internal ListView FileList;
    internal Panel GraphPanel;
    internal Panel PrintPanel;                //  Never shown: parent of the hidden print context

    //  State
    internal int GrafContextHandle = -1;
    /// <summary>
    /// Set from the selected tree node's DirectoryInfo; file list entries are combined with it to
    /// form full paths.
    /// </summary>
    internal string CurrentFolderFQP = "";
    /// <summary>
    /// Empty means nothing is graphed; it disables print and palette and blanks the status label.
    /// It is only replaced after a successful graph.
    /// </summary>
    internal string CurrentFileFQP = "";
    /// <summary>
    /// Kept in step with CurrentFileFQP; print, the status text and palette selection all use it.
    /// </summary>
    internal SRC_DataFileTools.DataFileContentType CurrentContentType = SRC_DataFileTools.DataFileContentType.FileContent_UNKNOWN;

    public FRM_InSightAppWin()
    {
      string ErrorText;

      //  Descriptors must exist before anything reads one
      SRC_DataFileTools.SetupDataFileContentDescriptors();
      // Run again on every language switch before the window is relabelled.
      SRC_DataFileTools.SetupTranslations();

      Text = _InSight_Globals.InSight_AppName;
      Icon = Resources.APPICON;
      ClientSize = new Size(1200, 800);
      StartPosition = FormStartPosition.CenterScreen;

      //  Tool strip
      PrintButton = new ToolStripButton("Print", Resources.Print_Disabled, EVENTHANDLER_PrintButton_Click);
      SelectPalatteButton = new ToolStripButton("Select palette", Resources.ViewOpt_SelectPalatte_DISABLED, EVENTHANDLER_SelectPalatteButton_Click);
      LanguageButton = new ToolStripDropDownButton("Language", Resources.Language_Enabled);
      // Each drop-down item's text is a language name; the click handler assigns that text to
      // Translation.Language, and ApplyTranslations checks the matching item.
      foreach (string LanguageName in Translation.Languages)
      {
        LanguageButton.DropDownItems.Add(LanguageName);
      }
      LanguageButton.DropDownItemClicked += EVENTHANDLER_LanguageButton_DropDownItemClicked;
      ToolBar = new ToolStrip();            //  items added afterwards: Mono leaves those of the ToolStrip(items) constructor unpainted
      ToolBar.Items.AddRange(new ToolStripItem[] { PrintButton, SelectPalatteButton, LanguageButton });

      //  Status strip
      FileStatusLabel = new ToolStripStatusLabel("");
      StatusBar = new StatusStrip { AutoSize = false, Height = 24 };     //  fixed, so the graph panel keeps its size
      StatusBar.Items.Add(FileStatusLabel);

      //  Folder tree over file list
      FolderTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = new ImageList() };
      FolderTree.ImageList.Images.Add(Resources.FOLDER_CLOSED_16X16_TRU);       //  index 0
      FolderTree.ImageList.Images.Add(Resources.FOLDER_OPEN_16X16_TRU);         //  index 1
      FolderTree.AfterSelect += EVENTHANDLER_FolderTree_AfterSelect;

      FileList = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false, HideSelection = false, SmallImageList = new ImageList() };
      FileList.SmallImageList.Images.Add(Resources.FILE_16X16_TRU);              //  index 0
      FileList.ItemActivate += EVENTHANDLER_FileList_ItemActivate;

      NavSplit = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
      NavSplit.Panel1.Controls.Add(FolderTree);
      NavSplit.Panel2.Controls.Add(FileList);

      //  Graph panel
      GraphPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
      PrintPanel = new Panel { Visible = false, Size = new Size(_AppWin_PrintImageWidthPX, _AppWin_PrintImageHeightPX) };

      MainSplit = new SplitContainer { Dock = DockStyle.Fill };
      MainSplit.Panel1.Controls.Add(NavSplit);
      MainSplit.Panel2.Controls.Add(GraphPanel);

      // The Fill-docked MainSplit is added before the strips, so the tool and status strips claim
      // their edges and the split fills what remains.
      Controls.Add(MainSplit);
      Controls.Add(PrintPanel);
      Controls.Add(ToolBar);
      Controls.Add(StatusBar);
      // Splitter distances are set only after the controls are parented and sized by the form.
      MainSplit.SplitterDistance = 300;
      NavSplit.SplitterDistance = 380;
      // Forces layout now, so GraphPanel.ClientSize is final before the graph context is created
      // from it below.
      PerformLayout();

      FormClosed += EVENTHANDLER_Form_FormClosed;

      //  Folders
      LIB_DirNavTools.LoadTreeViewWithFolderList(FolderTree, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
      // An empty tree gets no node to expand.
      if (FolderTree.Nodes.Count > 0)
      {
        FolderTree.Nodes[0].Expand();
      }

      //  The graph context, once, at the panel's size now
      if (!GrafTrac.API.GrafTrac_CreateGrafContext(GraphPanel, new Rectangle(Point.Empty, GraphPanel.ClientSize), 4, Color.White,
                                                   20, 4, 100, _InSight_Globals.InSight_Color_AtlasYellow, 0, 100,
                                                   out GrafContextHandle, out ErrorText))
      {
        // On failure the form stays open without a graph context; -1 keeps the close handler from
        // disposing one.
        GrafContextHandle = -1;
        LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, ErrorText);
      }

      // Also sets the status label, which is blank because no file is graphed yet.
      ApplyTranslations();
      // With no current file, print and palette start disabled with their disabled images.
      UpdateToolButtons();
    }

    //  Labels the window in the current language
    private void ApplyTranslations()
    {
      // Each button's text and tooltip share the same translated string.
      PrintButton.Text = PrintButton.ToolTipText = Translation.GetTranslation("Print");
      SelectPalatteButton.Text = SelectPalatteButton.ToolTipText = Translation.GetTranslation("Select palette");
      LanguageButton.Text = LanguageButton.ToolTipText = Translation.GetTranslation("Language");
      foreach (ToolStripMenuItem LanguageItem in LanguageButton.DropDownItems)
      {
        // Items added by text to a drop-down are ToolStripMenuItems, so the cast holds; only the
        // item naming the current language is checked.
        LanguageItem.Checked = (LanguageItem.Text == Translation.Language);
      }
      UpdateFileStatus();
    }

    //  Shows the graphed file's name and its content descriptor
    private void UpdateFileStatus()
    {
      if (CurrentFileFQP == "")
      {
        FileStatusLabel.Text = "";
      }
      else
      {
        // For a graphed file named run1.csv this shows "run1.csv - " followed by the descriptor of
        // its content type.
        FileStatusLabel.Text = Path.GetFileName(CurrentFileFQP) + " - " + SRC_DataFileTools.GetDataFileContentDescriptor(CurrentContentType);
      }
    }

    //  Print and palette need a graphed file
    private void UpdateToolButtons()
    {
      // Example: after a successful open both buttons enable and switch to their enabled images; a
      // failed later open leaves them enabled, because the previous file stays current.
      bool HaveGraph = (CurrentFileFQP != "");

      PrintButton.Enabled = HaveGraph;
      PrintButton.Image = HaveGraph ? Resources.Print_Enabled : Resources.Print_Disabled;
      SelectPalatteButton.Enabled = HaveGraph;
      SelectPalatteButton.Image = HaveGraph ? Resources.ViewOpt_SelectPalatte_ENABLED : Resources.ViewOpt_SelectPalatte_DISABLED;
    }

    /// <summary>
    /// Graphs a data file of a known content type into a context: the visible one (no template,
    /// revealed) or the hidden print one (the visible context as template, its title, not revealed).
    /// </summary>
    internal static bool GraphDataFile(int TargetGrafContextHandle, string DataFileFQP, SRC_DataFileTools.DataFileContentType ContentType,
                                       out string ErrorText, int TemplateGrafContextHandle = -1, string FullLegendTitleText = "", bool RevealTargetGrafContext = true)
    {
      // The two CISeries variants share one graph routine and differ only by the final flag, which
      // is true for the legacy type.
      switch (ContentType)
      {
        case SRC_DataFileTools.DataFileContentType.FileContent_S3TDataFileTempRDG:
          return SRC_DataFileTools.GraphDataFile_S3TRDG(TargetGrafContextHandle, DataFileFQP, out ErrorText, TemplateGrafContextHandle, FullLegendTitleText, true, RevealTargetGrafContext);
        case SRC_DataFileTools.DataFileContentType.FileContent_S3TDataFileTempRAW:
          return SRC_DataFileTools.GraphDataFile_S3TRAW(TargetGrafContextHandle, DataFileFQP, out ErrorText, TemplateGrafContextHandle, FullLegendTitleText, true, RevealTargetGrafContext);
        case SRC_DataFileTools.DataFileContentType.FileContent_CISeries_PanelPC:
        case SRC_DataFileTools.DataFileContentType.FileContent_CISeries_Legacy:
          return SRC_DataFileTools.GraphDataFile_CISeries(TargetGrafContextHandle, DataFileFQP, out ErrorText, TemplateGrafContextHandle, FullLegendTitleText, true, RevealTargetGrafContext,
                                                          ContentType == SRC_DataFileTools.DataFileContentType.FileContent_CISeries_Legacy);
        case SRC_DataFileTools.DataFileContentType.FileContent_Xenotest:
          return SRC_DataFileTools.GraphDataFile_Xenotest(TargetGrafContextHandle, DataFileFQP, out ErrorText, TemplateGrafContextHandle, FullLegendTitleText, true, RevealTargetGrafContext);
        default:
          // Every other type, including UNKNOWN and ERROR, fails here with its descriptor as the
          // error text.
          ErrorText = SRC_DataFileTools.GetDataFileContentDescriptor(ContentType);
          return false;
      }
    }

    /// <summary>
    /// Identifies and graphs a data file into the visible context; a failure's text is shown.
    /// </summary>
    internal void OpenDataFile(string DataFileFQP)
    {
      string ErrorText;
      SRC_DataFileTools.DataFileContentType ContentType;

      LIB_GenTools.SetCursor(Cursors.WaitCursor);
      // Detection may fill ErrorText; for FileContent_ERROR that text is the one shown below.
      ContentType = SRC_DataFileTools.GetDataFileContentType(DataFileFQP, out ErrorText);
      if (ContentType == SRC_DataFileTools.DataFileContentType.FileContent_UNKNOWN)
      {
        // An unrecognised file reports its descriptor as the error instead of any detection text.
        ErrorText = SRC_DataFileTools.GetDataFileContentDescriptor(ContentType);
      }
      else if (ContentType != SRC_DataFileTools.DataFileContentType.FileContent_ERROR)
      {
        // On failure ErrorText comes from the graph routine, and the previous current file and
        // type stay in place.
        if (GraphDataFile(GrafContextHandle, DataFileFQP, ContentType, out ErrorText))
        {
          CurrentFileFQP = DataFileFQP;
          CurrentContentType = ContentType;
          // Cleared so a successful open shows no dialog.
          ErrorText = "";
        }
      }
      // The cursor is restored before any message box appears.
      LIB_GenTools.RestoreCursor();

      UpdateFileStatus();
      UpdateToolButtons();
      if (ErrorText != "")
      {
        LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, ErrorText);
      }
    }

    /// <summary>
    /// Creates the hidden print context and graphs the current file into it, the visible context
    /// as template and the file name as full legend title, sized for the page. -1 on failure.
    /// </summary>
    internal int CreatePrintGrafContext(out string ErrorText)
    {
      int PrintGrafContextHandle;
      string DisposeErrorText;

      if (!GrafTrac.API.GrafTrac_CreateGrafContext(PrintPanel, new Rectangle(Point.Empty, PrintPanel.Size), 4, Color.White,
                                                   20, 4, 100, _InSight_Globals.InSight_Color_AtlasYellow, 0, 100,
                                                   out PrintGrafContextHandle, out ErrorText))
      {
        return -1;
      }
      // The visible context serves as template, the file name as full legend title, and false
      // keeps the print context hidden.
      if (!GraphDataFile(PrintGrafContextHandle, CurrentFileFQP, CurrentContentType, out ErrorText, GrafContextHandle, Path.GetFileName(CurrentFileFQP), false)
          || !GrafTrac.API.GrafTrac_SetGrafContextComponentDimensions(PrintGrafContextHandle, true, _AppWin_PrintImageWidthPX, _AppWin_PrintImageHeightPX, true, true, out ErrorText))
      {
        // The dispose error is discarded so ErrorText still holds the graph or sizing failure.
        GrafTrac.API.GrafTrac_DisposeGrafContext(PrintGrafContextHandle, out DisposeErrorText);
        return -1;
      }
      return PrintGrafContextHandle;
    }

    //  ---- Event handlers ----

    private void EVENTHANDLER_FolderTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
      string ErrorText;
      // Nodes whose Tag is not a DirectoryInfo are ignored, leaving the current folder unchanged.
      DirectoryInfo Folder = e.Node.Tag as DirectoryInfo;

      if (Folder != null)
      {
        CurrentFolderFQP = Folder.FullName;
        if (!LIB_DirNavTools.LoadListCtrlWithFileNames(FileList, null, CurrentFolderFQP, "", "", out ErrorText))
        {
          LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, ErrorText);
        }
      }
    }

    private void EVENTHANDLER_FileList_ItemActivate(object sender, EventArgs e)
    {
      if (FileList.SelectedItems.Count > 0)
      {
        // List items hold bare file names, so the full path is rebuilt from the current folder.
        OpenDataFile(Path.Combine(CurrentFolderFQP, FileList.SelectedItems[0].Text));
      }
    }

    private void EVENTHANDLER_PrintButton_Click(object sender, EventArgs e)
    {
      string ErrorText;
      string DisposeErrorText;
      int PrintGrafContextHandle;

      LIB_GenTools.SetCursor(Cursors.WaitCursor);
      PrintGrafContextHandle = CreatePrintGrafContext(out ErrorText);
      LIB_GenTools.RestoreCursor();
      // When creation fails, ErrorText from CreatePrintGrafContext falls through to the message
      // box below.
      if (PrintGrafContextHandle != -1)
      {
        using (PrintDialog ThePrintDialog = new PrintDialog { UseEXDialog = true })
        {
          SRC_PrintTools.RealRect PageInsets = new SRC_PrintTools.RealRect { LEFT = 0.05f, TOP = 0.05f, RIGHT = 0.05f, BOTTOM = 0.05f };
          // Any result other than PTBoolWErr_ERROR counts as no error and clears the text.
          if (SRC_PrintTools.PrintGraphView(PrintGrafContextHandle, PageInsets, ThePrintDialog, out ErrorText, Path.GetFileName(CurrentFileFQP), true)
              != SRC_PrintTools.PrintToolsBoolWithErrType.PTBoolWErr_ERROR)
          {
            ErrorText = "";
          }
        }
        // The print context is disposed after every print attempt, whatever its outcome.
        GrafTrac.API.GrafTrac_DisposeGrafContext(PrintGrafContextHandle, out DisposeErrorText);
      }
      if (ErrorText != "")
      {
        LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, ErrorText);
      }
    }

    private void EVENTHANDLER_SelectPalatteButton_Click(object sender, EventArgs e)
    {
      // Only .COL files are offered, starting in the application folder.
      using (OpenFileDialog PalatteFileDialog = new OpenFileDialog { InitialDirectory = _InSight_Globals.InSight_AppPath, Filter = "Color palette (*.COL)|*.COL" })
      {
        if (PalatteFileDialog.ShowDialog(this) == DialogResult.OK)
        {
          // Only the file name is passed on, not the full path.
          SelectPalatte(Path.GetFileName(PalatteFileDialog.FileName));
        }
      }
    }

    /// <summary>
    /// Makes a palette file of the application folder the current content type's palette and
    /// graphs the current file again with it.
    /// </summary>
    internal void SelectPalatte(string PalatteFileName)
    {
      string ErrorText;

      // The palette is bound to the current content type; on failure nothing is re-graphed.
      if (!SRC_DataFileTools.SetDataFileContentPreferredColorPalatte(CurrentContentType, PalatteFileName, out ErrorText))
      {
        LIB_Dialogs.DoOKBox(_InSight_Globals.InSight_AppName, ErrorText);
      }
      else
      {
        // Re-opening detects the type again and redraws the current file with the new palette.
        OpenDataFile(CurrentFileFQP);
      }
    }

    private void EVENTHANDLER_LanguageButton_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      // The clicked item's text is the language name added when the drop-down was built.
      Translation.Language = e.ClickedItem.Text;
      // Translations are rebuilt before relabelling so ApplyTranslations reads the new language.
      SRC_DataFileTools.SetupTranslations();
      ApplyTranslations();
      if (CurrentFileFQP != "")
      {
        // The current file is graphed again after the switch; with nothing graphed, nothing is
        // opened.
        OpenDataFile(CurrentFileFQP);
      }
    }

    private void EVENTHANDLER_Form_FormClosed(object sender, FormClosedEventArgs e)
    {
      string ErrorText;

      if (GrafContextHandle != -1)
      {
        GrafTrac.API.GrafTrac_DisposeGrafContext(GrafContextHandle, out ErrorText);
        // Reset after disposing so the handle is never disposed twice.
        GrafContextHandle = -1;
      }
    }
  }
}
