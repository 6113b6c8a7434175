/*
 * Runs the real main window in the test process. The constructor loads globals and a test
 * language, copies the sample files into a fresh folder, starts the timer and only then builds and
 * shows the window. Tests call the window's private handlers by reflection and pump messages after
 * each, so the handler's effects are in place before the asserts. An empty BoxTexts means that no
 * box or dialog came up. Dispose closes the window unless the test has already closed it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using InSight;
using Xunit;
using static SRC_DataFileTools;

/// <summary>
/// The main window, one job a test, driven through its own handlers on a copy of the data files
/// in tests/InSight.Tests/data. Message boxes and dialogs the window opens are closed by a timer
/// that runs inside their modal loop and keeps their texts, so a test never waits on one.
/// </summary>
public class InSightAppWinTests : IDisposable
{
    /// <summary>
    /// Must match the Attribute:Name written into the language file; the switch test finds the menu
    /// item by this text.
    /// </summary>
    private const string TestLanguage = "Testish";
    private readonly string DataFolder = TestGlobals.NewTempFolder();
    private readonly List<string> BoxTexts = new List<string>();
    /// <summary>
    /// A Windows Forms timer, so its Tick runs on this thread whenever messages are pumped, whether
    /// by DoEvents or by a dialog's own loop.
    /// </summary>
    private readonly Timer BoxCloser = new Timer { Interval = 250 };
    private readonly FRM_InSightAppWin AppWin;

    public InSightAppWinTests()
    {
        TestGlobals.Init();
        AddTestLanguage();
        // Every test works on its own copy of the sample files.
        foreach (string DataFQP in Directory.GetFiles(FindDataFolder()))
        {
            File.Copy(DataFQP, Path.Combine(DataFolder, Path.GetFileName(DataFQP)));
        }
        // Started before the window is built, so a box raised during construction or Show is
        // closed as well.
        BoxCloser.Tick += CloseModalBoxes;
        BoxCloser.Start();
        AppWin = new FRM_InSightAppWin();
        AppWin.Show();
        // Lets the messages raised by Show run before the first test step.
        Application.DoEvents();
    }

    public void Dispose()
    {
        // The closing test closes the window itself, and a second Close on a disposed form would
        // throw.
        if (!AppWin.IsDisposed)
        {
            AppWin.Close();
            AppWin.Dispose();
        }
        BoxCloser.Dispose();
    }

    //  ---- Helpers ----

    private static string FindDataFolder()
    {
        // Walks up from the test binaries' folder until a folder holds data/s3t_temps.rdg, and
        // throws if none up to the root does.
        for (DirectoryInfo Dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); Dir != null; Dir = Dir.Parent)
        {
            if (File.Exists(Path.Combine(Dir.FullName, "data", "s3t_temps.rdg")))
            {
                return Path.Combine(Dir.FullName, "data");
            }
        }
        throw new DirectoryNotFoundException("tests/InSight.Tests/data");
    }

    /// <summary>
    /// Loads the test language once a run from a folder of its own (the Translations folder is
    /// loaded by InitGlobals_InSight, and a second load of a name stops on a message box).
    /// </summary>
    private static void AddTestLanguage()
    {
        if (!Translation.Languages.Contains(TestLanguage))
        {
            string LanguageFolder = TestGlobals.NewTempFolder();
            // Each line is a quoted key, a colon and a quoted value; the name attribute names the
            // language, and the other keys are texts that the switch test checks.
            File.WriteAllText(Path.Combine(LanguageFolder, "Test.lng"),
                "\"Attribute:Name\" : \"" + TestLanguage + "\"\r\n" +
                "\"Print\" : \"Testish draft\",\r\n" + // a key listed twice: the later entry holds
                "\"Print\" : \"Testish print\",\r\n" +
                "\"Xenotest Data\" : \"Testish Xenotest data\",\r\n" +
                "\"CHT\" : \"Testish CHT\"\r\n", Encoding.UTF8);
            Translation.SetupTranslation(LanguageFolder);
        }
    }

    //  Closes every form but the window (message boxes, print and file dialogs), keeping its texts
    private void CloseModalBoxes(object sender, EventArgs e)
    {
        // Copied to a list first, because closing a form changes Application.OpenForms while it is
        // being enumerated.
        foreach (Form Box in Application.OpenForms.Cast<Form>().Where(F => F != AppWin && F.Visible).ToList())
        {
            // The caption comes first, so a test can tell the app's own boxes by the app name and
            // "|" prefix; a null string field adds an empty entry.
            BoxTexts.Add(Box.Text + "|" + string.Join("|", Box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(F => F.FieldType == typeof(string)).Select(F => F.GetValue(Box) as string)));
            Box.Close();
        }
    }

    private void Invoke(string HandlerName, params object[] Args)
    {
        // A handler is private, so it is found by name; anything it throws arrives wrapped in a
        // TargetInvocationException.
        typeof(FRM_InSightAppWin).GetMethod(HandlerName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(AppWin, Args);
        Application.DoEvents();
    }

    private void SelectDataFolder()
    {
        // The handler reads the folder from the node's DirectoryInfo Tag; the image index is 0 and
        // the selected image index is 1.
        TreeNode DataNode = new TreeNode("data", 0, 1) { Tag = new DirectoryInfo(DataFolder) };
        AppWin.FolderTree.Nodes.Add(DataNode);
        AppWin.FolderTree.SelectedNode = DataNode;
        Application.DoEvents();
        if (AppWin.CurrentFolderFQP != DataFolder)
        {
            //  the event did not come (no handle yet): the handler directly
            Invoke("EVENTHANDLER_FolderTree_AfterSelect", AppWin.FolderTree, new TreeViewEventArgs(DataNode));
        }
    }

    private void OpenFile(string FileName)
    {
        foreach (ListViewItem Item in AppWin.FileList.Items)
        {
            // Only the named item stays selected, so the activate handler opens that one file.
            Item.Selected = (Item.Text == FileName);
        }
        Invoke("EVENTHANDLER_FileList_ItemActivate", AppWin.FileList, EventArgs.Empty);
    }

    private List<CheckBox> GroupCheckboxes()
    {
        List<CheckBox> Found = new List<CheckBox>();
        // An explicit stack, so the boxes come out in no particular screen order; the callers only
        // test membership.
        Stack<Control> ToVisit = new Stack<Control>(new Control[] { AppWin.GraphPanel });
        while (ToVisit.Count > 0)
        {
            Control Ctl = ToVisit.Pop();
            if (Ctl is CheckBox) { Found.Add((CheckBox)Ctl); }
            foreach (Control Child in Ctl.Controls) { ToVisit.Push(Child); }
        }
        return Found;
    }

    private List<string> GroupNames() => GroupCheckboxes().Select(C => C.Text).ToList();

    private void AssertGraphed(string FileName, DataFileContentType ContentType, params string[] Groups)
    {
        SelectDataFolder();
        OpenFile(FileName);
        // Any box here means that opening the file raised a message.
        Assert.True(BoxTexts.Count == 0, string.Join("\n", BoxTexts));
        Assert.Equal(Path.Combine(DataFolder, FileName), AppWin.CurrentFileFQP);
        Assert.Equal(ContentType, AppWin.CurrentContentType);
        // The status label reads "name - descriptor", the same text that the language test checks
        // after translation.
        Assert.Equal(FileName + " - " + GetDataFileContentDescriptor(ContentType), AppWin.FileStatusLabel.Text);
        Assert.True(AppWin.PrintButton.Enabled && AppWin.SelectPalatteButton.Enabled);
        List<string> Names = GroupNames();
        // Only the named groups are checked; a file may have more groups than are listed.
        foreach (string Group in Groups)
        {
            Assert.Contains(Group, Names);
        }
    }

    //  ---- Tests ----

    [Fact]
    public void AppWin_Constructs()
    {
        Assert.Equal(_InSight_Globals.InSight_AppName, AppWin.Text);
        Assert.NotNull(AppWin.Icon);
        Assert.NotEqual(-1, AppWin.GrafContextHandle);
        // The first root node of the folder tree is the user's Documents folder.
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), AppWin.FolderTree.Nodes[0].Text);
        Assert.False(AppWin.PrintButton.Enabled);
        Assert.False(AppWin.SelectPalatteButton.Enabled);
        Assert.Contains("English", AppWin.LanguageButton.DropDownItems.Cast<ToolStripItem>().Select(I => I.Text));
        Assert.True(BoxTexts.Count == 0, string.Join("\n", BoxTexts));
    }

    [Fact]
    public void AppWin_FolderSelectListsFiles()
    {
        SelectDataFolder();
        List<string> Listed = AppWin.FileList.Items.Cast<ListViewItem>().Select(I => I.Text).ToList();
        Assert.Equal(Directory.GetFiles(DataFolder).Select(Path.GetFileName).OrderBy(N => N), Listed.OrderBy(N => N));
        // Every listed file uses image 0.
        Assert.All(AppWin.FileList.Items.Cast<ListViewItem>(), I => Assert.Equal(0, I.ImageIndex));
    }

    [Fact]
    public void AppWin_OpensS3TRDG() => AssertGraphed("s3t_temps.rdg", DataFileContentType.FileContent_S3TDataFileTempRDG, "T01", "T02", "T03");

    [Fact]
    public void AppWin_OpensS3TRAW() => AssertGraphed("s3t_raw.raw", DataFileContentType.FileContent_S3TDataFileTempRAW, "S3T_RAWTEMP", "S3T_TAGTEMP");

    [Fact]
    public void AppWin_OpensCIPanelPC() => AssertGraphed("ci4000_panelpc.csv", DataFileContentType.FileContent_CISeries_PanelPC, "CHT");

    [Fact]
    public void AppWin_OpensCILegacy() => AssertGraphed("ci3000_legacy.csv", DataFileContentType.FileContent_CISeries_Legacy, "CHT");

    [Fact]
    public void AppWin_OpensXenotest() => AssertGraphed("xenotest_alpha.csv", DataFileContentType.FileContent_Xenotest, "CHT", "Irr");

    [Fact]
    public void AppWin_UnknownFileShowsItsDescriptor()
    {
        SelectDataFolder();
        OpenFile("notes.txt");
        // Exactly one box, the message for the unknown file.
        Assert.Single(BoxTexts);
        Assert.StartsWith(_InSight_Globals.InSight_AppName + "|", BoxTexts[0]);
        Assert.Contains(GetDataFileContentDescriptor(DataFileContentType.FileContent_UNKNOWN), BoxTexts[0]);
        // Nothing is opened: the file path and the status label stay empty and printing stays off.
        Assert.Equal("", AppWin.CurrentFileFQP);
        Assert.Equal("", AppWin.FileStatusLabel.Text);
        Assert.False(AppWin.PrintButton.Enabled);
    }

    [Fact]
    public void AppWin_PalatteChoiceColoursNextGraph()
    {
        // Three colours whose red, green and blue values all differ, so each one can be found
        // again among the checkbox colours.
        Color[] PalatteColors = { Color.FromArgb(10, 200, 30), Color.FromArgb(20, 30, 220), Color.FromArgb(200, 100, 10) };
        string PalatteFileName = "InSightAppWinTests.COL";
        string PalatteFQP = Path.Combine(_InSight_Globals.InSight_AppPath, PalatteFileName);
        using (BinaryWriter Writer = new BinaryWriter(File.Create(PalatteFQP)))
        {
            // The last record ends the file.
            foreach (Color PalatteColor in PalatteColors)
            {
                // Ten bytes a record, holding the colour's blue, green and red in the last three;
                // the first seven are written just as shown.
                Writer.Write(new byte[] { 0x00, 0x05, 0x05, 0, 0, 0, 0, PalatteColor.B, PalatteColor.G, PalatteColor.R });
            }
        }
        try
        {
            AssertGraphed("s3t_temps.rdg", DataFileContentType.FileContent_S3TDataFileTempRDG, "T01");
            AppWin.SelectPalatte(PalatteFileName);
            Application.DoEvents();
            Assert.True(BoxTexts.Count == 0, string.Join("\n", BoxTexts));
            // A palette colour may go to a box's text or to its background, so both are collected.
            List<int> CheckboxColors = GroupCheckboxes().SelectMany(C => new[] { C.ForeColor.ToArgb(), C.BackColor.ToArgb() }).ToList();
            foreach (Color PalatteColor in PalatteColors)
            {
                Assert.Contains(PalatteColor.ToArgb(), CheckboxColors);
            }
        }
        finally
        {
            // Runs even when an assert fails: it sets this content type's palette entry in the INI
            // file to that file name, then deletes the test palette.
            LIB_INITools.WriteINIKeyInfo(_InSight_Globals.InSight_AppINIFileFQP, "ColorPalatteFiles", "FileContent_S3TDataFileTempRDG", "WXView_S3TTempData.COL");
            File.Delete(PalatteFQP);
        }
    }

    [Fact]
    public void AppWin_LanguageSwitchTranslates()
    {
        try
        {
            AssertGraphed("xenotest_alpha.csv", DataFileContentType.FileContent_Xenotest, "CHT");
            ToolStripItem TestItem = AppWin.LanguageButton.DropDownItems.Cast<ToolStripItem>().Single(I => I.Text == TestLanguage);
            // The handler is called with a click on the test language's own menu item.
            Invoke("EVENTHANDLER_LanguageButton_DropDownItemClicked", AppWin.LanguageButton, new ToolStripItemClickedEventArgs(TestItem));
            Assert.True(BoxTexts.Count == 0, string.Join("\n", BoxTexts));
            Assert.Equal(TestLanguage, Translation.Language);
            // The later of the two Print entries is the one that takes effect.
            Assert.Equal("Testish print", AppWin.PrintButton.Text);
            // The status label is rebuilt with the translated descriptor.
            Assert.Equal("xenotest_alpha.csv - Testish Xenotest data", AppWin.FileStatusLabel.Text);
            Assert.Contains("Testish CHT", GroupNames());
            // The group's old untranslated name is gone, not kept beside the new one.
            Assert.DoesNotContain("CHT", GroupNames());
        }
        finally
        {
            // Switches back to English and reloads the translations even after a failure, so the
            // tests that follow see English texts.
            Translation.Language = "English";
            SetupTranslations();
        }
    }

    [Fact]
    public void AppWin_PrintedPageDrawing()
    {
        AssertGraphed("s3t_temps.rdg", DataFileContentType.FileContent_S3TDataFileTempRDG, "T01");

        //  The print handler: the hidden context graphed and disposed, its dialog closed unprinted
        Invoke("EVENTHANDLER_PrintButton_Click", AppWin.PrintButton, EventArgs.Empty);
        // Exactly one box, the print dialog closed by the timer.
        Assert.Single(BoxTexts);
        // Its caption is not the app name, so it is not one of the app's error boxes.
        Assert.False(BoxTexts[0].StartsWith(_InSight_Globals.InSight_AppName + "|"), BoxTexts[0]);

        //  The page drawing of the hidden context, as PrintGraphView sets it up for its page handler
        string ErrorText;
        int PrintHandle = AppWin.CreatePrintGrafContext(out ErrorText);
        // A handle of -1 means the context was not created, and ErrorText says why.
        Assert.True(PrintHandle != -1, ErrorText);
        try
        {
            // Private static fields read by the page drawing, so they are set by reflection.
            typeof(SRC_PrintTools).GetField("_PrintTools_GrafContextHandle", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, PrintHandle);
            typeof(SRC_PrintTools).GetField("_PrintTools_Title", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "s3t_temps.rdg");
            typeof(SRC_PrintTools).GetField("_PrintTools_ShowLogo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
            using (Bitmap Page = new Bitmap(850, 1100))
            {
                using (Graphics PageGDI = Graphics.FromImage(Page))
                {
                    PageGDI.Clear(Color.White);
                    // The target spans x 42 to 807 and y 55 to 1045, which the pixel checks below
                    // split into bands.
                    Assert.True(SRC_PrintTools.RenderGraphView(PrintHandle, PageGDI, new RectangleF(42, 55, 765, 990), out ErrorText), ErrorText);
                }
                Func<int, int, int, int, int> NonWhite = (X0, Y0, X1, Y1) =>
                    Enumerable.Range(X0, X1 - X0).SelectMany(X => Enumerable.Range(Y0, Y1 - Y0).Select(Y => Page.GetPixel(X, Y).ToArgb()))
                        .Count(Argb => Argb != Color.White.ToArgb());
                // Looks in the top 60 pixels of the target, y 55 to 115, away from its left and
                // right edges.
                Assert.True(NonWhite(202, 55, 687, 115) > 0, "no title drawn");       //  the title band
                Assert.True(NonWhite(42, 120, 807, 1045) > 1000, "no graph drawn");    //  the graph image below it
                // Rows 0 to 49 lie wholly above the target's top edge at 55.
                Assert.Equal(0, NonWhite(0, 0, 850, 50));                               //  nothing above the target
            }
        }
        finally
        {
            // Disposed in finally, so a failed assert leaves no print context behind.
            Assert.True(GrafTrac.API.GrafTrac_DisposeGrafContext(PrintHandle, out ErrorText), ErrorText);
        }
    }

    [Fact]
    public void AppWin_ClosingDisposesContext()
    {
        int Handle = AppWin.GrafContextHandle;
        AppWin.Close();
        // Closing the window disposes its context and sets the handle to -1.
        Assert.Equal(-1, AppWin.GrafContextHandle);
        string ErrorText;
        // The old handle no longer names a context, so disposing it again fails.
        Assert.False(GrafTrac.API.GrafTrac_DisposeGrafContext(Handle, out ErrorText));
    }
}
