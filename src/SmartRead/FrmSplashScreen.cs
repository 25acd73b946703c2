/*
 * Shows a full-screen splash: a centered bitmap, a status line, and an eight-cell animation strip
 * that slides across the bottom of the bitmap. A System.Threading.Timer calls Draw(object) every
 * 100 ms on a pool thread, while Load and OnPaint draw from the UI thread. Every drawing step and
 * layout change therefore runs under lock(this) and shares one Graphics clipped to the splash
 * area. SetRegions must run before any drawing, because it creates that Graphics; until then Draw
 * returns at once. KillMe or Dispose stop the timer and release the Graphics, after which later
 * callbacks do nothing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead
{
	public class FrmSplashScreen : Form
	{
		public string StatusString
		{
			get { return statusString; }
			// Setting the text only raises a flag; the next Draw paints the new status, at most
			// one timer interval later.
			set { newStatusString = true; statusString = value; }
		}

		/// <summary>
		/// The animation bitmap holds this many frames side by side, so one frame is its width
		/// divided by this count.
		/// </summary>
		private const int kNumAnimationCells = 8;

		private Globals.ScreenOrientation currentOrientation;

		private bool newStatusString;
		private string statusString;
		private Font statusStringFont;
		
		private Bitmap bmpSplash;
		private Bitmap bmpAnim;

		private Rectangle	animPos;
		private Rectangle	statusStringPos;

		private Graphics g;
		private Rectangle splashRegion;
		private Rectangle splashSrc;

		private System.Drawing.Imaging.ImageAttributes attr;
		private System.Threading.Timer splashTimer;
		/// <summary>
		/// Its X and Y are set on each frame; the size is fixed in SetRegions to one animation
		/// cell.
		/// </summary>
		private Rectangle redrawSrc;  
		private int curAnimCell = 0;
		private int numUpdates = 0;
		private int timerInterval_ms = 0;

		public FrmSplashScreen()
		{
			InitializeComponent();

			bmpSplash = ZalbeRio.SmartRead.Controls.TaskListControl.LoadImage("splash.png");
			bmpAnim = ZalbeRio.SmartRead.Controls.TaskListControl.LoadImage("splashAnim.png");
			statusStringFont = new Font("Tahoma", 8, FontStyle.Regular);
			attr = new System.Drawing.Imaging.ImageAttributes();
			timerInterval_ms = 100;
			statusString = "Loading...";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// closed without KillMe: the timer stops as there, then what it draws with is released
				StopDrawing();
				bmpSplash.Dispose();
				bmpAnim.Dispose();
				statusStringFont.Dispose();
				attr.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ClientSize = new System.Drawing.Size(176, 200);
			
			this.Resize +=new EventHandler(FrmSplashScreen_Resize);
			this.Load +=new EventHandler(FrmSplashScreen_Load);
		}
		
		/// <summary>
		/// Counts only timer callbacks, so it tracks how long the animation has run: 25 ticks at
		/// 100 ms give 2500 ms.
		/// </summary>
		public int GetUpMilliseconds()
		{
			return numUpdates * timerInterval_ms;
		}

		private void FrmSplashScreen_Load(object sender, EventArgs e)
		{
			currentOrientation = Globals.ScreenOrientation.Portrait;
			if (Screen.PrimaryScreen.Bounds.Width >
				Screen.PrimaryScreen.Bounds.Height)
			{
				currentOrientation = Globals.ScreenOrientation.Landscape;
			}

			this.Text = "";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.WindowState = FormWindowState.Maximized;		
			this.Menu = null;

			// The layout must be in place and the Graphics created before the first Draw, which
			// otherwise returns without drawing.
			SetRegions();

			Draw(true, false);

			TimerCallback callback = new TimerCallback( this.Draw );
		
			splashTimer = new System.Threading.Timer( callback, null, timerInterval_ms, timerInterval_ms );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(true, false);
		}

		/// <summary>
		/// Left empty so the base class does not erase the window; Draw fills the background itself
		/// with white.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Has an EventHandler signature, so it can be attached to an event or called directly to
		/// end the splash.
		/// </summary>
		public void KillMe(object o, EventArgs e)
		{
			StopDrawing();
			this.Close();
		}

		private void StopDrawing()
		{
			lock(this)
			{
				// a timer callback that is drawing finishes first; one still queued finds no surface
				if (splashTimer != null)
					splashTimer.Dispose();
				if (g != null)
					g.Dispose();
				g = null;
			}
		}

		/// <summary>
		/// Timer callback on a pool thread: it only erases and advances the animation frame, never
		/// repainting the whole bitmap.
		/// </summary>
		protected void Draw(Object state)
		{
			numUpdates++;
			Draw( false, true );
		}

		protected void Draw(bool bFullImage, bool bUpdateAnim)
		{
			// A quick exit without taking the lock; it is checked again inside because StopDrawing
			// may release it in between.
			if (g == null)
				return;

			lock(this)
			{
				if (g == null) // KillMe released it while this call waited
					return;

				if (bFullImage)
				{ // draw entire anim on background rectangle
					// The whole screen is painted white through a separate Graphics, because g is
					// clipped to the splash rectangle.
					Rectangle bgRegion = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
					Graphics bgGraphics = this.CreateGraphics();

					bgGraphics.Clip = new Region(bgRegion);
					using (SolidBrush white = new SolidBrush(Color.White))
						bgGraphics.FillRectangle(white, bgRegion);
					bgGraphics.Dispose();

					g.DrawImage(bmpSplash, 
						splashRegion, 
						splashSrc, 
						GraphicsUnit.Pixel);

					newStatusString = false;

					// draw default status text
					DrawStatusString();
				}
				else if (bUpdateAnim)
				{ // 'erase' previous frame of anim by drawing previous position of anim from bmpSplash
					// The source offset is the frame's position relative to the splash origin:
					// with splashRegion.X 20 and animPos.X 45 the patch is copied from X 25 of
					// bmpSplash.
					redrawSrc.X = animPos.X - splashRegion.X;
					redrawSrc.Y = animPos.Y - splashRegion.Y;

					g.DrawImage(bmpSplash,
						animPos,
						redrawSrc,
						GraphicsUnit.Pixel);
				}

				if (bUpdateAnim)
				{ // setup for next frame of anim
					curAnimCell++;
					if (curAnimCell >= kNumAnimationCells)
					{
						curAnimCell = 0;
					}

					animPos.X += 5;		

					if (animPos.X > (splashRegion.X + splashRegion.Width))
					{
						// Once the frame passes the right edge it restarts one cell width left of
						// the bitmap, where the clip hides it.
						animPos.X = splashRegion.X - bmpAnim.Width/kNumAnimationCells;
					}
				}
				
				// draw status string seperate since we also need to draw it
				// whenever we get a new status
				if (newStatusString)
				{
					newStatusString = false;

					DrawStatusString();
				}

				// draw next frame of anim
				g.DrawImage(bmpAnim, 
							animPos, 
							curAnimCell * bmpAnim.Width/kNumAnimationCells, 
							0, 
							bmpAnim.Width/kNumAnimationCells, 
							bmpAnim.Height,
							GraphicsUnit.Pixel,
							attr);
			}
		}

		/// <summary>
		/// Assumes the caller holds the lock and g is not null; the light blue fill clears any
		/// longer earlier text.
		/// </summary>
		private void DrawStatusString()
		{
			// erase previous rectangle
			using (SolidBrush lightBlue = new SolidBrush(Color.LightBlue))
				g.FillRectangle(lightBlue, statusStringPos);
			// draw new text
			using (SolidBrush darkBlue = new SolidBrush(Color.DarkBlue))
				g.DrawString(statusString, statusStringFont, darkBlue, statusStringPos);
		}

        private void FrmSplashScreen_Resize(object sender, EventArgs e)
        {
            Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
            if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
            {
                newOrientation = Globals.ScreenOrientation.Landscape;
            }

            if (newOrientation != currentOrientation)
            {
                currentOrientation = newOrientation;
                SetRegions();
            }
        }
		
		private void SetRegions()
		{
			lock(this)
			{
				// bitmap positioning
				splashRegion.X = (Screen.PrimaryScreen.Bounds.Width - bmpSplash.Width) / 2;
				splashRegion.Y = (Screen.PrimaryScreen.Bounds.Height - bmpSplash.Height) / 2;
				splashRegion.Width = bmpSplash.Width;
				splashRegion.Height = bmpSplash.Height;

				splashSrc.X = 0;
				splashSrc.Y = 0;
				splashSrc.Width = bmpSplash.Width;
				splashSrc.Height = bmpSplash.Height;

				// determine maximum height of a character string
				Graphics measure = this.CreateGraphics();
				// The line height is measured from the current status text in the status font.
				int maxHeight = Convert.ToInt32(measure.MeasureString(statusString, statusStringFont).Height);
				measure.Dispose();

				// status string positioning
				statusStringPos.X = splashRegion.X + 4;
				// The status line sits just above the animation strip, inset 4 pixels on each
				// side.
				statusStringPos.Y = splashRegion.Y + splashRegion.Height - (bmpAnim.Height) - maxHeight;
				statusStringPos.Width = splashRegion.Width - 8;
				statusStringPos.Height = maxHeight;

				// anim positioning
				animPos.X = splashRegion.X - (bmpAnim.Width/kNumAnimationCells); // start out off screen
				animPos.Y = splashRegion.Y + splashRegion.Height - (bmpAnim.Height);
				animPos.Width = bmpAnim.Width/kNumAnimationCells;
				animPos.Height = bmpAnim.Height;

				redrawSrc.Width = bmpAnim.Width / kNumAnimationCells;
				redrawSrc.Height = bmpAnim.Height;

				// The top-left pixel's color becomes transparent in every animation frame.
				attr.SetColorKey(bmpAnim.GetPixel(0,0), bmpAnim.GetPixel(0,0));

				// The old Graphics is replaced with one clipped to the new splash area, so drawing
				// after a rotation lands in the right place.
				if (g != null)
					g.Dispose();
				g = this.CreateGraphics();
				g.Clip = new Region(splashRegion);
			}
		}
	}
}
