/*
 * Drives the graph-context API end to end against a real Form. Each test writes a small source
 * into its own temp folder, creates a context, adds field groups, connects the source and places
 * the navigator window. It then inspects the ZedGraph panes, checkboxes and images that the
 * context puts into the form. A context is found again by walking the form's controls for the
 * panel whose Tag holds its handle, and its charts by their names. Every handle created is kept in
 * a list that Dispose releases before the form goes, so a failing test leaves no context behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Chart = dotnetCHARTING.WinForms.Chart;
using Xunit;
using ZedGraph;
using static GrafTrac.API;

/// <summary>
/// LIB_GrafContextTools through GrafTrac.API, on contexts in a Form fed by delimited and
/// fixed-width text files over the ODBC text driver stand-in. Record i of every source holds
/// TESTTIME = i, T01 = 40.5 + i, IRR = 500 + i (empty, so NULL, for every tenth record),
/// RAW1 = 10 + i and RAW2 = 20 + i.
/// </summary>
public class GrafContextToolsTests : IDisposable
{
    /// <summary>
    /// With 100 records a percent of the source equals a record index, so a window at 50 with scope
    /// 20 covers records 50 to 69.
    /// </summary>
    private const int RecCount = 100;
    /// <summary>
    /// Error text for any handle that names no live context; the tests compare it whole, not by
    /// prefix.
    /// </summary>
    private const string InvalidHandle = "Invalid GrafContext handle";
    /// <summary>
    /// Large enough to hold the 880 by 640 context rectangle that CreateContext asks for.
    /// </summary>
    private readonly Form TestForm = new Form { Width = 900, Height = 700 };
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own folder
    /// and its own handle list.
    /// </summary>
    private readonly string DataFolder = TestGlobals.NewTempFolder();
    private readonly List<int> Handles = new List<int>();

    /// <summary>
    /// The form is shown before any context is created, so the panels added later go onto a visible
    /// form.
    /// </summary>
    public GrafContextToolsTests() { TestForm.Show(); }

    public void Dispose()
    {
        // A handle can be in the list twice or be disposed already by its test; such a call
        // returns false and its error is dropped rather than failing Dispose.
        foreach (int Handle in Handles) { GrafTrac_DisposeGrafContext(Handle, out _); }
        TestForm.Dispose();
    }

    /// <summary>
    /// Fails the test with the API's own error text as the message, so a refused call shows why.
    /// </summary>
    private static void Ok(bool Result, string ErrorText) => Assert.True(Result, ErrorText);

    /// <summary>
    /// Every tenth record (0, 10, 20, …) gets an empty IRR field, read as NULL; for example Irr(7)
    /// is "507" and Irr(10) is "".
    /// </summary>
    private static string Irr(int i) => (i % 10 == 0) ? "" : (500 + i).ToString();

    /// <summary>
    /// Writes a header line and RecCount semicolon-separated records, plus a schema naming each
    /// column's type, then builds the address info for the pair. Record 3, for example, is
    /// "01.05.2012;13:45:10;3;43.5;503;13;23", with T01 built as the integer 40 + i followed by
    /// ".5".
    /// </summary>
    private DBToolsDataSourceAddressInfoType WriteDelimitedSource(string Name)
    {
        string DataFQP = Path.Combine(DataFolder, Name + ".csv"), SchemaFQP = Path.Combine(DataFolder, Name + ".sch");
        File.WriteAllLines(DataFQP, new[] { "S3T_DATE;S3T_TIME;TestTime;T01;IRR;RAW1;RAW2" }.Concat(
            Enumerable.Range(0, RecCount).Select(i => $"01.05.2012;13:45:10;{i};{40 + i}.5;{Irr(i)};{10 + i};{20 + i}")));
        // DecimalSymbol matches the dot written into T01. Single holds every value written here
        // exactly (the largest T01 is 139.5), so the tests can compare the doubles read back with
        // Assert.Equal.
        File.WriteAllLines(SchemaFQP, new[] { "Format=Delimited(;)", "ColNameHeader=True", "DecimalSymbol=.",
            "Col1=S3T_DATE DateTime", "Col2=S3T_TIME DateTime", "Col3=TestTime Single", "Col4=T01 Single",
            "Col5=IRR Single", "Col6=RAW1 Single", "Col7=RAW2 Single" });
        Ok(GrafTrac_BuildDataSourceAddressInfo_DELIMTEXT(DataFQP, SchemaFQP, 0, 0, out var Address, out string ErrorText), ErrorText);
        return Address;
    }

    /// <summary>
    /// Writes five right-aligned 8-character columns with no header line. Record 3's T01 field is
    /// 43.5 padded to 8 characters, and an empty IRR becomes eight spaces.
    /// </summary>
    private DBToolsDataSourceAddressInfoType WriteFixedWidthSource(string Name)
    {
        string DataFQP = Path.Combine(DataFolder, Name + ".dat"), SchemaFQP = Path.Combine(DataFolder, Name + ".sch");
        var Data = new StringBuilder();
        for (int i = 0; i < RecCount; i++)
        {
            Data.Append($"{i,8}{40 + i + 0.5,8:0.0}{Irr(i),8}{10 + i,8}{20 + i,8}\r\n");
        }
        File.WriteAllText(DataFQP, Data.ToString());
        File.WriteAllLines(SchemaFQP, new[] { "Format=FixedLength", "ColNameHeader=False", "DecimalSymbol=.",
            "Col1=TESTTIME Single Width 8", "Col2=T01 Single Width 8", "Col3=IRR Single Width 8",
            "Col4=RAW1 Single Width 8", "Col5=RAW2 Single Width 8" });
        Ok(GrafTrac_BuildDataSourceAddressInfo_FIXEDTEXT(DataFQP, SchemaFQP, 42, 0, out var Address, out string ErrorText), ErrorText);
        return Address;
    }

    private int CreateContext()
    {
        // The last two numbers are the navigator window's starting position and scope in percent:
        // here 0 and 100, while the navigator test passes 50 and 20 and reads them back.
        Ok(GrafTrac_CreateGrafContext(TestForm, new Rectangle(0, 0, 880, 640), 4, Color.White, 20, 4, 128, Color.Blue, 0, 100,
            out int Handle, out string ErrorText), ErrorText);
        Handles.Add(Handle);
        return Handle;
    }

    /// <summary>
    /// Builds a group value from a name, a field pattern, a colour, a Y axis and the dash flag,
    /// then attaches that value to the context.
    /// </summary>
    private static void AddGroup(int Handle, string Name, string Fields, Color FieldColor, GraphYAxisIDType YAxis, bool Dashed)
    {
        Ok(GrafTrac_PopulateDataSourceFieldGroup(Name, Fields, FieldColor, YAxis, Dashed, out var Group, out string ErrorText), ErrorText);
        Ok(GrafTrac_AddDataSourceFieldGroupToGrafTracContext(Handle, Group, out ErrorText), ErrorText);
    }

    /// <summary>A context on the source with three groups and their checkboxes, the navigator
    /// window on records 50 to 69, read and shown.</summary>
    private int CreateConnectedContext(DBToolsDataSourceAddressInfoType Source)
    {
        int Handle = CreateContext();
        AddGroup(Handle, "Temperature", "T01", Color.Red, GraphYAxisIDType.YAxis_TemperatureHumidity, false);
        AddGroup(Handle, "Irradiance", "IRR", Color.Orange, GraphYAxisIDType.YAxis_Irradiance, true);
        // A pattern group gives one curve for each matching field, each with the group's label, so
        // three groups make four curves.
        AddGroup(Handle, "Raw", "RAW%", Color.Green, GraphYAxisIDType.YAxis_TemperatureHumidity, false);
        // Called once the three groups are in place; the checkbox test expects one box per group,
        // in the order the groups were added.
        Ok(GrafTrac_SetupDataSourceFieldGroupCheckboxes(Handle, 3, "Arial", 10, out string ErrorText), ErrorText);
        Ok(GrafTrac_ConnectDataSourceToGrafContext(Handle, Source, out ErrorText), ErrorText);
        // Scope is set first, then the window's left edge; with 100 records, 20% at 50% covers
        // records 50 to 69.
        Ok(GrafTrac_SetGrafNavScopeFine(Handle, 20, out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafNavPositionFine(Handle, 50, out ErrorText), ErrorText);
        // Data is read only by this update; all three flags are on here, while the move test
        // re-reads the view with only the second flag set.
        Ok(GrafTrac_UpdateGrafContext(Handle, true, true, true, out ErrorText), ErrorText);
        return Handle;
    }

    /// <summary>
    /// Depth first, each control before its own children, so controls at any depth under the panel
    /// are found.
    /// </summary>
    private static IEnumerable<Control> Descendants(Control Parent) =>
        Parent.Controls.Cast<Control>().SelectMany(Child => new[] { Child }.Concat(Descendants(Child)));

    /// <summary>
    /// Each context adds a panel named GrafPanel directly to the form, with its handle in Tag;
    /// Single fails the test if a handle's panel is missing or appears twice.
    /// </summary>
    private Control GrafPanel(int Handle) =>
        TestForm.Controls.Cast<Control>().Single(Panel => Panel.Name == "GrafPanel" && (int)Panel.Tag == Handle);

    private Chart View(int Handle) => Descendants(GrafPanel(Handle)).OfType<Chart>().Single(C => C.Name == "GrafView");
    private Chart Nav(int Handle) => Descendants(GrafPanel(Handle)).OfType<Chart>().Single(C => C.Name == "GrafNavStrip");
    private CheckBox[] CheckBoxes(int Handle) => Descendants(GrafPanel(Handle)).OfType<CheckBox>().ToArray();

    /// <summary>
    /// Curve labels in CurveList order, which follows the order of the groups and then the order of
    /// the fields within a group.
    /// </summary>
    private static string[] Labels(Chart Target) => Target.GraphPane.CurveList.Select(Curve => Curve.Label.Text).ToArray();
    private static double[] Xs(CurveItem Curve) => Enumerable.Range(0, Curve.Points.Count).Select(i => Curve.Points[i].X).ToArray();
    private static double[] Ys(CurveItem Curve) => Enumerable.Range(0, Curve.Points.Count).Select(i => Curve.Points[i].Y).ToArray();
    /// <summary>
    /// Expected values for records First to First + Count - 1, optionally filtered. Range(50, 20, i
    /// =&gt; i, i =&gt; i % 10 != 0) gives 51 to 59 and 61 to 69, the X values left once records 50
    /// and 60 with NULL irradiance are dropped.
    /// </summary>
    private static double[] Range(int First, int Count, Func<int, double> Value, Func<int, bool> Where = null) =>
        Enumerable.Range(First, Count).Where(Where ?? (i => true)).Select(Value).ToArray();

    /// <summary>
    /// Runs the same assertions on both file formats, which hold the same values record for record.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UpdatePutsSourceOnNavigatorAndWindowOnView(bool FixedWidth)
    {
        int Handle = CreateConnectedContext(FixedWidth ? WriteFixedWidthSource("fixed") : WriteDelimitedSource("delimited"));

        Assert.True(GrafPanel(Handle).Visible);
        // The navigator shows the whole source, the view the records under its window.
        foreach (var (Target, First, Count) in new[] { (Nav(Handle), 0, RecCount), (View(Handle), 50, 20) })
        {
            Assert.Equal(new[] { "Temperature", "Irradiance", "Raw", "Raw" }, Labels(Target));
            CurveList Curves = Target.GraphPane.CurveList;
            Assert.Equal(Range(First, Count, i => i), Xs(Curves[0]));
            Assert.Equal(Range(First, Count, i => 40.5 + i), Ys(Curves[0]));
            // Compared as ARGB because Color equality also compares how a colour was named, so
            // Color.Red would not equal the same colour built from numbers.
            Assert.Equal(Color.Red.ToArgb(), Curves[0].Color.ToArgb());
            Assert.False(Curves[0].IsY2Axis);
            // Irradiance: the second Y axis, dashed, without the NULL values.
            Assert.True(Curves[1].IsY2Axis);
            Assert.Equal(DashStyle.Dash, ((LineItem)Curves[1]).Line.Style);
            Assert.Equal(Range(First, Count, i => i, i => i % 10 != 0), Xs(Curves[1]));
            Assert.Equal(Range(First, Count, i => 500 + i, i => i % 10 != 0), Ys(Curves[1]));
            // RAW% stands for RAW1 and RAW2.
            Assert.Equal(Range(First, Count, i => 10 + i), Ys(Curves[2]));
            Assert.Equal(Range(First, Count, i => 20 + i), Ys(Curves[3]));
        }
    }

    [Fact]
    public void NavigatorMoveChangesViewTimeRange()
    {
        int Handle = CreateConnectedContext(WriteDelimitedSource("move"));

        // The setter moves the window; the view follows at the next update.
        Ok(GrafTrac_SetGrafNavPositionFine(Handle, 70, out string ErrorText), ErrorText);
        // Still record 50 first, since no update has run since the window moved.
        Assert.Equal(50, Xs(View(Handle).GraphPane.CurveList[0]).First());
        // With only the second flag set, the view is re-read for the new window, records 70 to 89.
        Ok(GrafTrac_UpdateGrafContext(Handle, false, true, false, out ErrorText), ErrorText);
        Assert.Equal(Range(70, 20, i => i), Xs(View(Handle).GraphPane.CurveList[0]));

        // A click on the strip moves the window there, and its callback re-reads the view.
        Chart Strip = Nav(Handle);
        // The strip's Tag holds the id that LIB_GrafNavTools uses for its navigator window; a
        // press at a tenth of the strip's width moves the window's left edge to about 10%.
        LIB_GrafNavTools.GrafNavTools_CallGrafNavWin_DoMouseDown((int)Strip.Tag, Strip.Width / 10);
        Ok(GrafTrac_GetGrafContextGrafNavViewInfo(Handle, out double Position, out double Scope, out ErrorText), ErrorText);
        // Precision 0 makes xUnit round both values to whole numbers before comparing, since a
        // position mapped from a pixel need not come out whole.
        Assert.Equal(10, Position, 0);
        // The view starts at the floor of the position; a position of 10.2, for example, would
        // start it at record 10.
        Assert.Equal((int)Math.Floor(Position), Xs(View(Handle).GraphPane.CurveList[0]).First());

        // A navigator created at 50% with a 20% window has the window's left edge at 50%.
        Ok(GrafTrac_CreateGrafContext(TestForm, new Rectangle(0, 0, 880, 640), 4, Color.White, 20, 4, 128, Color.Blue, 50, 20,
            out int Created, out ErrorText), ErrorText);
        // Added to the list so that Dispose frees this second context too.
        Handles.Add(Created);
        Ok(GrafTrac_GetGrafContextGrafNavViewInfo(Created, out Position, out Scope, out ErrorText), ErrorText);
        Assert.Equal((50.0, 20.0), (Math.Round(Position), Math.Round(Scope)));
    }

    [Fact]
    public void CheckboxToggleRedrawsBothChartsFromDataRead()
    {
        var Source = WriteDelimitedSource("toggle");
        int Handle = CreateConnectedContext(Source);
        CheckBox[] Boxes = CheckBoxes(Handle);
        // One box per group, holding the group's name, in the order the groups were added.
        Assert.Equal(new[] { "Temperature", "Irradiance", "Raw" }, Boxes.Select(Box => Box.Text));
        // A box takes its group's colour as its text colour.
        Assert.Equal(Color.Orange.ToArgb(), Boxes[1].ForeColor.ToArgb());

        // The file goes: a toggle does not read it again.
        File.Delete(Path.Combine(Source.DataSourceLocation, Source.DataSourceTable));
        // Setting Checked raises the box's event on the spot, so both charts are already redrawn
        // by the next line.
        Boxes[1].Checked = false;
        Assert.Equal(new[] { "Temperature", "Raw", "Raw" }, Labels(View(Handle)));
        Assert.Equal(new[] { "Temperature", "Raw", "Raw" }, Labels(Nav(Handle)));
        // Checking the box again puts Irradiance back in second place, not at the end of the list.
        Boxes[1].Checked = true;
        Assert.Equal(new[] { "Temperature", "Irradiance", "Raw", "Raw" }, Labels(View(Handle)));
    }

    [Fact]
    public void AxisLimitsTimeAxisModifiersAndTitles()
    {
        int Handle = CreateConnectedContext(WriteDelimitedSource("axes"));
        GraphPane Pane = View(Handle).GraphPane;
        string ErrorText;

        Ok(GrafTrac_SetGrafContextAxisLimits(Handle, GraphYAxisIDType.YAxis_TemperatureHumidity, true, -10, 200, out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafContextAxisLimits(Handle, GraphYAxisIDType.YAxis_Irradiance, true, 0, 1000, out ErrorText), ErrorText);
        // The temperature group drives YAxis and irradiance drives Y2Axis, matching the IsY2Axis
        // flags of their curves.
        Assert.Equal((-10.0, 200.0, 0.0, 1000.0), (Pane.YAxis.Scale.Min, Pane.YAxis.Scale.Max, Pane.Y2Axis.Scale.Min, Pane.Y2Axis.Scale.Max));
        // False returns the axis to auto-scaling; the min and max passed are then not applied, so
        // the max moves away from 200.
        Ok(GrafTrac_SetGrafContextAxisLimits(Handle, GraphYAxisIDType.YAxis_TemperatureHumidity, false, 0, 0, out ErrorText), ErrorText);
        Assert.True(Pane.YAxis.Scale.MinAuto && Pane.YAxis.Scale.MaxAuto);
        Assert.NotEqual(200.0, Pane.YAxis.Scale.Max);
        // Refused when min equals max.
        Assert.False(GrafTrac_SetGrafContextAxisLimits(Handle, GraphYAxisIDType.YAxis_Irradiance, true, 5, 5, out ErrorText));

        // X = (TESTTIME - offset) / divisor on both charts, labels in the given format.
        Ok(GrafTrac_SetGrafContextTimeAxisModifiers(Handle, 10, 2, "0.00", out ErrorText), ErrorText);
        // Record 50 gives (50 - 10) / 2 = 20 and record 69 gives 29.5; the view shows this without
        // a further UpdateGrafContext call.
        Assert.Equal(Range(50, 20, i => (i - 10) / 2.0), Xs(Pane.CurveList[0]));
        // The navigator's first record, 0, gives (0 - 10) / 2 = -5.
        Assert.Equal(-5, Xs(Nav(Handle).GraphPane.CurveList[0]).First());
        Assert.Equal("0.00", Pane.XAxis.Scale.Format);
        // Refused when called with divisor 0 and an empty format.
        Assert.False(GrafTrac_SetGrafContextTimeAxisModifiers(Handle, 0, 0, "", out ErrorText));

        // Each axis id sets the title of one axis: the time axis titles XAxis, temperature titles
        // YAxis and irradiance titles Y2Axis.
        Ok(GrafTrac_SetGrafContextAxisTitleText(Handle, GraphAxisIDType.Axis_X_Time, "Time [d]", out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafContextAxisTitleText(Handle, GraphAxisIDType.Axis_Y_TemperatureHumidity, "T [°C]", out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafContextAxisTitleText(Handle, GraphAxisIDType.Axis_Y_Irradiance, "E [W/m²]", out ErrorText), ErrorText);
        Assert.Equal(("Time [d]", "T [°C]", "E [W/m²]"), (Pane.XAxis.Title.Text, Pane.YAxis.Title.Text, Pane.Y2Axis.Title.Text));
    }

    [Fact]
    public void EachImageKind()
    {
        int Handle = CreateConnectedContext(WriteDelimitedSource("images"));
        // Sets the title that the All image draws above the charts.
        Ok(GrafTrac_SetGrafContextFullLegendTitleInfo(Handle, "Run 1", "", 0f, out string ErrorText), ErrorText);
        // Sizes are taken from the controls before any image is made, to compare each image with
        // its source.
        Size ViewSize = View(Handle).Size, NavSize = Nav(Handle).Size;
        var Sizes = new Dictionary<ImageType, Size>();

        foreach (ImageType Kind in new[] { ImageType.MainChart, ImageType.NavChart, ImageType.AllExceptLegend, ImageType.All })
        {
            Ok(GrafTrac_GetGrafContextImage(Handle, Kind, out Image Picture, out ErrorText), ErrorText);
            // Each image is cast to Bitmap for GetPixel and disposed once its size and pixels are
            // read.
            using (Bitmap Bits = (Bitmap)Picture)
            {
                Sizes[Kind] = Bits.Size;
                if (Kind == ImageType.MainChart)
                {
                    // The temperature line is drawn in its own red.
                    int RedPixels = 0;
                    // Counts pixels that are exactly Color.Red in ARGB; more than 100 of them
                    // means a red line, not a few stray pixels.
                    for (int x = 0; x < Bits.Width; x++)
                        for (int y = 0; y < Bits.Height; y++)
                            if (Bits.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) { RedPixels++; }
                    Assert.True(RedPixels > 100, RedPixels.ToString());
                }
            }
        }
        Assert.Equal(ViewSize, Sizes[ImageType.MainChart]);
        Assert.Equal(NavSize, Sizes[ImageType.NavChart]);
        // The view stacked over the navigator: the view's width, and the heights of the two added
        // together.
        Assert.Equal(new Size(ViewSize.Width, ViewSize.Height + NavSize.Height), Sizes[ImageType.AllExceptLegend]);
        // The title band and the group legend come on top.
        Assert.Equal(ViewSize.Width, Sizes[ImageType.All].Width);
        // More than 30 pixels taller leaves room for at least the title band.
        Assert.True(Sizes[ImageType.All].Height > Sizes[ImageType.AllExceptLegend].Height + 30);
    }

    [Fact]
    public void ComponentDimensions()
    {
        int Handle = CreateConnectedContext(WriteDelimitedSource("dimensions"));
        Size ScreenSize = View(Handle).Size;
        string ErrorText;

        // A printer-sized view with its text scaled up alike.
        Ok(GrafTrac_SetGrafContextComponentDimensions(Handle, true, ScreenSize.Width * 2, ScreenSize.Height * 2, true, true, out ErrorText), ErrorText);
        Assert.Equal(new Size(ScreenSize.Width * 2, ScreenSize.Height * 2), View(Handle).Size);
        Ok(GrafTrac_GetGrafContextImage(Handle, ImageType.MainChart, out Image Picture, out ErrorText), ErrorText);
        // The image follows the view's new size, not the size of the form.
        using (Picture) { Assert.Equal(View(Handle).Size, Picture.Size); }
        // ZedGraph's font scale factor, expected near 2 at twice the screen size and compared to
        // one decimal place.
        Assert.Equal(2.0, View(Handle).GraphPane.CalcScaleFactor(), 1);
        // Back to screen size with the last flag off, which leaves fonts unscaled.
        Ok(GrafTrac_SetGrafContextComponentDimensions(Handle, true, ScreenSize.Width, ScreenSize.Height, true, false, out ErrorText), ErrorText);
        Assert.False(View(Handle).GraphPane.IsFontsScaled);

        // The navigator strip keeps its window's position and scope in percent.
        Ok(GrafTrac_SetGrafContextComponentDimensions(Handle, false, 436, 60, true, false, out ErrorText), ErrorText);
        Assert.Equal(new Size(436, 60), Nav(Handle).Size);
        Ok(GrafTrac_GetGrafContextGrafNavViewInfo(Handle, out double Position, out double Scope, out ErrorText), ErrorText);
        // Position and scope are unchanged by the resize, still the 50 and 20 set by
        // CreateConnectedContext.
        Assert.Equal((50.0, 20.0), (Math.Round(Position), Math.Round(Scope)));

        // Refused when the width is zero.
        Assert.False(GrafTrac_SetGrafContextComponentDimensions(Handle, true, 0, 100, true, false, out ErrorText));
    }

    [Fact]
    public void CopyStateRenameAndClear()
    {
        int Template = CreateConnectedContext(WriteDelimitedSource("template"));
        // The template's third group, Raw, is unchecked, so the copy must carry checked states and
        // not only names.
        CheckBoxes(Template)[2].Checked = false;
        string ErrorText;
        // The scope is limited to between 5 and 50 percent, so the scope of 30 set next falls
        // inside the limits.
        Ok(GrafTrac_SetGrafNavScopeLimits(Template, 5, 50, out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafNavScopeFine(Template, 30, out ErrorText), ErrorText);
        Ok(GrafTrac_SetGrafNavPositionFine(Template, 60, out ErrorText), ErrorText);

        // The target has no groups of its own and is connected to its own source, the same 100
        // records in a second file.
        int Target = CreateContext();
        Ok(GrafTrac_ConnectDataSourceToGrafContext(Target, WriteDelimitedSource("target"), out ErrorText), ErrorText);
        // Copies the groups with their checked states, the navigator window and its scope limits;
        // both flags are on.
        Ok(GrafTrac_CopyGrafContextState(Template, Target, true, true, out ErrorText), ErrorText);

        Assert.Equal(CheckBoxes(Template).Select(Box => (Box.Text, Box.Checked)), CheckBoxes(Target).Select(Box => (Box.Text, Box.Checked)));
        Ok(GrafTrac_GetGrafContextGrafNavViewInfo(Target, out double Position, out double Scope, out ErrorText), ErrorText);
        Assert.Equal((60.0, 30.0), (Math.Round(Position), Math.Round(Scope)));
        Assert.False(GrafTrac_SetGrafNavScopeFine(Target, 60, out ErrorText)); // the copied limits hold

        // Renamed in order; the template keeps its names.
        GrafTrac_UpdateDataSourceFieldGroupNames(Target, new[] { "Temp 2", "Irr 2" });
        // Two names for three groups: the names go to the first two in order, and the third keeps
        // its name.
        Assert.Equal(new[] { "Temp 2", "Irr 2", "Raw" }, CheckBoxes(Target).Select(Box => Box.Text));
        Assert.Equal("Temperature", CheckBoxes(Template)[0].Text);

        Ok(GrafTrac_UpdateGrafContext(Target, true, true, true, out ErrorText), ErrorText);
        // Raw is unchecked in the copy, so its two curves are left out and only two labels remain.
        Assert.Equal(new[] { "Temp 2", "Irr 2" }, Labels(View(Target)));
        // The copied window, 30% from 60%, read from the target's own records: 60 to 89.
        Assert.Equal(Range(60, 30, i => i), Xs(View(Target).GraphPane.CurveList[0]));

        Ok(GrafTrac_ClearDataSourceFieldGroupInfoAndCheckboxes(Target, out ErrorText), ErrorText);
        Assert.Empty(CheckBoxes(Target));
        // An update with no groups still succeeds and simply draws no curves.
        Ok(GrafTrac_UpdateGrafContext(Target, true, true, true, out ErrorText), ErrorText);
        Assert.Empty(View(Target).GraphPane.CurveList);
    }

    [Fact]
    public void DisposeRemovesContextAndFreesItsSlot()
    {
        int Handle = CreateConnectedContext(WriteDelimitedSource("dispose"));

        Ok(GrafTrac_DisposeGrafContext(Handle, out string ErrorText), ErrorText);
        // The panel is taken off the form, not only hidden.
        Assert.DoesNotContain(TestForm.Controls.Cast<Control>(), Panel => Panel.Name == "GrafPanel");
        Assert.False(GrafTrac_DisposeGrafContext(Handle, out ErrorText));
        Assert.Equal(InvalidHandle, ErrorText);
        // The freed slot is handed out again, so the next context gets the same handle number, and
        // the list then holds that number twice.
        Assert.Equal(Handle, CreateContext());
    }

    [Fact]
    public void BadHandleOrMissingSourceGivesError()
    {
        string ErrorText;
        // Neither value has been issued as a handle: -1 is below any slot, and 9999 is far beyond
        // the few contexts made here.
        foreach (int Bad in new[] { -1, 9999 })
        {
            Assert.False(GrafTrac_UpdateGrafContext(Bad, true, true, true, out ErrorText));
            Assert.Equal(InvalidHandle, ErrorText);
            Assert.False(GrafTrac_SetGrafNavPosition(Bad, 10, out ErrorText));
            Assert.Equal(InvalidHandle, ErrorText);
            Assert.False(GrafTrac_GetGrafContextImage(Bad, ImageType.All, out Image Picture, out ErrorText));
            // A failed image call also sets the image to null.
            Assert.Equal((InvalidHandle, (Image)null), (ErrorText, Picture));
        }

        int Handle = CreateContext();
        // An update before any source is connected fails with an error of its own.
        Assert.False(GrafTrac_UpdateGrafContext(Handle, true, true, true, out ErrorText));
        Assert.Equal("No data source connected to the GrafContext", ErrorText);
        var Missing = WriteDelimitedSource("missing");
        // The data file's path is the source location joined with the table name. The connect
        // still succeeds without the file, and the error comes only when the update reads it.
        File.Delete(Path.Combine(Missing.DataSourceLocation, Missing.DataSourceTable));
        Ok(GrafTrac_ConnectDataSourceToGrafContext(Handle, Missing, out ErrorText), ErrorText);
        Assert.False(GrafTrac_UpdateGrafContext(Handle, true, true, true, out ErrorText));
        Assert.StartsWith("DBTools_GetDataSet()", ErrorText);
    }
}
