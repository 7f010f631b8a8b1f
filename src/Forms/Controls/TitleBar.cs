/*
 * Draws a control whose background is a vertical three-stop gradient with a one-pixel raised
 * border, all derived from BackColor, and whose Text is drawn over it in ForeColor. Background and
 * text are painted in separate overrides, and a size change repaints everything because the
 * gradient is stretched to the current height.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Controls
{
    public partial class TitleBar : Control
    {
        public TitleBar()
        {
            this.InitializeComponent();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            this.FillGentleBevel(e.Graphics, this.BackColor, 0.5f);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.InterpolationMode = InterpolationMode.High;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            // Text is laid out in the full client rectangle, so it wraps and clips to the
            // control's bounds.
            Rectangle recText = new Rectangle(0, 0, this.Width, this.Height);
            SolidBrush brush = new SolidBrush(this.ForeColor);
            g.DrawString(this.Text, this.Font, brush, recText);
            brush.Dispose();

            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Repaints the whole control so the gradient is redrawn for the new height.
            this.Invalidate();
            base.OnSizeChanged(e);
        }


        /// <summary>
        /// fltMidPoint is the lightest stop's distance from the bottom as a fraction of the height:
        /// the gradient runs from colMid at the top to a very light tint at 1 - fltMidPoint and a
        /// dark shade at the bottom. With 0.5 the light band is halfway down.
        /// </summary>
        private void FillGentleBevel(Graphics g, Color colMid, float fltMidPoint)
        {
            Color[] acolBar = {colMid, ControlPaint.LightLight(colMid), ControlPaint.Dark(colMid) };
            float[] afltPositions = { 0.0f, 1.0f - fltMidPoint, 1.0f };
            ColorBlend cbVGrad = new ColorBlend();
            cbVGrad.Colors = acolBar;
            cbVGrad.Positions = afltPositions;

            // The brush's two end colours have no visible effect, as InterpolationColors replaces
            // them with the three-stop blend.
            LinearGradientBrush lgbBar = new LinearGradientBrush(new Point(0, 0),
                                                              new Point(0, this.Height),
                                                              Color.Black,
                                                              Color.Black);
            lgbBar.InterpolationColors = cbVGrad;

            Rectangle recArea = new Rectangle(0, 0, this.Width, this.Height);
            g.FillRectangle(lgbBar, recArea);

            // Top and left edges use the light tint and bottom and right the darkest shade, giving
            // a raised edge.
            ControlPaint.DrawBorder(g,
                                    recArea,
                                    ControlPaint.LightLight(colMid),
                                    1,
                                    ButtonBorderStyle.Outset,
                                    ControlPaint.LightLight(colMid),
                                    1,
                                    ButtonBorderStyle.Outset,
                                    ControlPaint.DarkDark(colMid),
                                    1,
                                    ButtonBorderStyle.Outset,
                                    ControlPaint.DarkDark(colMid),
                                    1,
                                    ButtonBorderStyle.Outset);

            lgbBar.Dispose();
        }
    }
}
