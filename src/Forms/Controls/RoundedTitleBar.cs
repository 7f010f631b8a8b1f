/*
 * Paints a caption bar entirely in code: OnPaint fills the whole control with a vertical
 * three-colour gradient and bevelled border drawn from BackColor, then draws Text in ForeColor
 * inside a 10-pixel margin. MidPoint sets where the lightest band of that gradient falls; its
 * setter clamps to 0..1 and repaints only when the value actually changes. The constructor's
 * styles route all drawing through OnPaint, double-buffered and redrawn on every resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GalroRo.Interior.Forms.Controls
{
	/// <summary>
	/// A classic generic ledger caption bar
	/// </summary>
	public class RoundedTitleBar : Control
	{
		#region Code here

		/// <summary>
		/// Kept within 0..1 by the MidPoint setter and read on every paint.
		/// </summary>
		private float m_fltMidPoint = 0.5f;

		public RoundedTitleBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Custom, double-buffered painting.
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw |ControlStyles.UserMouse | 
					  ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );
		}

		public float MidPoint
		{
			get { return m_fltMidPoint; }
			set
			{
				// Make sure it's between 0 and 1
				value = Math.Min( 1f, value );
				value = Math.Max( 0f, value );

				// Compared after clamping, so setting 1.4 when the value is already 1 triggers no
				// Invalidate.
				if (!m_fltMidPoint.Equals( value ))
				{
					m_fltMidPoint = value;
					Invalidate();
				}
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			g.InterpolationMode = InterpolationMode.High;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			
			// The background is filled first so the text is drawn on top of it.
			FillGentleBevel( g, BackColor, m_fltMidPoint );

			Rectangle rectText = new Rectangle( 0, 0, Width, Height );
			// Shrinks every side by 10, so a 200x40 bar gives a text box at (10,10) sized 180x20.
			rectText.Inflate( -10, -10 );

			SolidBrush sbr = new SolidBrush( ForeColor );
			g.DrawString( Text, Font, sbr, rectText );
			sbr.Dispose();
		}

		private void FillGentleBevel( Graphics g, Color colMid, float fltMidPoint )
		{
			// Specify blend
			ColorBlend cbe = new ColorBlend();
			
			// Create three colors for gradient
			Color[] colors = new Color[]	{ colMid, 
												  ControlPaint.LightLight( colMid ),
												  ControlPaint.Dark( colMid ) };

			// This exposes where the gradient is softest.  I want it closer to the bottom
			float[] positions = new float[] { 0, 1 - fltMidPoint, 1.0f };
			// Top is BackColor, the lightest shade sits at 1 - MidPoint, the bottom is dark;
			// MidPoint 0.8 gives positions 0, 0.2, 1, putting the light band a fifth of the way
			// down.
			cbe.Colors = colors;
			cbe.Positions = positions;

			// The White end colours are replaced by the blend assigned next; the two points make
			// the gradient run top to bottom.
			LinearGradientBrush lgbr = new LinearGradientBrush( new Point( 0, 0 ), new Point( 0, Height ), Color.White, Color.White );
			lgbr.InterpolationColors = cbe;

			Rectangle rect = new Rectangle( 0, 0, Width, Height );
			g.FillRectangle( lgbr, rect );
			
			// Light top and left edges with dark right and bottom edges give a raised look.
			ControlPaint.DrawBorder( g, rect, 
				ControlPaint.LightLight( colMid ), 1, ButtonBorderStyle.Outset, 
				ControlPaint.LightLight( colMid ), 1, ButtonBorderStyle.Outset, 
				ControlPaint.DarkDark( colMid ), 1, ButtonBorderStyle.Outset, 
				ControlPaint.DarkDark( colMid ), 1, ButtonBorderStyle.Outset );

			lgbr.Dispose();
		}
	
		private void FillStrangeGradient( Graphics g )
		{
			GraphicsPath path = new GraphicsPath();

			path.AddLine( 0, 0, Width, 0 );
			path.AddLine( Width, Height, Width, Height );
			path.AddLine( Width, Height, 0, Height );
			path.CloseFigure();

			PathGradientBrush pgb = new PathGradientBrush( path );
			pgb.CenterColor = Color.Orange;
			pgb.SurroundColors = new Color[] { Color.Blue, Color.Red, Color.Green };
			pgb.CenterPoint = new PointF( Width / 2, Height / 2 );
			g.FillPath( pgb, path );
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
