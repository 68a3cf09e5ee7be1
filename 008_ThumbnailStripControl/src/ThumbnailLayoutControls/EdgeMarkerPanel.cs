/*
 * Lays out child controls in a table and, when markers are on, paints a red vertical line with two
 * small red triangles at the right edge of its content. The first paint with markers on sets the
 * panel width to five pixels past the last child's right edge. The WidthAdjusted flag stops that
 * from happening again until ClearWidthAdjusted resets it. Toggling MarkersVisible repaints and
 * lays out the panel, and OnPaint redraws the marker on every paint. After a resize, the child at
 * SelectedIndex is selected again if that index is in range.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion Using directives

namespace ThumbnailLayoutControls
{
    /// <summary>
    /// TableLayoutPanel class that fits its width to its contents and marks its right edge
    /// </summary>
    internal sealed class EdgeMarkerPanel : TableLayoutPanel
    {
        /// <summary>
        /// Index into Controls of the child to select after a resize; OnResize ignores values
        /// outside 0 to Count-1.
        /// </summary>
        internal int SelectedIndex { get; set; }
        /// <summary>
        /// Set once DrawEdgeMarker has sized the panel to its children; while it is true, the width
        /// is left alone.
        /// </summary>
        public bool WidthAdjusted;

        public EdgeMarkerPanel()
        {
            markerPen = new Pen(Color.Red, 1);
            markerBrush = new SolidBrush(Color.Red);

            DoubleBuffered = true;

            // This call enables painting the control surface in OnPaint.
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint, true);

           AutoScroll = false;
        }

        // * PROPERTIES -----------------------------------------------------------------

        internal bool MarkersVisible
        {
            get
            {
                return markersVisible;
            }
            set
            {
                if (markersVisible != value)
                {
                    markersVisible = value;
                    this.Invalidate();
                    this.Refresh();
                    this.PerformLayout();

                    if (value)
                    {
                        // Draws the marker at once through a temporary Graphics, which the using
                        // block disposes, rather than waiting for the next paint.
                        using (Graphics graph = this.CreateGraphics())
                        {
                            DrawEdgeMarker(graph);
                        }
                    }
                }
            }
        }

        // * INTERNAL METHODS -----------------------------------------------------------------

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The selected control, when its index is in range, gets focus back after a resize.
            if (SelectedIndex >= 0 && SelectedIndex < Controls.Count)
                Controls[SelectedIndex].Select();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            DrawEdgeMarker(e.Graphics);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                markerPen.Dispose();
                markerBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DrawEdgeMarker(Graphics graph)
        {
            if (!MarkersVisible) return;

            // Example: if the last child sits at X 200 with width 80, totalWidth is 280 and the
            // panel becomes 285 wide, which leaves five pixels for the triangles.
            if (!WidthAdjusted)
            {
                // Determine width from last control

                Control c = Controls[Controls.Count - 1];
                int totalWidth = c.Location.X + c.Width;

                // The flag is set before Width changes because the resize can repaint and re-enter
                // this method, which then skips the recalculation.
                WidthAdjusted = true;
                Width = totalWidth + 5;
                WidthAdjusted = true;
            }

            // Draw boundary marker at the right edge

            int maxWidth = Width - 5;
            // The triangles sit at the top and at the first child's height; reading the first and
            // last children expects at least one child.
            int maxHeight = Controls[0].Height;

            Point[] downPts =
            {
                new Point(maxWidth, 0),
                new Point(maxWidth + 5, 0),
                new Point(maxWidth, 5)
            };

            Point[] upPts =
            {
                new Point(maxWidth, maxHeight - 5),
                new Point(maxWidth, maxHeight),
                new Point(maxWidth + 5, maxHeight)
            };

            graph.DrawLine(markerPen, maxWidth, 0, maxWidth, Height);
            graph.FillPolygon(markerBrush, downPts);
            graph.FillPolygon(markerBrush, upPts);
        }

        internal void ClearWidthAdjusted()
        {
            // Lets the next paint with markers on size the panel again to its current children.
            WidthAdjusted = false;
        }

        // * PRIVATE FIELDS -----------------------------------------------------------------

        private readonly Pen    markerPen;
        /// <summary>
        /// The pen and brush are created in the constructor and disposed in Dispose.
        /// </summary>
        private readonly SolidBrush markerBrush;
        private          bool   markersVisible;
    }
}
