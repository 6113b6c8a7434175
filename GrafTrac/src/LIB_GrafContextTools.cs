/*******************************************************************************
* LIBRARY: LIB_GrafContextTools
* DESCRIPTION: Provides functions for building, feeding and maintaining graph
* contexts. One context is one GrafPanel in the caller's parent control that
* holds, from top to bottom, the GrafCtl strip (one checkbox per data source
* field group), the GrafNav strip (LIB_GrafNavTools) and the GrafView (the main
* chart). Data comes only through LIB_DBTools.DBTools_GetDataSet.
*******************************************************************************/
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZedGraph;
using GrafTrac;
using static GrafTrac.API;
using Chart = dotnetCHARTING.WinForms.Chart;

internal static class LIB_GrafContextTools
{
	#region MODULE STATE

	/// <summary>
	/// One context slot. A fresh instance is a free slot, so freeing a slot replaces its instance.
	/// </summary>
	private sealed class GrafContextInfoType
	{
		public Boolean SlotFree = true;
		public Panel GrafPanel;
		public Panel GrafCtl;
		public Chart GrafView;
		public Int32 GrafNavHandle = -1;

		public Boolean DataSourceConnected;
		public DBToolsDataSourceAddressInfoType DataSourceAddressInfo;
		public UInt32 DataSourceRecCount;
		// The whole source thinned to the GrafNav strip, and the records under the GrafNav window.
		public DataTable GrafNavData;
		public DataTable GrafViewData;

		public GraphFieldGroupInfoType[] FieldGroupSet = new GraphFieldGroupInfoType[0];
		public CheckBox[] FieldGroupCheckBoxSet = new CheckBox[0];
		// The checkbox layout; a per-row count of 0 means the checkboxes have not been set up.
		public Int32 CheckBoxesPerRow;
		public Font CheckBoxesFont;

		public Double TimeAxisOffset = 0.0;
		public Double TimeAxisDivisor = 1.0;

		public String FullLegendTitleText = "";
		public String FullLegendTitleFontName = "Arial";
		public Single FullLegendTitleFontPointSize = 12f;
	}

	private static GrafContextInfoType[] _GrafContextInfoSet = new GrafContextInfoType[0];

	private const String InvalidGrafContextHandleText = "Invalid GrafContext handle";

	// The X value of every point. Names match without regard to case (the Ci-Series flat file
	// calls it TestTime).
	private const String TestTimeFieldName = "TESTTIME";

	private static readonly LIB_GrafNavTools.GrafNavTools_GrafNavWinPosChangedCallbackType _GrafNavWinPosChangedCallback =
		CALLBACK_GrafNavWinPosChanged;

	#endregion
	#region PRIVATE UTILITY FUNCTIONS

	private static void TraceBegin(String TB_FunctionName)
	{
		DBGT.ODSN("");
		DBGT.ODSNi(TB_FunctionName+" BEGIN");
		DBGT.ODIndentPlus(2);
	}

	private static Boolean TraceEnd(String TE_FunctionName, String TE_ErrorText)
	{
		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt(TE_FunctionName+" END", (TE_ErrorText == ""), "", "..."+TE_ErrorText);
		DBGT.ODSN("");

		return (TE_ErrorText == "");
	}

	/// <summary>
	/// Passing false checks only that the handle names a taken slot. Dispose uses this so that
	/// Create can dispose a partly built context.
	/// </summary>
	private static Boolean IsGrafContextHandleValid(Int32 IGCHV_GrafContextHandle, Boolean IGCHV_DoComponentCheck = true)
	{
		if ((IGCHV_GrafContextHandle < 0) || (IGCHV_GrafContextHandle >= _GrafContextInfoSet.Length)
			|| _GrafContextInfoSet[IGCHV_GrafContextHandle].SlotFree)
		{
			return (false);
		}

		GrafContextInfoType Ctx = _GrafContextInfoSet[IGCHV_GrafContextHandle];
		return (!IGCHV_DoComponentCheck
			|| ((Ctx.GrafPanel != null) && (Ctx.GrafCtl != null) && (Ctx.GrafView != null)
				&& LIB_GrafNavTools.GrafNavTools_IsGrafNavHandleValid(Ctx.GrafNavHandle)));
	}

	private static Boolean GetGrafNavHandle(Int32 GGNH_GrafContextHandle, out Int32 GGNH_GrafNavHandle, out String GGNH_ErrorText)
	{
		Boolean Result = IsGrafContextHandleValid(GGNH_GrafContextHandle);
		GGNH_GrafNavHandle = Result ? _GrafContextInfoSet[GGNH_GrafContextHandle].GrafNavHandle : -1;
		GGNH_ErrorText = Result ? "" : InvalidGrafContextHandleText;
		return (Result);
	}

	/// <summary>
	/// The array only grows. Freed slots are reused from the lowest index.
	/// </summary>
	private static Int32 GetFreeGrafContextInfoSlot()
	{
		DBGT.ODSi(".Find existing free GrafContext slot...");
		Int32 Result = Array.FindIndex(_GrafContextInfoSet, Slot => Slot.SlotFree);
		if (Result == -1)
		{
			Array.Resize<GrafContextInfoType>(ref _GrafContextInfoSet, (_GrafContextInfoSet.Length+1));
			Result = _GrafContextInfoSet.Length-1;
			_GrafContextInfoSet[Result] = new GrafContextInfoType();
		}
		DBGT.ODIN(Result);

		return (Result);
	}

	/// <summary>
	/// The struct's arrays are reference fields, so a context keeps its own copies of them.
	/// </summary>
	private static GraphFieldGroupInfoType CopyFieldGroup(GraphFieldGroupInfoType CFG_FieldGroup)
	{
		CFG_FieldGroup.GroupFieldNameSet = (String[])CFG_FieldGroup.GroupFieldNameSet.Clone();
		CFG_FieldGroup.GroupFieldColorSet = (Color[])CFG_FieldGroup.GroupFieldColorSet.Clone();
		return (CFG_FieldGroup);
	}

	private static void SetFontSpec(FontSpec SFS_FontSpec, String SFS_FontName, Single SFS_FontPointSize, Color SFS_FontColor)
	{
		SFS_FontSpec.Family = SFS_FontName;
		SFS_FontSpec.Size = SFS_FontPointSize;
		SFS_FontSpec.FontColor = SFS_FontColor;
		SFS_FontSpec.IsDropShadow = false;
		SFS_FontSpec.Border.IsVisible = false;
		SFS_FontSpec.Fill.IsVisible = false;
	}

	/// <summary>
	/// Settings shared by the GrafView and the GrafNav strip: no chart title, no legend (the
	/// GrafCtl checkboxes are the legend) and text at its point size whatever the chart's size.
	/// </summary>
	private static void SetupChartPane(GraphPane SCP_Pane, Color SCP_PaneColor)
	{
		SCP_Pane.Title.IsVisible = false;
		SCP_Pane.Legend.IsVisible = false;
		SCP_Pane.IsFontsScaled = false;
		SCP_Pane.Border.IsVisible = false;
		SCP_Pane.Fill = new Fill(SCP_PaneColor);
		SCP_Pane.Chart.Fill = new Fill(Color.White);
	}

	/// <summary>
	/// Returns the data source columns that a field name stands for: a name ending in '%' or '*'
	/// stands for every column whose name starts with the part before it, any other name for
	/// the column of that name. Names match without regard to case.
	/// </summary>
	private static DataColumn[] GetMatchingColumns(DataTable GMC_Records, String GMC_FieldName)
	{
		Boolean IsPrefix = GMC_FieldName.EndsWith("%") || GMC_FieldName.EndsWith("*");
		String MatchName = IsPrefix ? GMC_FieldName.Substring(0, GMC_FieldName.Length-1) : GMC_FieldName;
		var Result = new System.Collections.Generic.List<DataColumn>();

		foreach (DataColumn Column in GMC_Records.Columns)
		{
			if (IsPrefix ? Column.ColumnName.StartsWith(MatchName, StringComparison.OrdinalIgnoreCase)
				: String.Equals(Column.ColumnName, MatchName, StringComparison.OrdinalIgnoreCase))
			{
				Result.Add(Column);
			}
		}

		return (Result.ToArray());
	}

	/// <summary>
	/// The only data path: one DBTools_GetDataSet call with filter and order clauses "". All
	/// columns are read, so a checkbox toggle can redraw any group from the data already read.
	/// </summary>
	private static Boolean FetchDataSourceRecords(GrafContextInfoType FDSR_Ctx, UInt32 FDSR_TargetRecCount,
		Boolean FDSR_ApplyFraming, UInt32 FDSR_FramingStart, UInt32 FDSR_FramingCount,
		out DataTable FDSR_Records, out UInt32 FDSR_PreSkipRecCount, out String FDSR_ErrorText)
	{
		DataSet RecordSet = null;
		UInt32 SkipFactor;
		FDSR_Records = null;

		if (LIB_DBTools.DBTools_GetDataSet(FDSR_Ctx.DataSourceAddressInfo, "", "", "", FDSR_TargetRecCount,
			out FDSR_PreSkipRecCount, out SkipFactor, ref RecordSet, out FDSR_ErrorText,
			FDSR_ApplyFraming, FDSR_FramingStart, FDSR_FramingCount))
		{
			FDSR_Records = RecordSet.Tables[0];
		}

		return (FDSR_ErrorText == "");
	}

	/// <summary>
	/// Redraws one of the context's charts (the GrafView or the GrafNav strip) from data already
	/// read: each field of each active group is one line in the field's colour, on the group's Y
	/// axis; null values are left out. The X axis spans the records' time range.
	/// </summary>
	private static Boolean DrawGrafChart(GrafContextInfoType DGC_Ctx, Chart DGC_Chart, DataTable DGC_Records, out String DGC_ErrorText)
	{
		DGC_ErrorText = "<Undefined>";

		try
		{
			GraphPane Pane = DGC_Chart.GraphPane;
			Pane.CurveList.Clear();
			Pane.XAxis.Scale.MinAuto = true;
			Pane.XAxis.Scale.MaxAuto = true;

			if (DGC_Records != null)
			{
				DataColumn[] TimeColumns = GetMatchingColumns(DGC_Records, TestTimeFieldName);
				if (TimeColumns.Length == 0)
				{
					DGC_ErrorText = "Data source has no "+TestTimeFieldName+" column";
					goto EndOfFunction;
				}

				// X of every record, NaN where the time is null.
				Int32 RecCount = DGC_Records.Rows.Count;
				Double[] XSet = new Double[RecCount];
				Double XMin = Double.MaxValue, XMax = Double.MinValue;
				for (Int32 Rec = 0; Rec < RecCount; Rec++)
				{
					Object TimeValue = DGC_Records.Rows[Rec][TimeColumns[0]];
					XSet[Rec] = (TimeValue is DBNull) ? Double.NaN
						: (Convert.ToDouble(TimeValue, CultureInfo.InvariantCulture) - DGC_Ctx.TimeAxisOffset) / DGC_Ctx.TimeAxisDivisor;
					if (!Double.IsNaN(XSet[Rec]))
					{
						XMin = Math.Min(XMin, XSet[Rec]);
						XMax = Math.Max(XMax, XSet[Rec]);
					}
				}

				foreach (GraphFieldGroupInfoType Group in DGC_Ctx.FieldGroupSet)
				{
					if (!Group.GroupActive) { continue; }
					for (Int32 Field = 0; Field < Group.GroupFieldNameSet.Length; Field++)
					{
						foreach (DataColumn Column in GetMatchingColumns(DGC_Records, Group.GroupFieldNameSet[Field]))
						{
							if (Column == TimeColumns[0]) { continue; }
							PointPairList Points = new PointPairList();
							for (Int32 Rec = 0; Rec < RecCount; Rec++)
							{
								Object Value = DGC_Records.Rows[Rec][Column];
								if (!Double.IsNaN(XSet[Rec]) && !(Value is DBNull))
								{
									Points.Add(XSet[Rec], Convert.ToDouble(Value, CultureInfo.InvariantCulture));
								}
							}
							LineItem Curve = Pane.AddCurve(Group.GroupDscr, Points, Group.GroupFieldColorSet[Field], SymbolType.None);
							Curve.IsY2Axis = (Group.GroupYAxisID == GraphYAxisIDType.YAxis_Irradiance);
							Curve.Line.Style = Group.GroupLineStyle;
							Curve.Line.Width = Group.GroupLineWidth;
							// A smooth curve of tension 0 is the same polyline, but drawn as one path, so
							// a dash pattern runs on along it instead of restarting at every point.
							Curve.Line.IsSmooth = true;
							Curve.Line.SmoothTension = 0f;
						}
					}
				}

				if (XMin < XMax)
				{
					Pane.XAxis.Scale.Min = XMin;
					Pane.XAxis.Scale.Max = XMax;
					Pane.XAxis.Scale.MinAuto = false;
					Pane.XAxis.Scale.MaxAuto = false;
				}
			}

			DGC_Chart.AxisChange();
			DGC_Chart.Invalidate();
			DGC_ErrorText = "";
		}
		catch (Exception ex)
		{
			DGC_ErrorText = ex.Message;
		}

		EndOfFunction:
		return (DGC_ErrorText == "");
	}

	/// <summary>
	/// Redraws both charts from the data already read.
	/// </summary>
	private static Boolean RedrawGrafContext(GrafContextInfoType RGC_Ctx, out String RGC_ErrorText)
	{
		Chart GrafNavStrip;

		return (LIB_GrafNavTools.GrafNavTools_GetGrafNavStripRef(RGC_Ctx.GrafNavHandle, out GrafNavStrip, out RGC_ErrorText)
			&& DrawGrafChart(RGC_Ctx, GrafNavStrip, RGC_Ctx.GrafNavData, out RGC_ErrorText)
			&& DrawGrafChart(RGC_Ctx, RGC_Ctx.GrafView, RGC_Ctx.GrafViewData, out RGC_ErrorText));
	}

	private static void RemoveFieldGroupCheckboxes(GrafContextInfoType RFGC_Ctx)
	{
		foreach (CheckBox Box in RFGC_Ctx.FieldGroupCheckBoxSet)
		{
			Box.CheckedChanged -= EVENTHANDLER_FieldGroupCheckBox_CheckedChanged;
			RFGC_Ctx.GrafCtl.Controls.Remove(Box);
			Box.Dispose();
		}
		RFGC_Ctx.FieldGroupCheckBoxSet = new CheckBox[0];
	}

	/// <summary>
	/// One checkbox per group in the GrafCtl strip, CheckBoxesPerRow to a row, in the group's
	/// first colour. The box's Tag is the group index and the strip's Tag the context handle.
	/// </summary>
	private static void BuildFieldGroupCheckboxes(GrafContextInfoType BFGC_Ctx)
	{
		Int32 CellWidth = BFGC_Ctx.GrafCtl.Width / BFGC_Ctx.CheckBoxesPerRow;
		Int32 RowHeight = BFGC_Ctx.CheckBoxesFont.Height + 6;

		BFGC_Ctx.FieldGroupCheckBoxSet = new CheckBox[BFGC_Ctx.FieldGroupSet.Length];
		for (Int32 Index = 0; Index < BFGC_Ctx.FieldGroupSet.Length; Index++)
		{
			CheckBox Box = new CheckBox();
			Box.Name = "GrafCtlCheckBox"+Index.ToString();
			Box.Tag = Index;
			Box.Text = BFGC_Ctx.FieldGroupSet[Index].GroupDscr;
			Box.Checked = BFGC_Ctx.FieldGroupSet[Index].GroupActive;
			Box.Font = BFGC_Ctx.CheckBoxesFont;
			Box.ForeColor = (BFGC_Ctx.FieldGroupSet[Index].GroupFieldColorSet.Length > 0)
				? BFGC_Ctx.FieldGroupSet[Index].GroupFieldColorSet[0] : Color.Black;
			Box.Bounds = new Rectangle((Index % BFGC_Ctx.CheckBoxesPerRow) * CellWidth,
				(Index / BFGC_Ctx.CheckBoxesPerRow) * RowHeight, CellWidth, RowHeight);
			Box.CheckedChanged += EVENTHANDLER_FieldGroupCheckBox_CheckedChanged;
			BFGC_Ctx.GrafCtl.Controls.Add(Box);
			BFGC_Ctx.FieldGroupCheckBoxSet[Index] = Box;
		}
	}

	/// <summary>
	/// Makes the chart's text keep its point size (false) or grow and shrink with the chart
	/// from its present size on (true), as for a printer-sized image.
	/// </summary>
	private static void SetChartTextScaling(Chart SCTS_Chart, Boolean SCTS_ScaleWithSize)
	{
		GraphPane Pane = SCTS_Chart.GraphPane;
		if (SCTS_ScaleWithSize && !Pane.IsFontsScaled)
		{
			// ZedGraph scales text by (pane length) / (BaseDimension * 72). With a BaseDimension
			// of 1/72 the factor is the pane length itself, and dividing that by 72 gives the
			// BaseDimension for which the present size has a factor of 1.
			Pane.IsFontsScaled = true;
			Pane.BaseDimension = 1f / 72f;
			Pane.BaseDimension = Pane.CalcScaleFactor() / 72f;
		}
		else if (!SCTS_ScaleWithSize)
		{
			Pane.IsFontsScaled = false;
		}
	}

	/// <summary>
	/// The group legend of the full image: the GrafCtl checkboxes as they stand in the strip.
	/// </summary>
	private static Bitmap RenderFieldGroupLegend(GrafContextInfoType RFGL_Ctx)
	{
		Int32 Height = 1;
		foreach (CheckBox Box in RFGL_Ctx.FieldGroupCheckBoxSet) { Height = Math.Max(Height, Box.Bottom); }

		Bitmap Legend = new Bitmap(Math.Max(1, RFGL_Ctx.GrafCtl.Width), Height);
		using (Graphics LegendGraphics = Graphics.FromImage(Legend))
		{
			LegendGraphics.Clear(Color.FromArgb(255, RFGL_Ctx.GrafPanel.BackColor));
			foreach (CheckBox Box in RFGL_Ctx.FieldGroupCheckBoxSet)
			{
				Int32 BoxSize = Math.Min(13, Box.Height);
				ControlPaint.DrawCheckBox(LegendGraphics, new Rectangle(Box.Left, Box.Top + ((Box.Height - BoxSize) / 2), BoxSize, BoxSize),
					(Box.Checked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
				using (Brush TextBrush = new SolidBrush(Box.ForeColor))
				{
					LegendGraphics.DrawString(Box.Text, Box.Font, TextBrush,
						Box.Left + BoxSize + 4, Box.Top + ((Box.Height - Box.Font.GetHeight(LegendGraphics)) / 2));
				}
			}
		}

		return (Legend);
	}

	/// <summary>
	/// The full-legend title band of the full image, centred across the given width.
	/// </summary>
	private static Bitmap RenderFullLegendTitle(GrafContextInfoType RFLT_Ctx, Int32 RFLT_Width)
	{
		using (Font TitleFont = new Font(RFLT_Ctx.FullLegendTitleFontName, RFLT_Ctx.FullLegendTitleFontPointSize, FontStyle.Bold))
		{
			Bitmap Title = new Bitmap(RFLT_Width, (Int32)Math.Ceiling(TitleFont.GetHeight() * 1.5));
			using (Graphics TitleGraphics = Graphics.FromImage(Title))
			using (StringFormat Centred = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			{
				TitleGraphics.Clear(Color.FromArgb(255, RFLT_Ctx.GrafPanel.BackColor));
				TitleGraphics.DrawString(RFLT_Ctx.FullLegendTitleText, TitleFont, Brushes.Black,
					new RectangleF(0, 0, Title.Width, Title.Height), Centred);
			}
			return (Title);
		}
	}

	private static void EVENTHANDLER_FieldGroupCheckBox_CheckedChanged(Object sender, EventArgs e)
	/******************************************************************************
	* NOTES:
	* 1. A toggle sets the group's GroupActive and redraws both charts from the
	*	data already read.
	******************************************************************************/
	{
		CheckBox Box = (CheckBox)sender;
		Int32 GrafContextHandle = (Int32)Box.Parent.Tag;
		Int32 GroupIndex = (Int32)Box.Tag;

		if (IsGrafContextHandleValid(GrafContextHandle) && (GroupIndex < _GrafContextInfoSet[GrafContextHandle].FieldGroupSet.Length))
		{
			_GrafContextInfoSet[GrafContextHandle].FieldGroupSet[GroupIndex].GroupActive = Box.Checked;
			String ErrorText;
			if (!RedrawGrafContext(_GrafContextInfoSet[GrafContextHandle], out ErrorText))
			{
				DBGT.ODSNi("*** FieldGroupCheckBox redraw: "+ErrorText);
			}
		}
	}

	private static Boolean CALLBACK_GrafNavWinPosChanged(Int32 CGNWPC_GrafNavParentID, out String CGNWPC_ErrorText)
	/******************************************************************************
	* NOTES:
	* 1. The GrafNav parent ID is the context handle. A navigator move re-reads
	*	only the GrafView's frame.
	******************************************************************************/
	{
		return (GrafContextTools_UpdateGrafContext(CGNWPC_GrafNavParentID, false, true, false, out CGNWPC_ErrorText));
	}

	#endregion
	#region PUBLIC MODULE FUNCTIONS

	public static Boolean GrafContextTools_CreateGrafContext
	(
		// GRAFPANEL
		Control GCTCGC_GrafContextParentControl, Rectangle GCTCGC_GrafContextBoundsRectPixels,
		Int32 GCTCGC_GrafContextComponentInsetFromBoundsPixels, Byte GCTCGC_GrafPanelBackColorAlpha, Color GCTCGC_GrafPanelBackColor,
		// GRAFCTL + GRAFNAV + GRAFVIEW LAYOUT
		UInt32 GCTCGC_GrafCtlPcntOfGrafPanelHeight, Int32 GCTCGC_GrafCtlToGrafNavSepPixels,
		UInt32 GCTCGC_GrafNavPcntOfGrafPanelHeight, Int32 GCTCGC_GrafNavToGrafViewSepPixels,
		// GRAFNAV WINDOW
		Byte GCTCGC_GrafNavWinTransparency, Color GCTCGC_GrafNavWinTint,
		Double GCTCGC_GrafNavWinInitialPositionPcnt, Double GCTCGC_GrafNavWinInitialScopePcnt,
		// GRAFVIEW TEXT
		String GCTCGC_GrafViewFontName_AxisLabel_X, Single GCTCGC_GrafViewFontPointSize_AxisLabel_X,
		String GCTCGC_GrafViewTestTimeAxisTitleText, Color GCTCGC_GrafViewTestTimeAxisTitleColor,
		String GCTCGC_GrafViewFontName_AxisLabels_Y, Single GCTCGC_GrafViewFontPointSize_AxisLabels_Y,
		String GCTCGC_GrafViewTempHumidAxisTitleText, Color GCTCGC_GrafViewTempHumidAxisTitleColor,
		String GCTCGC_GrafViewIrradianceAxisTitleText, Color GCTCGC_GrafViewIrradianceAxisTitleColor,
		String GCTCGC_GrafViewFontName_AxisTicks, Single GCTCGC_GrafViewFontPointSize_AxisTicks, Color GCTCGC_GrafViewAxisTickColor,
		out Int32 GCTCGC_NewGrafContextHandle, out String GCTCGC_ErrorText
	)
	/******************************************************************************
	* DESCRIPTION: Creates the GrafPanel at the bounds rectangle in the parent
	*	control and, inset by the given pixels, from top to bottom: the GrafCtl
	*	strip (GrafCtlPcnt % of the panel's height), its separation, the GrafNav
	*	strip (GrafNavPcnt %), its separation and the GrafView in the rest. The
	*	panel stays hidden until UpdateGrafContext makes it visible. On any
	*	failure, what was made is disposed and the handle is -1.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_CreateGrafContext()");
		String ComponentLabel = "";
		GCTCGC_ErrorText = "<Undefined>";
		GCTCGC_NewGrafContextHandle = -1;

		Int32 Inset = GCTCGC_GrafContextComponentInsetFromBoundsPixels;
		Int32 InnerWidth = GCTCGC_GrafContextBoundsRectPixels.Width - (2 * Inset);
		Int32 InnerHeight = GCTCGC_GrafContextBoundsRectPixels.Height - (2 * Inset);
		Int32 GrafCtlHeight = (Int32)(GCTCGC_GrafContextBoundsRectPixels.Height * (GCTCGC_GrafCtlPcntOfGrafPanelHeight / 100.0));
		Int32 GrafNavHeight = (Int32)(GCTCGC_GrafContextBoundsRectPixels.Height * (GCTCGC_GrafNavPcntOfGrafPanelHeight / 100.0));
		Int32 GrafNavTop = Inset + GrafCtlHeight + GCTCGC_GrafCtlToGrafNavSepPixels;
		Int32 GrafViewTop = GrafNavTop + GrafNavHeight + GCTCGC_GrafNavToGrafViewSepPixels;
		Int32 GrafViewHeight = (Inset + InnerHeight) - GrafViewTop;
		DBGT.ODSNi(".GrafCtl/GrafNav/GrafView heights = "+GrafCtlHeight.ToString()+"/"+GrafNavHeight.ToString()+"/"+GrafViewHeight.ToString());

		if (GCTCGC_GrafContextParentControl == null)
		{
			GCTCGC_ErrorText = "Invalid GrafContext parent control";
		}
		else if ((Inset < 0) || (InnerWidth < 1) || (GrafNavHeight < 1) || (GrafViewHeight < 1)
			|| (GCTCGC_GrafCtlToGrafNavSepPixels < 0) || (GCTCGC_GrafNavToGrafViewSepPixels < 0))
		{
			GCTCGC_ErrorText = "Invalid GrafContext layout for the bounds rectangle";
		}
		else
		{
			GCTCGC_NewGrafContextHandle = GetFreeGrafContextInfoSlot();
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTCGC_NewGrafContextHandle];
			Ctx.SlotFree = false;

			try
			{
				ComponentLabel = "Create GrafPanel";
				Ctx.GrafPanel = new Panel { Name = "GrafPanel", Tag = GCTCGC_NewGrafContextHandle, Visible = false,
					Bounds = GCTCGC_GrafContextBoundsRectPixels, BackColor = Color.FromArgb(GCTCGC_GrafPanelBackColorAlpha, GCTCGC_GrafPanelBackColor) };
				GCTCGC_GrafContextParentControl.Controls.Add(Ctx.GrafPanel);

				ComponentLabel = "Create GrafCtl";
				Ctx.GrafCtl = new Panel { Name = "GrafCtl", Tag = GCTCGC_NewGrafContextHandle, Bounds = new Rectangle(Inset, Inset, InnerWidth, GrafCtlHeight) };
				Ctx.GrafPanel.Controls.Add(Ctx.GrafCtl);

				ComponentLabel = "Create GrafView";
				Ctx.GrafView = new Chart { Name = "GrafView", Tag = GCTCGC_NewGrafContextHandle, Bounds = new Rectangle(Inset, GrafViewTop, InnerWidth, GrafViewHeight) };
				Ctx.GrafPanel.Controls.Add(Ctx.GrafView);
				Ctx.FullLegendTitleFontName = GCTCGC_GrafViewFontName_AxisLabel_X;

				ComponentLabel = "Set GrafView parameters";
				GraphPane ViewPane = Ctx.GrafView.GraphPane;
				SetupChartPane(ViewPane, Color.FromArgb(255, GCTCGC_GrafPanelBackColor));
				ViewPane.XAxis.Title.Text = GCTCGC_GrafViewTestTimeAxisTitleText;
				SetFontSpec(ViewPane.XAxis.Title.FontSpec, GCTCGC_GrafViewFontName_AxisLabel_X, GCTCGC_GrafViewFontPointSize_AxisLabel_X, GCTCGC_GrafViewTestTimeAxisTitleColor);
				ViewPane.YAxis.Title.Text = GCTCGC_GrafViewTempHumidAxisTitleText;
				SetFontSpec(ViewPane.YAxis.Title.FontSpec, GCTCGC_GrafViewFontName_AxisLabels_Y, GCTCGC_GrafViewFontPointSize_AxisLabels_Y, GCTCGC_GrafViewTempHumidAxisTitleColor);
				ViewPane.Y2Axis.Title.Text = GCTCGC_GrafViewIrradianceAxisTitleText;
				SetFontSpec(ViewPane.Y2Axis.Title.FontSpec, GCTCGC_GrafViewFontName_AxisLabels_Y, GCTCGC_GrafViewFontPointSize_AxisLabels_Y, GCTCGC_GrafViewIrradianceAxisTitleColor);
				ViewPane.Y2Axis.IsVisible = true;
				foreach (Axis ViewAxis in new Axis[] { ViewPane.XAxis, ViewPane.YAxis, ViewPane.Y2Axis })
				{
					SetFontSpec(ViewAxis.Scale.FontSpec, GCTCGC_GrafViewFontName_AxisTicks, GCTCGC_GrafViewFontPointSize_AxisTicks, GCTCGC_GrafViewAxisTickColor);
					ViewAxis.MajorTic.Color = GCTCGC_GrafViewAxisTickColor;
					ViewAxis.MinorTic.Color = GCTCGC_GrafViewAxisTickColor;
					ViewAxis.MajorTic.IsOpposite = false;
					ViewAxis.MinorTic.IsOpposite = false;
					// No "(10^3)" magnitude in the titles: the labels show the values themselves.
					ViewAxis.Scale.MagAuto = false;
					ViewAxis.Scale.Mag = 0;
					ViewAxis.MajorGrid.IsVisible = !(ViewAxis is Y2Axis);
				}
				Ctx.GrafView.AxisChange();

				ComponentLabel = "Create GrafNav";
				String ErrorText;
				Chart GrafNavStrip;
				if (!LIB_GrafNavTools.GrafNavTools_CreateGrafNav(Ctx.GrafPanel, GCTCGC_NewGrafContextHandle,
					new Rectangle(Inset, GrafNavTop, InnerWidth, GrafNavHeight), _GrafNavWinPosChangedCallback,
					GCTCGC_GrafNavWinTransparency, GCTCGC_GrafNavWinTint,
					GCTCGC_GrafNavWinInitialPositionPcnt, GCTCGC_GrafNavWinInitialScopePcnt, true,
					out Ctx.GrafNavHandle, out ErrorText)
					|| !LIB_GrafNavTools.GrafNavTools_GetGrafNavStripRef(Ctx.GrafNavHandle, out GrafNavStrip, out ErrorText))
				{
					GCTCGC_ErrorText = ComponentLabel+": "+ErrorText;
					goto EndOfFunction;
				}

				// The strip's data area is the whole strip, so a window position in percent of
				// the strip is a position in percent of the records.
				ComponentLabel = "Set GrafNav strip parameters";
				GraphPane NavPane = GrafNavStrip.GraphPane;
				SetupChartPane(NavPane, Color.White);
				NavPane.Margin.All = 0;
				NavPane.Chart.Border.IsVisible = false;
				NavPane.XAxis.IsVisible = false;
				NavPane.YAxis.IsVisible = false;
				NavPane.Y2Axis.IsVisible = false;
				GrafNavStrip.AxisChange();
			}
			catch (Exception ex)
			{
				GCTCGC_ErrorText = ComponentLabel+": "+ex.Message;
				goto EndOfFunction;
			}

			GCTCGC_ErrorText = "";
		}

		EndOfFunction:
		if ((GCTCGC_ErrorText != "") && (GCTCGC_NewGrafContextHandle != -1))
		{
			String DisposalErrorText;
			if (!GrafContextTools_DisposeGrafContext(GCTCGC_NewGrafContextHandle, out DisposalErrorText))
			{
				DBGT.ODSNi(".Dispose GrafContext: "+DisposalErrorText);
			}
			GCTCGC_NewGrafContextHandle = -1;
		}

		return (TraceEnd("GrafContextTools_CreateGrafContext()", GCTCGC_ErrorText));
	}

	public static Boolean GrafContextTools_DisposeGrafContext(Int32 GCTDGC_GrafContextHandle, out String GCTDGC_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Disposes the navigator, the chart, the checkboxes and the
	*	panel of a context and frees its slot for reuse.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_DisposeGrafContext("+GCTDGC_GrafContextHandle.ToString()+")");
		GCTDGC_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTDGC_GrafContextHandle, false))
		{
			GCTDGC_ErrorText = InvalidGrafContextHandleText;
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTDGC_GrafContextHandle];
			String ErrorText;
			if ((Ctx.GrafNavHandle != -1) && !LIB_GrafNavTools.GrafNavTools_DisposeGrafNav(Ctx.GrafNavHandle, out ErrorText))
			{
				DBGT.ODSNi(".Dispose GrafNav: "+ErrorText);
			}

			DBGT.ODSi(".Dispose checkboxes, GrafView, GrafCtl and GrafPanel...");
			try
			{
				if (Ctx.GrafCtl != null) { RemoveFieldGroupCheckboxes(Ctx); Ctx.GrafCtl.Dispose(); }
				if (Ctx.CheckBoxesFont != null) { Ctx.CheckBoxesFont.Dispose(); }
				if (Ctx.GrafView != null) { Ctx.GrafView.Dispose(); }
				// Disposing the panel also takes it out of the parent control.
				if (Ctx.GrafPanel != null) { Ctx.GrafPanel.Dispose(); }
				DBGT.ODSN("OK");
			}
			catch (Exception ex)
			{
				DBGT.ODSN(ex.Message);
			}

			// The slot is freed whether or not disposal threw.
			_GrafContextInfoSet[GCTDGC_GrafContextHandle] = new GrafContextInfoType();
			GCTDGC_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_DisposeGrafContext()", GCTDGC_ErrorText));
	}

	public static Boolean GrafContextTools_ConnectDataSourceToGrafContext(Int32 GCTCDSTGC_GrafContextHandle,
		DBToolsDataSourceAddressInfoType GCTCDSTGC_DataSourceAddressInfo, out String GCTCDSTGC_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Keeps the data source address for UpdateGrafContext. The data
	*	read from a previous source is dropped.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_ConnectDataSourceToGrafContext()");
		GCTCDSTGC_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTCDSTGC_GrafContextHandle))
		{
			GCTCDSTGC_ErrorText = InvalidGrafContextHandleText;
		}
		else if ((GCTCDSTGC_DataSourceAddressInfo.DataSourceTechnology != DBToolsDataSourceTechnologyType.DataSrc_DelimTextFile)
			&& (GCTCDSTGC_DataSourceAddressInfo.DataSourceTechnology != DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile))
		{
			GCTCDSTGC_ErrorText = "Unsupported data source technology ["+GCTCDSTGC_DataSourceAddressInfo.DataSourceTechnology.ToString()+"]";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTCDSTGC_GrafContextHandle];
			DBGT.ODSNi(".Data source = "+GCTCDSTGC_DataSourceAddressInfo.DataSourceLocation+" | "+GCTCDSTGC_DataSourceAddressInfo.DataSourceTable);
			Ctx.DataSourceAddressInfo = GCTCDSTGC_DataSourceAddressInfo;
			Ctx.DataSourceConnected = true;
			Ctx.DataSourceRecCount = 0;
			Ctx.GrafNavData = null;
			Ctx.GrafViewData = null;
			GCTCDSTGC_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_ConnectDataSourceToGrafContext()", GCTCDSTGC_ErrorText));
	}

	public static Boolean GrafContextTools_AddDataSourceFieldGroupToGrafContext(Int32 GCTADSFGTGC_GrafContextHandle,
		GraphFieldGroupInfoType GCTADSFGTGC_DataSourceFieldGroupInfo, out String GCTADSFGTGC_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Appends a field group (with its own copies of the arrays). It
	*	shows at the next redraw; its checkbox comes with the next checkbox setup.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_AddDataSourceFieldGroupToGrafContext()");
		GCTADSFGTGC_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTADSFGTGC_GrafContextHandle))
		{
			GCTADSFGTGC_ErrorText = InvalidGrafContextHandleText;
		}
		else if ((GCTADSFGTGC_DataSourceFieldGroupInfo.GroupFieldNameSet == null)
			|| (GCTADSFGTGC_DataSourceFieldGroupInfo.GroupFieldColorSet == null)
			|| (GCTADSFGTGC_DataSourceFieldGroupInfo.GroupFieldNameSet.Length != GCTADSFGTGC_DataSourceFieldGroupInfo.GroupFieldColorSet.Length))
		{
			GCTADSFGTGC_ErrorText = "Invalid data source field group (field names and colours must match)";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTADSFGTGC_GrafContextHandle];
			DBGT.ODSNi(".Group = "+GCTADSFGTGC_DataSourceFieldGroupInfo.GroupDscr+" ["+String.Join("|", GCTADSFGTGC_DataSourceFieldGroupInfo.GroupFieldNameSet)+"]");
			Array.Resize(ref Ctx.FieldGroupSet, Ctx.FieldGroupSet.Length+1);
			Ctx.FieldGroupSet[Ctx.FieldGroupSet.Length-1] = CopyFieldGroup(GCTADSFGTGC_DataSourceFieldGroupInfo);
			GCTADSFGTGC_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_AddDataSourceFieldGroupToGrafContext()", GCTADSFGTGC_ErrorText));
	}

	public static Boolean GrafContextTools_UpdateGrafContext(Int32 GCTUGC_GrafContextHandle, Boolean GCTUGC_UpdateGrafNav,
		Boolean GCTUGC_UpdateGrafView, Boolean GCTUGC_MakeGrafPanelVisible, out String GCTUGC_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Reads the connected data source and redraws:
	* - the GrafNav strip: the whole source, thinned to about the strip's width
	*	in records (also read for a GrafView update when not read yet, since the
	*	source's record count comes with it);
	* - the GrafView: the records under the GrafNav window, a framed fetch from
	*	position % of the record count spanning scope % of it, thinned to about
	*	the view's width;
	* and then shows the GrafPanel when asked.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_UpdateGrafContext("+GCTUGC_GrafContextHandle.ToString()+")");
		GCTUGC_ErrorText = "<Undefined>";
		Chart GrafNavStrip;

		if (!IsGrafContextHandleValid(GCTUGC_GrafContextHandle))
		{
			GCTUGC_ErrorText = InvalidGrafContextHandleText;
			goto EndOfFunction;
		}

		GrafContextInfoType Ctx = _GrafContextInfoSet[GCTUGC_GrafContextHandle];
		if ((GCTUGC_UpdateGrafNav || GCTUGC_UpdateGrafView) && !Ctx.DataSourceConnected)
		{
			GCTUGC_ErrorText = "No data source connected to the GrafContext";
			goto EndOfFunction;
		}
		if (!LIB_GrafNavTools.GrafNavTools_GetGrafNavStripRef(Ctx.GrafNavHandle, out GrafNavStrip, out GCTUGC_ErrorText))
		{
			goto EndOfFunction;
		}

		// For a fixed-width source the record count comes from DBTools_GetRecCount, for any other
		// from the pre-skip count of the whole-source fetch.
		if ((GCTUGC_UpdateGrafNav || (GCTUGC_UpdateGrafView && (Ctx.GrafNavData == null)))
			&& (!FetchDataSourceRecords(Ctx, (UInt32)GrafNavStrip.Width, false, 0U, 0U, out Ctx.GrafNavData, out Ctx.DataSourceRecCount, out GCTUGC_ErrorText)
				|| ((Ctx.DataSourceAddressInfo.DataSourceTechnology == DBToolsDataSourceTechnologyType.DataSrc_FixedTextFile)
					&& !LIB_DBTools.DBTools_GetRecCount(Ctx.DataSourceAddressInfo, out Ctx.DataSourceRecCount, out GCTUGC_ErrorText))
				|| !DrawGrafChart(Ctx, GrafNavStrip, Ctx.GrafNavData, out GCTUGC_ErrorText)))
		{
			goto EndOfFunction;
		}
		DBGT.ODSNi(".Data source record count = "+Ctx.DataSourceRecCount.ToString());

		if (GCTUGC_UpdateGrafView)
		{
			Double PositionPcnt, ScopePcnt;
			UInt32 FramingStart = 0U, FramingCount = 0U, PreSkipRecCount;
			if (!LIB_GrafNavTools.GrafNavTools_GetGrafNavViewInfo(Ctx.GrafNavHandle, out PositionPcnt, out ScopePcnt, out GCTUGC_ErrorText))
			{
				goto EndOfFunction;
			}
			// A framing count of 0 would read everything, so an empty source reads nothing.
			Ctx.GrafViewData = null;
			if (Ctx.DataSourceRecCount > 0)
			{
				FramingStart = Math.Min((UInt32)Math.Floor(Ctx.DataSourceRecCount * (PositionPcnt / 100.0)), Ctx.DataSourceRecCount-1);
				FramingCount = Math.Max(1U, Math.Min((UInt32)Math.Ceiling(Ctx.DataSourceRecCount * (ScopePcnt / 100.0)), Ctx.DataSourceRecCount - FramingStart));
				DBGT.ODSNi(".GrafView records = "+FramingStart.ToString()+" +"+FramingCount.ToString());
			}
			if (((FramingCount > 0U)
				&& !FetchDataSourceRecords(Ctx, (UInt32)Ctx.GrafView.Width, true, FramingStart, FramingCount, out Ctx.GrafViewData, out PreSkipRecCount, out GCTUGC_ErrorText))
				|| !DrawGrafChart(Ctx, Ctx.GrafView, Ctx.GrafViewData, out GCTUGC_ErrorText))
			{
				goto EndOfFunction;
			}
		}

		if (GCTUGC_MakeGrafPanelVisible)
		{
			Ctx.GrafPanel.Visible = true;
			Ctx.GrafPanel.BringToFront();
		}

		GCTUGC_ErrorText = "";

		EndOfFunction:
		return (TraceEnd("GrafContextTools_UpdateGrafContext()", GCTUGC_ErrorText));
	}

	/******************************************************************************
	* NOTE: The GrafNav setters and getter below go through the matching
	*	GrafNavTools_ calls on the context's navigator. The setters move the
	*	window only; the GrafView follows at the next UpdateGrafContext.
	******************************************************************************/
	public static Boolean GrafContextTools_SetGrafNavPosition(Int32 GCTSGNP_GrafContextHandle, Double GCTSGNP_TargetPositionPercentage,
		out String GCTSGNP_ErrorText, Double GCTSGNP_ActualPositionPercentage = 0.0)
	{
		TraceBegin("GrafContextTools_SetGrafNavPosition()");
		Int32 GrafNavHandle;

		if (GetGrafNavHandle(GCTSGNP_GrafContextHandle, out GrafNavHandle, out GCTSGNP_ErrorText))
		{
			LIB_GrafNavTools.GrafNavTools_SetGrafNavPosition(GrafNavHandle, GCTSGNP_TargetPositionPercentage,
				out GCTSGNP_ErrorText, GCTSGNP_ActualPositionPercentage);
		}

		return (TraceEnd("GrafContextTools_SetGrafNavPosition()", GCTSGNP_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafNavScope(Int32 GCTSGNS_GrafContextHandle, Double GCTSGNS_TargetScopePercentage,
		out String GCTSGNS_ErrorText, Double GCTSGNS_NewPositionPercentage = 0.0)
	{
		TraceBegin("GrafContextTools_SetGrafNavScope()");
		Int32 GrafNavHandle;

		if (GetGrafNavHandle(GCTSGNS_GrafContextHandle, out GrafNavHandle, out GCTSGNS_ErrorText))
		{
			LIB_GrafNavTools.GrafNavTools_SetGrafNavScope(GrafNavHandle, GCTSGNS_TargetScopePercentage,
				out GCTSGNS_ErrorText, GCTSGNS_NewPositionPercentage);
		}

		return (TraceEnd("GrafContextTools_SetGrafNavScope()", GCTSGNS_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafNavScopeLimits(Int32 GCTSGNSL_GrafContextHandle, Double GCTSGNSL_GrafNavScopePcntMin,
		Double GCTSGNSL_GrafNavScopePcntMax, out String GCTSGNSL_ErrorText)
	{
		TraceBegin("GrafContextTools_SetGrafNavScopeLimits()");
		Int32 GrafNavHandle;

		if (GetGrafNavHandle(GCTSGNSL_GrafContextHandle, out GrafNavHandle, out GCTSGNSL_ErrorText))
		{
			LIB_GrafNavTools.GrafNavTools_SetGrafNavScopeLimits(GrafNavHandle, GCTSGNSL_GrafNavScopePcntMin,
				GCTSGNSL_GrafNavScopePcntMax, out GCTSGNSL_ErrorText);
		}

		return (TraceEnd("GrafContextTools_SetGrafNavScopeLimits()", GCTSGNSL_ErrorText));
	}

	public static Boolean GrafContextTools_GetGrafContextGrafNavViewInfo(Int32 GCTGGCGNVI_GrafContextHandle,
		out Double GCTGGCGNVI_GrafNavViewPositionPercentage, out Double GCTGGCGNVI_GrafNavViewScopePercentage,
		out String GCTGGCGNVI_ErrorText)
	{
		TraceBegin("GrafContextTools_GetGrafContextGrafNavViewInfo()");
		Int32 GrafNavHandle;
		GCTGGCGNVI_GrafNavViewPositionPercentage = 0.0;
		GCTGGCGNVI_GrafNavViewScopePercentage = 0.0;

		if (GetGrafNavHandle(GCTGGCGNVI_GrafContextHandle, out GrafNavHandle, out GCTGGCGNVI_ErrorText))
		{
			LIB_GrafNavTools.GrafNavTools_GetGrafNavViewInfo(GrafNavHandle, out GCTGGCGNVI_GrafNavViewPositionPercentage,
				out GCTGGCGNVI_GrafNavViewScopePercentage, out GCTGGCGNVI_ErrorText);
		}

		return (TraceEnd("GrafContextTools_GetGrafContextGrafNavViewInfo()", GCTGGCGNVI_ErrorText));
	}

	public static Boolean GrafContextTools_CopyGrafNavPositionAndScope(Int32 GCTCGNPAS_SourceGrafContextHandle,
		Int32 GCTCGNPAS_TargetGrafContextHandle, out String GCTCGNPAS_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Copies the GrafNav scope limits, the scope and then the
	*	position from one context to another.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_CopyGrafNavPositionAndScope()");
		Int32 SourceGrafNav, TargetGrafNav;
		Double ScopePcntMin, ScopePcntMax, PositionPcnt, ScopePcnt;

		if (GetGrafNavHandle(GCTCGNPAS_SourceGrafContextHandle, out SourceGrafNav, out GCTCGNPAS_ErrorText)
			&& GetGrafNavHandle(GCTCGNPAS_TargetGrafContextHandle, out TargetGrafNav, out GCTCGNPAS_ErrorText)
			&& LIB_GrafNavTools.GrafNavTools_GetGrafNavScopeLimits(SourceGrafNav, out ScopePcntMin, out ScopePcntMax, out GCTCGNPAS_ErrorText)
			&& LIB_GrafNavTools.GrafNavTools_SetGrafNavScopeLimits(TargetGrafNav, ScopePcntMin, ScopePcntMax, out GCTCGNPAS_ErrorText)
			&& LIB_GrafNavTools.GrafNavTools_GetGrafNavViewInfo(SourceGrafNav, out PositionPcnt, out ScopePcnt, out GCTCGNPAS_ErrorText)
			&& LIB_GrafNavTools.GrafNavTools_SetGrafNavScope(TargetGrafNav, ScopePcnt, out GCTCGNPAS_ErrorText))
		{
			LIB_GrafNavTools.GrafNavTools_SetGrafNavPosition(TargetGrafNav, PositionPcnt, out GCTCGNPAS_ErrorText);
		}

		return (TraceEnd("GrafContextTools_CopyGrafNavPositionAndScope()", GCTCGNPAS_ErrorText));
	}

	public static Boolean GrafContextTools_SetupDataSourceFieldGroupCheckboxes(Int32 GCTSDSFGC_GrafContextHandle,
		Int32 GCTSDSFGC_CheckBoxesPerRow, String GCTSDSFGC_CheckBoxesFontName, Single GCTSDSFGC_CheckBoxesFontPointSize,
		out String GCTSDSFGC_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Replaces the GrafCtl checkboxes with one per group, perRow to
	*	a row: text = description, checked = GroupActive, in the group's first
	*	colour. A toggle sets GroupActive and redraws both charts.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_SetupDataSourceFieldGroupCheckboxes()");
		GCTSDSFGC_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTSDSFGC_GrafContextHandle))
		{
			GCTSDSFGC_ErrorText = InvalidGrafContextHandleText;
		}
		else if (GCTSDSFGC_CheckBoxesPerRow < 1)
		{
			GCTSDSFGC_ErrorText = "Invalid checkbox count per row";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTSDSFGC_GrafContextHandle];
			try
			{
				Font NewFont = new Font(GCTSDSFGC_CheckBoxesFontName, GCTSDSFGC_CheckBoxesFontPointSize);
				RemoveFieldGroupCheckboxes(Ctx);
				if (Ctx.CheckBoxesFont != null) { Ctx.CheckBoxesFont.Dispose(); }
				Ctx.CheckBoxesFont = NewFont;
				Ctx.CheckBoxesPerRow = GCTSDSFGC_CheckBoxesPerRow;
				BuildFieldGroupCheckboxes(Ctx);
				GCTSDSFGC_ErrorText = "";
			}
			catch (Exception ex)
			{
				GCTSDSFGC_ErrorText = ex.Message;
			}
		}

		return (TraceEnd("GrafContextTools_SetupDataSourceFieldGroupCheckboxes()", GCTSDSFGC_ErrorText));
	}

	public static Boolean GrafContextTools_ClearDataSourceFieldGroupInfoAndCheckboxes(Int32 GCTCDSFGIAC_GrafContextHandle, out String GCTCDSFGIAC_ErrorText)
	{
		TraceBegin("GrafContextTools_ClearDataSourceFieldGroupInfoAndCheckboxes()");
		GCTCDSFGIAC_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTCDSFGIAC_GrafContextHandle))
		{
			GCTCDSFGIAC_ErrorText = InvalidGrafContextHandleText;
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTCDSFGIAC_GrafContextHandle];
			RemoveFieldGroupCheckboxes(Ctx);
			Ctx.FieldGroupSet = new GraphFieldGroupInfoType[0];
			GCTCDSFGIAC_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_ClearDataSourceFieldGroupInfoAndCheckboxes()", GCTCDSFGIAC_ErrorText));
	}

	public static void UpdateDataSourceFieldGroupNames(Int32 UDSFGN_GrafContextHandle, String[] UDSFGN_NewNamesInOrder)
	/******************************************************************************
	* DESCRIPTION: Renames the groups, and their checkboxes, in order. Names
	*	beyond the group count are ignored. There is no error report.
	******************************************************************************/
	{
		TraceBegin("UpdateDataSourceFieldGroupNames()");
		String ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(UDSFGN_GrafContextHandle))
		{
			ErrorText = InvalidGrafContextHandleText;
		}
		else if (UDSFGN_NewNamesInOrder == null)
		{
			ErrorText = "No group names given";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[UDSFGN_GrafContextHandle];
			for (Int32 Index = 0; Index < Math.Min(UDSFGN_NewNamesInOrder.Length, Ctx.FieldGroupSet.Length); Index++)
			{
				Ctx.FieldGroupSet[Index].GroupDscr = UDSFGN_NewNamesInOrder[Index];
				if (Index < Ctx.FieldGroupCheckBoxSet.Length) { Ctx.FieldGroupCheckBoxSet[Index].Text = UDSFGN_NewNamesInOrder[Index]; }
			}
			ErrorText = "";
		}

		TraceEnd("UpdateDataSourceFieldGroupNames()", ErrorText);
	}

	public static Boolean GrafContextTools_SetGrafContextAxisLimits(Int32 GCTSGCAL_GrafContextHandle, GraphYAxisIDType GCTSGCAL_AxisToLimit,
		Boolean GCTSGCAL_AxisLimitActive, Double GCTSGCAL_AxisLimitLO, Double GCTSGCAL_AxisLimitHI, out String GCTSGCAL_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Gives a GrafView Y axis a fixed scale from LO to HI while the
	*	limit is active, and an automatic scale otherwise.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_SetGrafContextAxisLimits()");
		GCTSGCAL_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTSGCAL_GrafContextHandle))
		{
			GCTSGCAL_ErrorText = InvalidGrafContextHandleText;
		}
		else if (GCTSGCAL_AxisLimitActive && !(GCTSGCAL_AxisLimitLO < GCTSGCAL_AxisLimitHI))
		{
			GCTSGCAL_ErrorText = "Invalid axis limits (LO must be below HI)";
		}
		else
		{
			Chart GrafView = _GrafContextInfoSet[GCTSGCAL_GrafContextHandle].GrafView;
			Scale AxisScale = (GCTSGCAL_AxisToLimit == GraphYAxisIDType.YAxis_Irradiance)
				? GrafView.GraphPane.Y2Axis.Scale : GrafView.GraphPane.YAxis.Scale;
			if (GCTSGCAL_AxisLimitActive)
			{
				AxisScale.Min = GCTSGCAL_AxisLimitLO;
				AxisScale.Max = GCTSGCAL_AxisLimitHI;
			}
			AxisScale.MinAuto = !GCTSGCAL_AxisLimitActive;
			AxisScale.MaxAuto = !GCTSGCAL_AxisLimitActive;
			GrafView.AxisChange();
			GrafView.Invalidate();
			GCTSGCAL_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_SetGrafContextAxisLimits()", GCTSGCAL_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafContextTimeAxisModifiers(Int32 GCTSGCTAM_GrafContextHandle, Double GCTSGCTAM_NewTimeAxisOffset,
		Double GCTSGCTAM_NewTimeAxisDivisor, String GCTSGCTAM_NewTimeAxisFormat, out String GCTSGCTAM_ErrorText)
	/******************************************************************************
	* DESCRIPTION: X = (TESTTIME - offset) / divisor, with the GrafView's time
	*	tick labels in the given .NET number format ("" = automatic). Both
	*	charts are redrawn from the data already read.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_SetGrafContextTimeAxisModifiers()");
		GCTSGCTAM_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTSGCTAM_GrafContextHandle))
		{
			GCTSGCTAM_ErrorText = InvalidGrafContextHandleText;
		}
		else if ((GCTSGCTAM_NewTimeAxisDivisor == 0.0) || Double.IsNaN(GCTSGCTAM_NewTimeAxisDivisor) || Double.IsInfinity(GCTSGCTAM_NewTimeAxisDivisor))
		{
			GCTSGCTAM_ErrorText = "Invalid time axis divisor";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTSGCTAM_GrafContextHandle];
			try
			{
				// A format that .NET refuses is refused here, before anything changes.
				(1.5).ToString(GCTSGCTAM_NewTimeAxisFormat ?? "", CultureInfo.CurrentCulture);
				Ctx.TimeAxisOffset = GCTSGCTAM_NewTimeAxisOffset;
				Ctx.TimeAxisDivisor = GCTSGCTAM_NewTimeAxisDivisor;
				if (String.IsNullOrEmpty(GCTSGCTAM_NewTimeAxisFormat))
				{
					Ctx.GrafView.GraphPane.XAxis.Scale.FormatAuto = true;
				}
				else
				{
					Ctx.GrafView.GraphPane.XAxis.Scale.Format = GCTSGCTAM_NewTimeAxisFormat;
					Ctx.GrafView.GraphPane.XAxis.Scale.FormatAuto = false;
				}
				RedrawGrafContext(Ctx, out GCTSGCTAM_ErrorText);
			}
			catch (FormatException)
			{
				GCTSGCTAM_ErrorText = "Invalid time axis format ["+GCTSGCTAM_NewTimeAxisFormat+"]";
			}
		}

		return (TraceEnd("GrafContextTools_SetGrafContextTimeAxisModifiers()", GCTSGCTAM_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafContextAxisTitleText(Int32 GCTSGCATT_GrafContextHandle, GraphAxisIDType GCTSGCATT_AxisToTitle,
		String GCTSGCATT_AxisTitleText, out String GCTSGCATT_ErrorText)
	{
		TraceBegin("GrafContextTools_SetGrafContextAxisTitleText()");
		GCTSGCATT_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTSGCATT_GrafContextHandle))
		{
			GCTSGCATT_ErrorText = InvalidGrafContextHandleText;
		}
		else
		{
			Chart GrafView = _GrafContextInfoSet[GCTSGCATT_GrafContextHandle].GrafView;
			switch (GCTSGCATT_AxisToTitle)
			{
				case GraphAxisIDType.Axis_X_Time: GrafView.GraphPane.XAxis.Title.Text = GCTSGCATT_AxisTitleText; break;
				case GraphAxisIDType.Axis_Y_TemperatureHumidity: GrafView.GraphPane.YAxis.Title.Text = GCTSGCATT_AxisTitleText; break;
				case GraphAxisIDType.Axis_Y_Irradiance: GrafView.GraphPane.Y2Axis.Title.Text = GCTSGCATT_AxisTitleText; break;
				default: GCTSGCATT_ErrorText = "Invalid axis ID ["+GCTSGCATT_AxisToTitle.ToString()+"]"; goto EndOfFunction;
			}
			GrafView.AxisChange();
			GrafView.Invalidate();
			GCTSGCATT_ErrorText = "";
		}

		EndOfFunction:
		return (TraceEnd("GrafContextTools_SetGrafContextAxisTitleText()", GCTSGCATT_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafContextFullLegendTitleInfo(Int32 GCTSGCFLTI_GrafContextHandle, String GCTSGCFLTI_TitleText,
		String GCTSGCFLTI_TitleFontName, Single GCTSGCFLTI_TitleFontSize, out String GCTSGCFLTI_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Sets the title of the full (ImageType.All) image. A font name
	*	of "" and a size of 0 keep the current font.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_SetGrafContextFullLegendTitleInfo()");
		GCTSGCFLTI_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTSGCFLTI_GrafContextHandle))
		{
			GCTSGCFLTI_ErrorText = InvalidGrafContextHandleText;
		}
		else if (GCTSGCFLTI_TitleFontSize < 0f)
		{
			GCTSGCFLTI_ErrorText = "Invalid full legend title font size";
		}
		else
		{
			GrafContextInfoType Ctx = _GrafContextInfoSet[GCTSGCFLTI_GrafContextHandle];
			Ctx.FullLegendTitleText = GCTSGCFLTI_TitleText ?? "";
			if (!String.IsNullOrEmpty(GCTSGCFLTI_TitleFontName)) { Ctx.FullLegendTitleFontName = GCTSGCFLTI_TitleFontName; }
			if (GCTSGCFLTI_TitleFontSize > 0f) { Ctx.FullLegendTitleFontPointSize = GCTSGCFLTI_TitleFontSize; }
			GCTSGCFLTI_ErrorText = "";
		}

		return (TraceEnd("GrafContextTools_SetGrafContextFullLegendTitleInfo()", GCTSGCFLTI_ErrorText));
	}

	public static Boolean GrafContextTools_GetGrafContextImage(Int32 GCTGGCI_GrafContextHandle, ImageType GCTGGCI_ImageType,
		out Image GCTGGCI_TargetImage, out String GCTGGCI_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Returns a new bitmap, which the caller disposes:
	* - MainChart: the GrafView;
	* - NavChart: the GrafNav strip;
	* - AllExceptLegend: the GrafView over the GrafNav strip;
	* - All (= ExportImage): the full legend title, the group legend (the GrafCtl
	*	checkboxes), the GrafView and the GrafNav strip, top to bottom.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_GetGrafContextImage("+GCTGGCI_ImageType.ToString()+")");
		GCTGGCI_ErrorText = "<Undefined>";
		GCTGGCI_TargetImage = null;

		if (!IsGrafContextHandleValid(GCTGGCI_GrafContextHandle))
		{
			GCTGGCI_ErrorText = InvalidGrafContextHandleText;
			goto EndOfFunction;
		}

		GrafContextInfoType Ctx = _GrafContextInfoSet[GCTGGCI_GrafContextHandle];
		Image NavImage = null;
		var Parts = new System.Collections.Generic.List<Image>();
		try
		{
			switch (GCTGGCI_ImageType)
			{
				case ImageType.MainChart:
					GCTGGCI_TargetImage = Ctx.GrafView.GetChartBitmap();
					break;

				case ImageType.NavChart:
					LIB_GrafNavTools.GrafNavTools_GetGrafNavStripImage(Ctx.GrafNavHandle, out GCTGGCI_TargetImage, out GCTGGCI_ErrorText);
					goto EndOfFunction;

				case ImageType.AllExceptLegend:
				case ImageType.All:
					if (!LIB_GrafNavTools.GrafNavTools_GetGrafNavStripImage(Ctx.GrafNavHandle, out NavImage, out GCTGGCI_ErrorText))
					{
						goto EndOfFunction;
					}
					Image ViewImage = Ctx.GrafView.GetChartBitmap();
					Int32 Width = Math.Max(ViewImage.Width, NavImage.Width);
					if (GCTGGCI_ImageType == ImageType.All)
					{
						if (Ctx.FullLegendTitleText != "") { Parts.Add(RenderFullLegendTitle(Ctx, Math.Max(Width, Ctx.GrafCtl.Width))); }
						if (Ctx.FieldGroupCheckBoxSet.Length > 0) { Parts.Add(RenderFieldGroupLegend(Ctx)); }
					}
					Parts.Add(ViewImage);
					Parts.Add(NavImage);
					NavImage = null;

					Int32 Height = 0;
					foreach (Image Part in Parts) { Width = Math.Max(Width, Part.Width); Height += Part.Height; }
					Bitmap Composite = new Bitmap(Width, Height);
					using (Graphics CompositeGraphics = Graphics.FromImage(Composite))
					{
						CompositeGraphics.Clear(Color.FromArgb(255, Ctx.GrafPanel.BackColor));
						Int32 Top = 0;
						foreach (Image Part in Parts) { CompositeGraphics.DrawImageUnscaled(Part, 0, Top); Top += Part.Height; }
					}
					GCTGGCI_TargetImage = Composite;
					break;

				default:
					GCTGGCI_ErrorText = "Invalid image type ["+GCTGGCI_ImageType.ToString()+"]";
					goto EndOfFunction;
			}
			GCTGGCI_ErrorText = "";
		}
		catch (Exception ex)
		{
			GCTGGCI_ErrorText = ex.Message;
		}
		finally
		{
			foreach (Image Part in Parts) { Part.Dispose(); }
			if (NavImage != null) { NavImage.Dispose(); }
		}

		EndOfFunction:
		return (TraceEnd("GrafContextTools_GetGrafContextImage()", GCTGGCI_ErrorText));
	}

	public static Boolean GrafContextTools_SetGrafContextComponentDimensions(Int32 GCTSGCCD_GrafContextHandle, Boolean GCTSGCCD_IsGrafView,
		Int32 GCTSGCCD_ComponentWidth, Int32 GCTSGCCD_ComponentHeight, Boolean GCTSGCCD_RefreshGraph,
		Boolean GCTSGCCD_OptimizeTextForPrinter, out String GCTSGCCD_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Resizes the GrafView (true) or the GrafNav strip (false, its
	*	window keeping position and scope in percent). Refresh redraws the chart
	*	from the data already read. The printer flag makes the chart's text scale
	*	with its new size instead of keeping its screen point size.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_SetGrafContextComponentDimensions()");
		GCTSGCCD_ErrorText = "<Undefined>";
		DBGT.ODSNi(".Component = "+(GCTSGCCD_IsGrafView ? "GrafView" : "GrafNav")+", "+GCTSGCCD_ComponentWidth.ToString()+" x "+GCTSGCCD_ComponentHeight.ToString());

		if (!IsGrafContextHandleValid(GCTSGCCD_GrafContextHandle))
		{
			GCTSGCCD_ErrorText = InvalidGrafContextHandleText;
			goto EndOfFunction;
		}
		if ((GCTSGCCD_ComponentWidth < 1) || (GCTSGCCD_ComponentHeight < 1))
		{
			GCTSGCCD_ErrorText = "Invalid GrafContext component dimensions";
			goto EndOfFunction;
		}

		GrafContextInfoType Ctx = _GrafContextInfoSet[GCTSGCCD_GrafContextHandle];
		Chart Component = Ctx.GrafView;
		Double PositionPcnt = 0.0, ScopePcnt = 0.0;
		if (!GCTSGCCD_IsGrafView
			&& (!LIB_GrafNavTools.GrafNavTools_GetGrafNavStripRef(Ctx.GrafNavHandle, out Component, out GCTSGCCD_ErrorText)
				|| !LIB_GrafNavTools.GrafNavTools_GetGrafNavViewInfo(Ctx.GrafNavHandle, out PositionPcnt, out ScopePcnt, out GCTSGCCD_ErrorText)))
		{
			goto EndOfFunction;
		}

		try
		{
			SetChartTextScaling(Component, GCTSGCCD_OptimizeTextForPrinter);
			Component.Size = new Size(GCTSGCCD_ComponentWidth, GCTSGCCD_ComponentHeight);
			if (!GCTSGCCD_IsGrafView)
			{
				// The GrafNav window spans the strip's height; its width and place follow the
				// kept scope and position.
				foreach (Control GrafNavWin in Component.Controls) { GrafNavWin.Height = GCTSGCCD_ComponentHeight; }
				if (!LIB_GrafNavTools.GrafNavTools_SetGrafNavScope(Ctx.GrafNavHandle, ScopePcnt, out GCTSGCCD_ErrorText)
					|| !LIB_GrafNavTools.GrafNavTools_SetGrafNavPosition(Ctx.GrafNavHandle, PositionPcnt, out GCTSGCCD_ErrorText))
				{
					goto EndOfFunction;
				}
			}
			if (GCTSGCCD_RefreshGraph
				&& !DrawGrafChart(Ctx, Component, (GCTSGCCD_IsGrafView ? Ctx.GrafViewData : Ctx.GrafNavData), out GCTSGCCD_ErrorText))
			{
				goto EndOfFunction;
			}
			GCTSGCCD_ErrorText = "";
		}
		catch (Exception ex)
		{
			GCTSGCCD_ErrorText = ex.Message;
		}

		EndOfFunction:
		return (TraceEnd("GrafContextTools_SetGrafContextComponentDimensions()", GCTSGCCD_ErrorText));
	}

	public static Boolean GrafContextTools_CopyGrafContextState(Int32 GCTCGCS_SourceGrafContextHandle, Int32 GCTCGCS_TargetGrafContextHandle,
		Boolean GCTCGCS_CopyFieldGroupsAndCheckboxStates, Boolean GCTCGCS_CopyGrafNavPositionAndScope, out String GCTCGCS_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Copies the field groups with their active states and the
	*	checkbox layout (first flag) and what CopyGrafNavPositionAndScope copies
	*	(second flag). The data source is not copied: the target has its own.
	******************************************************************************/
	{
		TraceBegin("GrafContextTools_CopyGrafContextState()");
		GCTCGCS_ErrorText = "<Undefined>";

		if (!IsGrafContextHandleValid(GCTCGCS_SourceGrafContextHandle) || !IsGrafContextHandleValid(GCTCGCS_TargetGrafContextHandle))
		{
			GCTCGCS_ErrorText = InvalidGrafContextHandleText;
			goto EndOfFunction;
		}

		GrafContextInfoType Source = _GrafContextInfoSet[GCTCGCS_SourceGrafContextHandle];
		GrafContextInfoType Target = _GrafContextInfoSet[GCTCGCS_TargetGrafContextHandle];
		if (GCTCGCS_CopyFieldGroupsAndCheckboxStates && (Source != Target))
		{
			try
			{
				RemoveFieldGroupCheckboxes(Target);
				Target.FieldGroupSet = Array.ConvertAll(Source.FieldGroupSet, CopyFieldGroup);
				if (Target.CheckBoxesFont != null) { Target.CheckBoxesFont.Dispose(); }
				Target.CheckBoxesPerRow = Source.CheckBoxesPerRow;
				Target.CheckBoxesFont = (Source.CheckBoxesFont == null) ? null : (Font)Source.CheckBoxesFont.Clone();
				if (Target.CheckBoxesPerRow > 0) { BuildFieldGroupCheckboxes(Target); }
			}
			catch (Exception ex)
			{
				GCTCGCS_ErrorText = ex.Message;
				goto EndOfFunction;
			}
		}
		if (GCTCGCS_CopyGrafNavPositionAndScope
			&& !GrafContextTools_CopyGrafNavPositionAndScope(GCTCGCS_SourceGrafContextHandle, GCTCGCS_TargetGrafContextHandle, out GCTCGCS_ErrorText))
		{
			goto EndOfFunction;
		}

		GCTCGCS_ErrorText = "";

		EndOfFunction:
		return (TraceEnd("GrafContextTools_CopyGrafContextState()", GCTCGCS_ErrorText));
	}

	#endregion
}
