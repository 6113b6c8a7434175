/*******************************************************************************
* LIBRARY: LIB_GrafNavTools
* DESCRIPTION: Provides functions for maintaining the state of and user
* interaction with animated "granularity" feedback of current view to underlying
* data space.
*******************************************************************************/
using System;
using System.Drawing;
using System.Windows.Forms;
using dotnetCHARTING.WinForms;

internal static class LIB_GrafNavTools
{
	#region MODULE STATE

	private struct GrafNavInfoType
	{
		public Boolean SlotFree;
		public Control GrafNavWin;
		public Chart GrafNavStrip;
		public GrafNavViewInfoType GrafNavViewInfo;
		public int GrafNavParentID;
		public GrafNavTools_GrafNavWinPosChangedCallbackType GrafNavWinPostChangedCallback;
		public bool _GrafNavWin_InMouseMove;
		public int _GrafNavWin_StartXPos;
	}

	private struct GrafNavViewInfoType
	{
		public Double CurrGrafNavViewPositionPcnt;
		public Double CurrGrafNavViewScopePcnt;
		public Double GrafNavViewScopePcntMin;
		public Double GrafNavViewScopePcntMax;
	}

	private static GrafNavInfoType[] _GrafNavInfoSet = (GrafNavInfoType[])Array.CreateInstance(typeof(GrafNavInfoType), 0);

	#endregion
	#region INTERFACE TYPES

	public delegate Boolean GrafNavTools_GrafNavWinPosChangedCallbackType
		(Int32 GNTGNWPSCT_GrafNavParentID, out String GNTGNWPSCT_ErrorText);

	#endregion
	#region PRIVATE UTILITY FUNCTIONS

	/// <summary>
	/// The position and scope must both lie in 0 to 100. Scope limits are not checked here.
	/// </summary>
	private static Boolean IsGrafNavValid(GrafNavInfoType IGNV_GrafNavInfo)
	{
		Boolean Result = false;

		if 
		(
			 (!IGNV_GrafNavInfo.SlotFree)
			 && (!(IGNV_GrafNavInfo.GrafNavStrip == null))
			 && (!(IGNV_GrafNavInfo.GrafNavWin == null))
			 && (IGNV_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewPositionPcnt >= (0.0))
			 && (IGNV_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewPositionPcnt <= (100.0))
			 && (IGNV_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewScopePcnt >= (0.0))
			 && (IGNV_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewScopePcnt <= (100.0))
		)
		{
			Result = true;
		}

		return (Result);
	}

	/// <summary>
	/// Passing false checks only the index range. Handlers use this while in-slot state may still
	/// be incomplete.
	/// </summary>
	private static Boolean IsGrafNavHandleValid(Int32 IGNHV_GrafNavHandle, Boolean IGNHV_DoComponentCheck = true)
	{
		Boolean Result = false;

		if 
		(
			(!(_GrafNavInfoSet == null)) 
			&& (IGNHV_GrafNavHandle >= 0)
			&& (IGNHV_GrafNavHandle < _GrafNavInfoSet.Length))
		{
			if (IGNHV_DoComponentCheck) 
			{ 
				Result = IsGrafNavValid(_GrafNavInfoSet[IGNHV_GrafNavHandle]); 
			}
			else 
			{ 
				Result = true; 
			}
		}

		return (Result);
	}

	private static void InitGrafNavInfo(ref GrafNavInfoType IGNI_GrafNavInfo)
	{
		IGNI_GrafNavInfo.SlotFree = true;

		IGNI_GrafNavInfo.GrafNavStrip = null;
		IGNI_GrafNavInfo.GrafNavWin = null;

		IGNI_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewPositionPcnt = 0.0;
		IGNI_GrafNavInfo.GrafNavViewInfo.CurrGrafNavViewScopePcnt = 0.0;
		// These defaults set the allowed scope range to 1% to 100% until SetGrafNavScopeLimits is
		// called.
		IGNI_GrafNavInfo.GrafNavViewInfo.GrafNavViewScopePcntMin = 1.0;
		IGNI_GrafNavInfo.GrafNavViewInfo.GrafNavViewScopePcntMax = 100.0;

		// Int32.MaxValue marks a slot that has no parent ID assigned.
		IGNI_GrafNavInfo.GrafNavParentID = Int32.MaxValue;

		IGNI_GrafNavInfo.GrafNavWinPostChangedCallback = null;
	}

	/// <summary>
	/// The array only grows. Freed slots are reused from the lowest index, so handles stay stable
	/// while their slot is in use.
	/// </summary>
	private static Int32 GetFreeGrafNavInfoSlot()
	/******************************************************************************
	* DESCRIPTION: Returns the index of a free GrafNav info slot. First, the
	* slot list is searched for an existing free slot; if none are found the
	* slot array is increased with one more slot.
	******************************************************************************/
	{
		DBGT.ODSN("");
		DBGT.ODSNi("GetFreeGrafNavInfoSlot() BEGIN");
		DBGT.ODIndentPlus(2);
		Int32 Result = -1;

		DBGT.ODSi(".Find existing free slot...");
		Int32 Index = 0;
		Int32 Count = _GrafNavInfoSet.Length;
		while (!(Index == Count) && (Result == -1))
		{
			if (_GrafNavInfoSet[Index].SlotFree) 
			{ 
				Result = Index; 
			}
			else
			{
				Index++;
			}
		}
		DBGT.ODIN(Result);

		if (Result == -1)
		{
			DBGT.ODSi(".Allocate new free slot...");
			try
			{
				// Increase the array size by one slot
				Array.Resize<GrafNavInfoType>(ref _GrafNavInfoSet, (_GrafNavInfoSet.Length+1));
				Result = _GrafNavInfoSet.Length-1; // The last slot in the (new) array

				// Set initial state for the new slot
				InitGrafNavInfo(ref _GrafNavInfoSet[Result]);
			}
			catch (Exception ex)
			{
				DBGT.ODS(ex.Message+"...");
			}
			DBGT.ODIN(Result);
		}

		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt("GetFreeGrafNavInfoSlot() END", (Result != -1), "", "...NO FREE SLOT AVAIL");
		DBGT.ODSN("");

		return (Result);
	}

	private static Double GetGrafNavWinPositionPcnt(GrafNavInfoType GGNWPP_GrafNavInfo)
	{
		// This assumes the strip width is non-zero. The result is the left edge as a percentage of
		// the strip width.
		return (100.0 * (Convert.ToDouble(GGNWPP_GrafNavInfo.GrafNavWin.Left) / Convert.ToDouble(GGNWPP_GrafNavInfo.GrafNavStrip.Width)));
	}

	/// <summary>
	/// The caller must pass a handle already checked to be in range. This returns false both when
	/// no callback is registered and when the callback reports failure; the error text is only
	/// logged.
	/// </summary>
	private static Boolean DoGrafNavWinPostChangedCallback(Int32 DGNWPCC_ValidatedGrafNavInfoHandle)
	{
		Boolean Result = false;

		if (!(_GrafNavInfoSet[DGNWPCC_ValidatedGrafNavInfoHandle].GrafNavWinPostChangedCallback == null))
		{
			DBGT.ODSN("");
			DBGT.ODSNi("*** GrafNavWinPostChangedCallback()...");
			String ErrorText;
			if (_GrafNavInfoSet[DGNWPCC_ValidatedGrafNavInfoHandle].GrafNavWinPostChangedCallback(_GrafNavInfoSet[DGNWPCC_ValidatedGrafNavInfoHandle].GrafNavParentID, out ErrorText))
			{
				Result = true;
				DBGT.ODSN("OK");
			}
			else
			{
				DBGT.ODSN(ErrorText);
			}
			DBGT.ODSN("");
		}

		return (Result);
	}
	
	public static void GrafNavTools_MoveGrafNavWin_DoMouseMove(Int32 GNTMGNWDMM_GrafNavInfoHandle, Int32 GNTMGNWDMM_CurrXPos)
	{
		// This passes false so the component check is skipped. It still reads GrafNavWin and
		// GrafNavStrip, which are only non-null once creation has assigned them; mouse tracking is
		// only armed by handlers that creation attaches.
		if 
		(
			IsGrafNavHandleValid(GNTMGNWDMM_GrafNavInfoHandle, false)
			&& _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle]._GrafNavWin_InMouseMove
		)
		{
			// The delta is measured from the mouse-down X, and e.X is relative to the window
			// itself. Because the window moves with the cursor, the same offset stays valid on
			// each move without resetting the start position.
			Int32 GrafNavWinDeltaXPos = (GNTMGNWDMM_CurrXPos - _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle]._GrafNavWin_StartXPos);
			Int32 NewGrafNavWinLeft = _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavWin.Left + GrafNavWinDeltaXPos;
			// The window is clamped so it stays wholly inside the strip. The stored percentage is
			// then recomputed from the clamped pixel Left.
			if (NewGrafNavWinLeft < 0)
			{ 
				NewGrafNavWinLeft = 0; 
			}
			else if ((NewGrafNavWinLeft + _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavWin.Width) > _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavStrip.Width)
			{ 
				NewGrafNavWinLeft = _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavStrip.Width - _GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavWin.Width; 
			}
			_GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavWin.Left = NewGrafNavWinLeft;
			_GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle].GrafNavViewInfo.CurrGrafNavViewPositionPcnt = GetGrafNavWinPositionPcnt(_GrafNavInfoSet[GNTMGNWDMM_GrafNavInfoHandle]);
		}
	}

	public static void GrafNavTools_MoveGrafNavWin_DoMouseUp(Int32 GNTMGNWDMU_GrafNavInfoHandle)
	{
		if (IsGrafNavHandleValid(GNTMGNWDMU_GrafNavInfoHandle, false))
		{
			_GrafNavInfoSet[GNTMGNWDMU_GrafNavInfoHandle]._GrafNavWin_InMouseMove = false;
			// The callback runs on every mouse-up on the window, even if it did not move.
			DoGrafNavWinPostChangedCallback(GNTMGNWDMU_GrafNavInfoHandle);
		}
	}
	
	public static void GrafNavTools_MoveGrafNavWin_DoMouseDown(Int32 GNTMGNWDMD_GrafNavInfoHandle, Int32 GNTMGNWDMD_GrafNavWinStartXPos)
	{
		if (IsGrafNavHandleValid(GNTMGNWDMD_GrafNavInfoHandle, false))
		{
			_GrafNavInfoSet[GNTMGNWDMD_GrafNavInfoHandle]._GrafNavWin_InMouseMove = true;
			_GrafNavInfoSet[GNTMGNWDMD_GrafNavInfoHandle]._GrafNavWin_StartXPos = GNTMGNWDMD_GrafNavWinStartXPos;
		}	
	}

	public static void GrafNavTools_CallGrafNavWin_DoMouseDown(Int32 GNTCGNWDMD_GrafNavInfoHandle, Int32 GNTCGNWDMD_StripClickXPos)
	{
		if (IsGrafNavHandleValid(GNTCGNWDMD_GrafNavInfoHandle, false))
		{
			// Compute the corrensponding target position percentage...
			Double NewGrafNavWinPositionPcnt = (Convert.ToDouble(GNTCGNWDMD_StripClickXPos) / _GrafNavInfoSet[GNTCGNWDMD_GrafNavInfoHandle].GrafNavStrip.Width) * 100.0;
			String ErrorText;
			if (GrafNavTools_SetGrafNavPosition(GNTCGNWDMD_GrafNavInfoHandle, NewGrafNavWinPositionPcnt, out ErrorText))
			{
				// Pending window messages are processed so the moved window can repaint before the
				// callback does further work.
				Application.DoEvents();
				DoGrafNavWinPostChangedCallback(GNTCGNWDMD_GrafNavInfoHandle);
			}
		}	
	}

	private static void EVENTHANDLER_GrafNavWin_MouseDown(Object sender, MouseEventArgs e)
	/******************************************************************************
	* NOTES:
	* 1. Starts tracking the mouse: the X position at which the button went down
	*	is stored, and successive MouseMove events move the GrafNavWin relative
	*	to it.
	******************************************************************************/
	{
		GrafNavTools_MoveGrafNavWin_DoMouseDown
		(
			(Int32)((Control)sender).Tag,
			e.X
		);
	}

	private static void EVENTHANDLER_GrafNavWin_MouseUp(Object sender, MouseEventArgs e)
	/******************************************************************************
	* NOTES:
	* 1. Ends mouse tracking and notifies the caller of the new GrafNavWin
	*	position via the post-changed callback.
	******************************************************************************/
	{
		GrafNavTools_MoveGrafNavWin_DoMouseUp((Int32)((Control)sender).Tag);
	}

	private static void EVENTHANDLER_GrafNavWin_MouseMove(Object sender, MouseEventArgs e)
	/******************************************************************************
	* NOTES:
	* 1. While the mouse is being tracked, the GrafNavWin is moved by the distance
	*	from the stored start position, kept within the GrafNavStrip.
	******************************************************************************/
	{
		GrafNavTools_MoveGrafNavWin_DoMouseMove
		(
			(Int32)((Control)sender).Tag,
			e.X
		);
	}

	private static void EVENTHANDLER_GrafNavStrip_MouseClick(Object sender, MouseEventArgs e)
	{
		GrafNavTools_CallGrafNavWin_DoMouseDown
		(
			(Int32)((Control)sender).Tag,
			e.X
		);
	}

	#endregion
	#region PUBLIC MODULE FUNCTIONS

	public static Boolean GrafNavTools_CreateGrafNav
	(
		Control GNTCGN_GrafNavParentCtrl, 
		Int32 GNTCGN_GrafNavParentID,
		Rectangle GNTCGN_GrafNavFrame,
		GrafNavTools_GrafNavWinPosChangedCallbackType GNTCGN_GrafNavWinPosChangedCallback,
		Byte GNTCGN_GrafNavWinTransparancy,
		Color GNTCGN_GrafNavWinTint,
		Double GNTCGN_GrafNavWinPositionPcnt,
		Double GNTCGN_GrafNavWinScopePcnt,
		Boolean GNTCGN_EnableEventHandling,
		out Int32 GNTCGN_NewGrafNavInfoHandle, out String GNTCGN_ErrorText
	)
	/******************************************************************************
	* ARGUMENTS:
	* GNTCGN_GrafNavParentCtrl - the control that should receive the GrafNav strip
	* 	as a child control
	* GNTCGN_GrafNavParentID - identifier passed back to the caller through the
	*	post-changed callback
	* GNTCGN_GrafNavFrame - the outer rectangular dimensions of the GrafNav strip
	* 	when created in the parent control GNTCGN_GrafNavParentCtrl
	* GNTCGN_GrafNavWinPosChangedCallback - callback to the caller when the
	*	"window" has been moved to a new position (on mouse up or strip click).
	* GNTCGN_GrafNavWinTransparancy - alpha value of the GrafNavWin background
	* GNTCGN_GrafNavWinTint - color of the GrafNavWin background
	* GNTCGN_GrafNavWinScopePcnt - initial width of the GrafNavWin
	* GNTCGN_GrafNavWinPositionPcnt - initial position of GrafNavWin (left window
	*	edge position in percentage of GrafNavStrip width)
	* GNTCGN_EnableEventHandling - enables or disables the default mouse event
	* 	handling of the GrafNavStrip and GrafNavWin.
	* GNTCGN_NewGrafNavInfoHandle - handle of the new GrafNav, or -1 on error.
	* GNTCGN_ErrorText - error description or "" if no error.
	*
	* DESCRIPTION: This function creates an integrated GrafNav control consisting
	* 	of a background control, GrafNavStrip, with a GrafNavWin control on top
	*	and an event handling scheme providing for onClick and drag.
	* GrafNavWin is a "window" sized to fit into GrafNavStrip proportionately 
	*	within two relative percentage scopes:
	* - A) window scope (width of GrafNavWin in percent of GrafNavStrip). A scope of...
	* 	=100% indicates a window covering the entire width of GrafNavStrip, and 
	*	any mouse interaction with the window-slider will have no position effect.
	*	!=100% indicates a window smaller than 100% of the width of GrafNavStrip,
	* 	and mouse interaction with the window-slider will have results for the
	*	position of the window-slider.
	* - B) GrafNavWin position (left edge of GrafNavWin in percent of GrafNavStrip).
	*	The position can be effected by onClick and drag. A position of...
	*	=0% indicates a window aligned to the left edge of GrafNavStrip.
	*	=100% - Window-Scope% indicates a window aligned to the right edge of 
	*	GrafNavStrip.
	******************************************************************************/
	{
		DBGT.ODSN("");
		DBGT.ODSNi("GrafNavTools_CreateGrafNav() BEGIN");
		DBGT.ODIndentPlus(2);
		String ComponentLabel = "";
		String ErrorText = "";
		GNTCGN_ErrorText = "<Undefined>";
		GNTCGN_NewGrafNavInfoHandle = -1;

		if (GNTCGN_GrafNavParentCtrl == null)
		{
			GNTCGN_ErrorText = "Invalid GrafNav parent control";
		}
		else
		{
			GNTCGN_NewGrafNavInfoHandle = GetFreeGrafNavInfoSlot();
			if (GNTCGN_NewGrafNavInfoHandle == -1)
			{
				GNTCGN_ErrorText = "Unable to find/allocate GrafNav info slot";
			}
			else
			{
				// The slot is marked taken before the controls exist. IsGrafNavValid needs
				// SlotFree false and non-null Strip and Win, so the position and scope calls below
				// only accept this handle once both controls are assigned.
				_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].SlotFree = false;

				try
				{
					/********************************
					* CREATE AND INITIALIZE GRAFNAVSTRIP
					********************************/
					ComponentLabel = "Create GrafNavStrip";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip = new Chart();
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Name = "GrafNavStrip";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Tag = GNTCGN_NewGrafNavInfoHandle;
					GNTCGN_GrafNavParentCtrl.Controls.Add(_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip);
					ComponentLabel = "Set GrafNavStrip parameters";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Left = GNTCGN_GrafNavFrame.Left;
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Top = GNTCGN_GrafNavFrame.Top;
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Width = (GNTCGN_GrafNavFrame.Right - GNTCGN_GrafNavFrame.Left);
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Height = (GNTCGN_GrafNavFrame.Bottom - GNTCGN_GrafNavFrame.Top);
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.BringToFront();
					if (GNTCGN_EnableEventHandling)
					{
						_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.MouseClick += EVENTHANDLER_GrafNavStrip_MouseClick;
					}
				}
				catch (Exception ex)
				{
					GNTCGN_ErrorText = ComponentLabel+": "+ex.Message;
					goto EndOfFunction;
				}

				try
				{
					/********************************
					* CREATE AND INITIALIZE GRAFNAVWIN
					********************************/
					ComponentLabel = "Create GrafNavWin";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin = new PictureBox();
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.Name = "GrafNavWin";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.Tag = GNTCGN_NewGrafNavInfoHandle;
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Controls.Add(_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin);
					if (GNTCGN_EnableEventHandling)
					{
						ComponentLabel = "Prep GrafNavWin event handlers";
						_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.MouseDown += EVENTHANDLER_GrafNavWin_MouseDown;
						_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.MouseUp += EVENTHANDLER_GrafNavWin_MouseUp;
						_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.MouseMove += EVENTHANDLER_GrafNavWin_MouseMove;
					}
					ComponentLabel = "Set GrafNavWin parameters";
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.Top = 0;
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.Height = _GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavStrip.Height;
					// Width starts at zero, so SetGrafNavScope below, which resizes around the
					// centre, grows the window from Left 0 and clamps it to the strip's left edge.
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.Width = 0; // Needed for the GrafNavTools_SetGrafNavScope/Position function calls that follows
					UInt32 UnusedPositionPcnt = 0;
					if (!GrafNavTools_SetGrafNavScope(GNTCGN_NewGrafNavInfoHandle, GNTCGN_GrafNavWinScopePcnt, out ErrorText, UnusedPositionPcnt))
					{
						GNTCGN_ErrorText = ComponentLabel+": "+ErrorText;
						goto EndOfFunction;
					}
					// Position is applied after scope, so the chosen position is the window's Left
					// edge, clamped into the strip. With a strip 200 wide, scope 30% and position
					// 90%: width goes to 60, Left to 180, and Left is clamped to 140, which is 70%.
					if (!GrafNavTools_SetGrafNavPosition(GNTCGN_NewGrafNavInfoHandle, GNTCGN_GrafNavWinPositionPcnt, out ErrorText, UnusedPositionPcnt))
					{
						GNTCGN_ErrorText = ComponentLabel+": "+ErrorText;
						goto EndOfFunction;
					}
					// The alpha byte is the transparency parameter. A value of 0 makes the window
					// fully see-through.
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.BackColor = System.Drawing.Color.FromArgb(GNTCGN_GrafNavWinTransparancy, GNTCGN_GrafNavWinTint);
					_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWin.BringToFront();
				}
				catch (Exception ex)
				{
					GNTCGN_ErrorText = ComponentLabel+": "+ex.Message;
					goto EndOfFunction;
				}

				/* Register the provided GrafNav parent ID */
				_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavParentID = GNTCGN_GrafNavParentID;

				/* Store a post-changed callback address in the control registration */
				_GrafNavInfoSet[GNTCGN_NewGrafNavInfoHandle].GrafNavWinPostChangedCallback = GNTCGN_GrafNavWinPosChangedCallback;

				/* If we made it to here... all's well */
				GNTCGN_ErrorText = "";
			}
		}
		
		/***********************************
		* AN EXIT POINT IN THIS FUNCTION
		***********************************/
		EndOfFunction:

		/***********************
		* DISPOSE NEW GRAFNAV ON ERROR
		***********************/
		Boolean Result;
		// Every failure path jumps here with a non-empty error text. The half-built slot is
		// disposed and returned to the free pool, so the caller never holds a handle to a partial
		// GrafNav.
		if (GNTCGN_ErrorText != "")
		{
			if (GNTCGN_NewGrafNavInfoHandle != -1)
			{
				String GrafNavDisposalErrorText;
				if (!GrafNavTools_DisposeGrafNav(GNTCGN_NewGrafNavInfoHandle, out GrafNavDisposalErrorText))
				{
					DBGT.ODSNi(".Dispose GrafNav: "+GrafNavDisposalErrorText);
				}
				GNTCGN_NewGrafNavInfoHandle = -1;
			}
			Result = false;
		}
		else
		{
			/* SUCCESS INDICATION */
			Result = true;
		}
		
		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt("GrafNavTools_CreateGrafNav() END", Result, "", "..."+GNTCGN_ErrorText);
		DBGT.ODSN("");

		return (Result);
	}

	/// <summary>
	/// The last parameter is a by-value input that is overwritten and never returned; callers get
	/// the resulting position only through GetGrafNavViewInfo.
	/// </summary>
	public static Boolean GrafNavTools_SetGrafNavPosition(Int32 GNTSGNP_GrafNavHandle, Double GNTSGNP_TargetPositionPercentage, out String GNTSGNP_ErrorText, Double GNTSGNP_ActualPositionPercentage = 0.0)
	/******************************************************************************
	* NOTE: The resulting position percentage may differ from the target when
	* 	the window would otherwise extend beyond the right edge of the GrafNav
	* 	strip; the window is then aligned to the right edge of the strip.
	******************************************************************************/
	{
		DBGT.ODSN("");
		DBGT.ODSNi("GrafNavTools_SetGrafNavPosition() BEGIN");
		DBGT.ODIndentPlus(2);
		GNTSGNP_ErrorText = "<Undefined>";

		DBGT.ODSNi(".Target position percentage = "+GNTSGNP_TargetPositionPercentage.ToString());
		if (!IsGrafNavHandleValid(GNTSGNP_GrafNavHandle))
		{
			GNTSGNP_ErrorText = "Invalid GrafNav handle";
		}
		else if ((GNTSGNP_TargetPositionPercentage < 0.0) || (GNTSGNP_TargetPositionPercentage > 100.0))
		{
			GNTSGNP_ErrorText = "Invalid position percentage";
		}
		else
		{
			Double PositionFraction = (GNTSGNP_TargetPositionPercentage/100.0);
			DBGT.ODSNi(".GrafNavStrip.WIDTH = "+_GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavStrip.Width.ToString());
			Int32 TargetEdgePosition = (Int32)Math.Round(_GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavStrip.Width * PositionFraction);
			DBGT.ODSNi(".Target GrafNavWin.LEFT = "+TargetEdgePosition.ToString());
			Int32 ActualEdgePosition;
			// The test uses >=, so a window that would end exactly at the strip's right edge takes
			// the right-align branch. That branch gives the same Left, so the stored percentage is
			// then recomputed from pixels instead of copied from the target.
			if ((TargetEdgePosition + _GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavWin.Width) >= _GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavStrip.Width)
			{
				ActualEdgePosition = _GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavStrip.Width - _GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavWin.Width;
			}
			else
			{
				ActualEdgePosition = TargetEdgePosition;
			}
			DBGT.ODSNi(".Actual GrafNavWin.LEFT = "+ActualEdgePosition.ToString());
			_GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavWin.Left = ActualEdgePosition;
			// When the window was pushed left, the stored percentage is worked back from the
			// clamped pixel Left. Strip 200, window 60 and target 90% give Left 140, so 70% is
			// stored.
			if (ActualEdgePosition != TargetEdgePosition)
			{ GNTSGNP_ActualPositionPercentage = GetGrafNavWinPositionPcnt(_GrafNavInfoSet[GNTSGNP_GrafNavHandle]); }
			else
			{ GNTSGNP_ActualPositionPercentage = GNTSGNP_TargetPositionPercentage; }
			_GrafNavInfoSet[GNTSGNP_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewPositionPcnt = GNTSGNP_ActualPositionPercentage;
			DBGT.ODSNi(".Actual position percentage = "+GNTSGNP_ActualPositionPercentage.ToString());
			GNTSGNP_ErrorText = "";
		}

		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt("GrafNavTools_SetGrafNavPosition() END", (GNTSGNP_ErrorText == ""), "", "..."+GNTSGNP_ErrorText);
		DBGT.ODSN("");

		return (GNTSGNP_ErrorText == "");
	}

	public static Boolean GrafNavTools_SetGrafNavScope(Int32 GNTSGNS_GrafNavHandle, Double GNTSGNS_TargetScopePercentage, out String GNTSGNS_ErrorText, Double GNTSGNS_NewPositionPercentage = 0.0)
	/******************************************************************************
	* NOTE: The window is resized around its current center and kept within the
	* 	GrafNav strip, so the resulting position percentage may change.
	******************************************************************************/
	{
		DBGT.ODSN("");
		DBGT.ODSNi("GrafNavTools_SetGrafNavScope() BEGIN");
		DBGT.ODIndentPlus(2);
		GNTSGNS_ErrorText = "<Undefined>";

		DBGT.ODSNi(".Target scope percentage = "+GNTSGNS_TargetScopePercentage.ToString());
		if (!IsGrafNavHandleValid(GNTSGNS_GrafNavHandle))
		{
			GNTSGNS_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			// The clamp into the range 0.004 to 100 runs before the min/max check. A caller asking
			// for 0 is therefore tested as 0.004 and, with the default minimum of 1.0, is refused
			// rather than set to zero width.
			if (GNTSGNS_TargetScopePercentage < 0.004) { GNTSGNS_TargetScopePercentage = 0.004; }
			else if (GNTSGNS_TargetScopePercentage > 100.0) { GNTSGNS_TargetScopePercentage = 100.0; }
			if ((GNTSGNS_TargetScopePercentage < _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMin)
				|| (GNTSGNS_TargetScopePercentage > _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMax))
			{
				GNTSGNS_ErrorText = "Scope percentage outside of allowed range";
			}
			else
			{
				Double ScopeFraction = (GNTSGNS_TargetScopePercentage/100.0);
				// The window is never narrower than one pixel. On a strip 200 wide, a scope of
				// 0.1% rounds to 0 and becomes 1.
				Int32 TargetScopeWidth = Math.Max(1, (Int32)Math.Round(_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavStrip.Width * ScopeFraction));
				DBGT.ODSNi(".Target GrafNavWin.WIDTH = "+TargetScopeWidth.ToString());
				Int32 ActualScopeWidth;
				if (TargetScopeWidth > _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavStrip.Width)
				{
					ActualScopeWidth = _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavStrip.Width;
				}
				else
				{
					ActualScopeWidth = TargetScopeWidth;
				}
				DBGT.ODSNi(".Actual GrafNavWin.WIDTH = "+ActualScopeWidth.ToString());
				// The centre uses integer division and so rounds down. Width 5 at Left 10 gives
				// centre 12; a new width of 3 gives Left 11.
				Int32 CurrCenterPos = _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavWin.Left
					+ (_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavWin.Width/2);
				DBGT.ODSNi(".Current GrafNavWin center = "+CurrCenterPos.ToString());
				Int32 TargetEdgePos = CurrCenterPos - (ActualScopeWidth/2);
				DBGT.ODSNi(".Target GrafNavWin.LEFT = "+TargetEdgePos.ToString());
				Int32 ActualEdgePos;
				{
					Int32 LowestEdgePos = 0;
					Int32 HighestEdgePos = _GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavStrip.Width - ActualScopeWidth;
					// The Min is applied before the Max, so when the window is as wide as the
					// strip, HighestEdgePos is 0 and Left ends at 0.
					ActualEdgePos = Math.Max(Math.Min(TargetEdgePos,HighestEdgePos),LowestEdgePos);
				}
				DBGT.ODSNi(".Actual GrafNavWin.LEFT = "+ActualEdgePos.ToString());
				_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavWin.Width = ActualScopeWidth;
				_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavWin.Left = ActualEdgePos;
				// The stored scope is the requested percentage, not one worked back from the pixel
				// width. It can therefore differ slightly from Win.Width divided by Strip.Width
				// after rounding or the one-pixel minimum.
				_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewScopePcnt = GNTSGNS_TargetScopePercentage;
				GNTSGNS_NewPositionPercentage = GetGrafNavWinPositionPcnt(_GrafNavInfoSet[GNTSGNS_GrafNavHandle]);
				_GrafNavInfoSet[GNTSGNS_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewPositionPcnt = GNTSGNS_NewPositionPercentage;
				DBGT.ODSNi(".New GrafNavWin position percentage = "+GNTSGNS_NewPositionPercentage.ToString());
				GNTSGNS_ErrorText = "";
			}
		}

		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt("GrafNavTools_SetGrafNavScope() END", (GNTSGNS_ErrorText == ""), "", "..."+GNTSGNS_ErrorText);
		DBGT.ODSN("");

		return (GNTSGNS_ErrorText == "");
	}

	public static Boolean GrafNavTools_OffsetGrafNavScope(Int32 GNTOGNS_GrafNavHandle, Double GNTOGNS_ScopeOffsetPercentage, out String GNTOGNS_ErrorText, Double GNTOGNS_NewPositionPercentage = 0.0)
	/******************************************************************************
	* NOTE: GNTOGNS_ScopeOffsetPercentage is added to the present scope value of
	* 	GNTOGNS_GrafNavHandle, such as (present scope) 60% + (scope offset)
	* 	-20% = (new scope) 40%. The new scope must lie within 0% and 100%.
	******************************************************************************/
	{
		GNTOGNS_ErrorText = "<Undefined>";

		if (!IsGrafNavHandleValid(GNTOGNS_GrafNavHandle))
		{
			GNTOGNS_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			// A current scope of 60 plus an offset of -20 gives 40. Any error text from
			// SetGrafNavScope is replaced by the generic message.
			Double NewScopePcnt = (_GrafNavInfoSet[GNTOGNS_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewScopePcnt + GNTOGNS_ScopeOffsetPercentage);
			if ((NewScopePcnt < 0.0) || (NewScopePcnt > 100.0))
			{
				GNTOGNS_ErrorText = "Invalid scope offset percentage";
			}
			else
			{
				String ErrorDescription;
				if (!GrafNavTools_SetGrafNavScope(GNTOGNS_GrafNavHandle, NewScopePcnt, out ErrorDescription, GNTOGNS_NewPositionPercentage))
				{
					GNTOGNS_ErrorText = "Invalid scope offset percentage";
				}
				else
				{
					GNTOGNS_ErrorText = "";
				}
			}
		}

		return (GNTOGNS_ErrorText == "");
	}

	public static Boolean GrafNavTools_DisposeGrafNav(Int32 GNTDGN_GrafNavHandle, out String GNTDGN_ErrorText)
	/******************************************************************************
	* NOTE: When winding down after planned use of a GrafNav control, use this 
	* 	function to dispose of the control and any off the resouces it uses.
	******************************************************************************/
	{
		DBGT.ODSN("");
		DBGT.ODSNi("GrafNavTools_DisposeGrafNav("+GNTDGN_GrafNavHandle.ToString()+") BEGIN");
		DBGT.ODIndentPlus(2);
		GNTDGN_ErrorText = "<Undefined>";

		// The component check is skipped so that CreateGrafNav can dispose a partly built slot.
		if (!IsGrafNavHandleValid(GNTDGN_GrafNavHandle, false))
		{
			GNTDGN_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			Boolean GNTDGN_GrafNavWinAssigned = !(_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin == null);
			Boolean GNTDGN_GrafNavStripAssigned = !(_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavStrip == null);
			if (GNTDGN_GrafNavWinAssigned)
			{
				DBGT.ODSi(".GrafNavWin: Disconnect event handlers, release control refs, and dispose object...");
				try
				{
					_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin.MouseDown -= EVENTHANDLER_GrafNavWin_MouseDown;
					_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin.MouseUp -= EVENTHANDLER_GrafNavWin_MouseUp;
					_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin.MouseMove -= EVENTHANDLER_GrafNavWin_MouseMove;
					if (GNTDGN_GrafNavStripAssigned)
					{
						// The window is detached from the strip before it is disposed, and the
						// strip is disposed after the window.
						_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavStrip.Controls.Remove(_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin);
					}
					_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavWin.Dispose();
					DBGT.ODSN("OK");
				}
				catch (Exception ex)
				{
					DBGT.ODSN(ex.Message);
				}
			}
			if (GNTDGN_GrafNavStripAssigned)
			{
				DBGT.ODSi(".GrafNavStrip: Dispose object...");
				try
				{
					_GrafNavInfoSet[GNTDGN_GrafNavHandle].GrafNavStrip.Dispose();
					DBGT.ODSN("OK");
				}
				catch (Exception ex)
				{
					DBGT.ODSN(ex.Message);
				}
			}
			// The slot is reset to free whether or not disposal threw, so GetFreeGrafNavInfoSlot
			// may hand the same handle to the next creation. Old handles held by callers then
			// refer to the new GrafNav.
			InitGrafNavInfo(ref _GrafNavInfoSet[GNTDGN_GrafNavHandle]);
			GNTDGN_ErrorText = "";
		}

		DBGT.ODIndentMinus(2);
		DBGT.ODSNiOpt("GrafNavTools_DisposeGrafNav() END", (GNTDGN_ErrorText == ""), "", "..."+GNTDGN_ErrorText);
		DBGT.ODSN("");

		return (GNTDGN_ErrorText == "");
	}

	public static Boolean GrafNavTools_IsGrafNavHandleValid(Int32 GNTIGNHV_GrafNavHandle)
	/******************************************************************************
	* ARGUMENTS:
	* GNTIGNHV_GrafNavHandle - proposed GrafNav info access handle
	*
	* DESCRIPTION: This function tells a caller if an GrafNav handle is "valid",
	*	i.e. free of any parameter error or conflicts or status incompatiblities 
	*	that would undermine the validity of any other function call using the
	*	handle for reference purposes.
	******************************************************************************/
	{
		return (IsGrafNavHandleValid(GNTIGNHV_GrafNavHandle));
	}

	public static Boolean GrafNavTools_GetGrafNavStripRef(Int32 GNTGGNSR_GrafNavHandle, out Chart GNTGGNSR_GrafNavStripRef, out String GNTGGNSR_ErrorText)
	/******************************************************************************
	* DESCRIPTION: This function may be used to acquire a refence to the 
	* 	GrafNavStrip in the GrafNav in case a module needs to modify the global 
	* 	operating parameters of that control.
	******************************************************************************/
	{
		GNTGGNSR_ErrorText = "<Undefined>";
		GNTGGNSR_GrafNavStripRef = null;

		if (!IsGrafNavHandleValid(GNTGGNSR_GrafNavHandle))
		{
			GNTGGNSR_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			GNTGGNSR_GrafNavStripRef = _GrafNavInfoSet[GNTGGNSR_GrafNavHandle].GrafNavStrip;
			GNTGGNSR_ErrorText = "";
		}

		return (GNTGGNSR_ErrorText == "");
	}

	public static Boolean GrafNavTools_GetGrafNavViewInfo(Int32 GNTGGNVI_GrafNavHandle, out Double GNTGGNVI_GrafNavPositionPercentage, out Double GNTGGNVI_GrafNavScopePercentage, out String GNTGGNVI_ErrorText)
	/******************************************************************************
	* DESCRIPTION: This function may be used to get the current the position 
	* 	(GNTGGNVI_GrafNavPositionPercentage) and scope
	*	(GNTGGNVI_GrafNavScopePercentage) setting of the GrafNav.
	******************************************************************************/
	{
		GNTGGNVI_ErrorText = "<Undefined>";
		GNTGGNVI_GrafNavPositionPercentage = 0.0;
		GNTGGNVI_GrafNavScopePercentage = 0.0;

		if (!IsGrafNavHandleValid(GNTGGNVI_GrafNavHandle))
		{
			GNTGGNVI_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			GNTGGNVI_GrafNavPositionPercentage = _GrafNavInfoSet[GNTGGNVI_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewPositionPcnt;
			GNTGGNVI_GrafNavScopePercentage = _GrafNavInfoSet[GNTGGNVI_GrafNavHandle].GrafNavViewInfo.CurrGrafNavViewScopePcnt;
			GNTGGNVI_ErrorText = "";
		}

		return (GNTGGNVI_ErrorText == "");
	}

	public static Boolean GrafNavTools_SetGrafNavScopeLimits(Int32 GNTSGNSL_GrafNavHandle, Double GNTSGNSL_GrafNavScopePcntMin, Double GNTSGNSL_GrafNavScopePcntMax, out String GNTSGNSL_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Sets the minimum and maximum scope percentage allowed for
	*	the GrafNavWin.
	******************************************************************************/
	{
		GNTSGNSL_ErrorText = "<Undefined>";

		if (!IsGrafNavHandleValid(GNTSGNSL_GrafNavHandle))
		{
			GNTSGNSL_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			// Each limit is checked only to lie in 0 to 100. A minimum above the maximum is
			// accepted, and with it every scope value is rejected.
			if ((GNTSGNSL_GrafNavScopePcntMin < 0.0) || (GNTSGNSL_GrafNavScopePcntMin > 100.0))
			{
				GNTSGNSL_ErrorText = "Invalid GrafNav scope minimum percentage";
			}
			else if ((GNTSGNSL_GrafNavScopePcntMax < 0.0) || (GNTSGNSL_GrafNavScopePcntMax > 100.0))
			{
				GNTSGNSL_ErrorText = "Invalid GrafNav scope maximum percentage";
			}
			else
			{
				_GrafNavInfoSet[GNTSGNSL_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMin = GNTSGNSL_GrafNavScopePcntMin;
				_GrafNavInfoSet[GNTSGNSL_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMax = GNTSGNSL_GrafNavScopePcntMax;
				GNTSGNSL_ErrorText = "";
			}
		}

		return (GNTSGNSL_ErrorText == "");
	}

	public static Boolean GrafNavTools_GetGrafNavStripImage(Int32 GNTGGNSI_GrafNavHandle, out Image GNTGGNSI_GrafNavStripImage, out String GNTGGNSI_ErrorText)
/******************************************************************************
* DESCRIPTION: This function may be used to acquire a bitmap representation 
* 	of the GrafNavStrip in the GrafNav in case a module wants to do something 
*	else than just letting the GrafNav handle its own display.
******************************************************************************/
	{
		GNTGGNSI_ErrorText = "<Undefined>";
		GNTGGNSI_GrafNavStripImage = null;

		if (!IsGrafNavHandleValid(GNTGGNSI_GrafNavHandle))
		{
			GNTGGNSI_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			try
			{
				// The bitmap comes from the chart library. The caller holds the returned Image.
				GNTGGNSI_GrafNavStripImage = _GrafNavInfoSet[GNTGGNSI_GrafNavHandle].GrafNavStrip.GetChartBitmap();
			}
			catch (Exception ex)
			{
				GNTGGNSI_ErrorText = ex.Message;
				goto EndOfFunction;
			}

			GNTGGNSI_ErrorText = "";
		}

		EndOfFunction:
		return (GNTGGNSI_ErrorText == "");
	}

	public static Boolean GrafNavTools_GetGrafNavScopeLimits(Int32 GNTGGNSL_GrafNavHandle, out Double GNTGGNSL_GrafNavScopePcntMin, out Double GNTGGNSL_GrafNavScopePcntMax, out String GNTGGNSL_ErrorText)
	/******************************************************************************
	* DESCRIPTION: Gets the minimum and maximum scope percentage allowed for
	*	the GrafNavWin.
	******************************************************************************/
	{
		GNTGGNSL_ErrorText = "<Undefined>";
		// The defaults returned on failure match the values InitGrafNavInfo gives a fresh slot.
		GNTGGNSL_GrafNavScopePcntMin = 1.0;
		GNTGGNSL_GrafNavScopePcntMax = 100.0;

		if (!IsGrafNavHandleValid(GNTGGNSL_GrafNavHandle))
		{
			GNTGGNSL_ErrorText = "Invalid GrafNav handle";
		}
		else
		{
			GNTGGNSL_GrafNavScopePcntMin = _GrafNavInfoSet[GNTGGNSL_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMin;
			GNTGGNSL_GrafNavScopePcntMax = _GrafNavInfoSet[GNTGGNSL_GrafNavHandle].GrafNavViewInfo.GrafNavViewScopePcntMax;
			GNTGGNSL_ErrorText = "";
		}

		return (GNTGGNSL_ErrorText == "");
	}
	#endregion

}
