// Stand-in for dotnetCHARTING.WinForms.Chart, the chart control of an outside charting library
// that no registry serves. It is a ZedGraph control (NuGet ZedGraph) with ZedGraph's own zoom,
// pan and context menu switched off, so that mouse clicks reach the project's handlers, plus
// GetChartBitmap(). Only the members that the project's code calls.
using System.Drawing;

namespace dotnetCHARTING.WinForms
{
    public class Chart : ZedGraph.ZedGraphControl
    {
        public Chart()
        {
            IsEnableHZoom = false;
            IsEnableVZoom = false;
            IsEnableWheelZoom = false;
            IsEnableHPan = false;
            IsEnableVPan = false;
            IsShowContextMenu = false;
        }

        /// <summary>The chart's current picture; the caller disposes it.</summary>
        public Bitmap GetChartBitmap()
        {
            Bitmap ChartBitmap = new Bitmap(System.Math.Max(1, Width), System.Math.Max(1, Height));
            using (Graphics ChartGraphics = Graphics.FromImage(ChartBitmap))
            {
                ChartGraphics.Clear(BackColor);
                MasterPane.ReSize(ChartGraphics, new RectangleF(0, 0, ChartBitmap.Width, ChartBitmap.Height));
                MasterPane.Draw(ChartGraphics);
            }
            return ChartBitmap;
        }
    }
}
