/*
 * An owner-drawn, scrollable list of task items, each drawn as a title over a date-prefixed
 * description beside a state icon. AddItem and InsertItem cut both texts to the control's width as
 * items enter the list, and they mark the scroll range dirty. OnPaint runs RecalcItems, which
 * measures rows and rebuilds the scroll bar if dirty, then DrawItems renders rows from m_topItem
 * into an off-screen bitmap. The scroll bar value becomes the top row on the next paint, and
 * m_selItem, -1 for none, tracks the selection set by keys, taps or SelectedItem. MyItemComparer
 * orders items newest first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Drawing.Imaging;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead.Controls
{
	#region TaskListItem Class

	/// <summary>
	/// TaskListItem Class
	/// </summary>
	public class TaskListItem
	{
		/// <summary>
		/// Item state enumeration
		/// </summary>
		public enum state: uint	{ READ_ENABLED = 0, UNREAD_ENABLED, READ_DISABLED, UNREAD_DISABLED };


        #region Members

        private string			m_taskID;
		private state			m_state;
		private string			m_title;
		private string			m_description;
		private DateTime		m_date;

        #endregion

        #region Public Properties

        public string TaskID
		{
			get { return m_taskID; }
			set { m_taskID = value; }
		}

		/// <summary>
		/// READ states draw a regular title and m_icons[0], UNREAD states a bold title and
		/// m_icons[1]; the DISABLED states draw light gray text and keep Enter, Left and Right from
		/// reaching KeyDown subscribers.
		/// </summary>
		public state State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public string Title
		{
			get { return m_title; }
			set { m_title = value; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public DateTime Date 
		{
			get { return m_date; }
			set { m_date = value; }
		}

        #endregion

        #region Constructors

        /// <summary>
        /// AddItem and InsertItem later overwrite Title and Description with truncated,
        /// date-prefixed text, so the list does not show these values unchanged.
        /// </summary>
        public TaskListItem(string taskID, state state, string title, string description, DateTime date)
		{
			TaskID = taskID;
			State = state;
			Title = title;
			Description = description;
			Date = date;
		}

		/// <summary>
		/// Defaults to an empty UNREAD_DISABLED item dated DateTime.MinValue.
		/// </summary>
		public TaskListItem()
		{
			TaskID = string.Empty;
			State = state.UNREAD_DISABLED;
			Title = string.Empty;
			Description = string.Empty;
			Date = DateTime.MinValue;
		}

        #endregion
    }

    #endregion

    #region MyItemComparer Class

    /// <summary>
    /// Passes y before x, so sorting puts later Date values first; both arguments must be
    /// TaskListItem or the casts throw.
    /// </summary>
    public class MyItemComparer : System.Collections.IComparer
    {
        // Method of the IComparer interface.
        int IComparer.Compare(Object x, Object y)
        {
            return((new CaseInsensitiveComparer()).Compare(((TaskListItem)y).Date, ((TaskListItem)x).Date));
        }
    }

    #endregion

    #region TaskListControl Class

    /// <summary>
    /// TaskListControl Class
    /// </summary>
	public class TaskListControl : Control
	{
		#region Drawing Constants

		private class	Const
		{
			// Font parameters
			public const string		FontName = "Tahoma";
			public const float		FontSize = 8;
			public const int		IconSize = 13;

			// Text truncation limits
			public const int		TitleTextLimit = 30;
			public const int		DescriptionTextLimit = 50;
			
			// Columns width
			public const int		ColTitle = 15;
			public const int		ColDescription = 15;
			/// <summary>
			/// The scroll bar is this wide at the right edge, and the drawing area and outline stop
			/// short of it by the same amount.
			/// </summary>
			public const int		ScrollBarWidth = 6;

			// Gdi color objects
			public static Color		ForeColor = SystemColors.WindowText;
			public static Color		BackColor = SystemColors.Window;
			public static Color		SelBackColor = SystemColors.Highlight;
			public static Color		SelForeColor = SystemColors.HighlightText;
			public static Color		ClosedForeColor = SystemColors.GrayText;
			public static Color		DisabledForeColor = System.Drawing.Color.LightGray;
			public static Color		SepLine= System.Drawing.Color.DarkGray;
		};

		#endregion

		#region Members

		private ZalbeRio.SmartRead.Utils.Globals.ScreenOrientation currentOrientation = ZalbeRio.SmartRead.Utils.Globals.ScreenOrientation.Portrait;
		ArrayList				m_list;
	
		int						m_topItem;
		/// <summary>
		/// Rows that fit the height, counting a partly visible last row; set by RecalcItems at each
		/// paint.
		/// </summary>
		int						m_visibleCount;
		/// <summary>
		/// Two text lines plus 5 pixels, with m_textHeight measured from a bold W.
		/// </summary>
		int						m_itemHeight;
		int						m_textHeight;

		VScrollBar				m_scrollBar;
		/// <summary>
		/// Mirrors the scroll bar value through its ValueChanged handler, and RecalcScrollBar
		/// writes it back to the bar.
		/// </summary>
		int						m_scrollValue;
		int						m_selItem = -1;
		/// <summary>
		/// When true, the next paint rebuilds the scroll bar range; it starts true so the first
		/// paint sets it.
		/// </summary>
		bool					m_scrollDirty = true;

		Bitmap[]				m_icons;
		ImageAttributes			m_iconAttributes;
        
		// Gdi Objects
		Font					m_fontTitle;
		Font					m_fontTitleBold;
		Font					m_fontDescription;

		Pen						m_penSep;
		Pen						m_penProgress;
		
		SolidBrush				m_brushText;
		SolidBrush				m_brushClosedText;
		SolidBrush				m_brushSelText;
		SolidBrush				m_brushSelBack;
		SolidBrush				m_brushProgress;
		SolidBrush				m_brushProgressComplete;
		SolidBrush				m_brushDisabledText;

		#endregion

		#region Resources helpers

		public static Bitmap LoadImage(string imageName)
		{
			return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.SmartRead.Images." + imageName));
        }
		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the live list, so items added through it skip the width truncation and the
		/// m_scrollDirty flag that AddItem and InsertItem apply.
		/// </summary>
		public ArrayList List
		{
			get { return m_list; }
		}

		public string SelectedTask
		{
			get	
			{
				if (m_selItem == -1) return string.Empty;
				TaskListItem item = m_list[m_selItem] as TaskListItem;
				return item.TaskID; 
			}
		}

		/// <summary>
		/// Out-of-range values and the current index are ignored; a new index is scrolled into
		/// view, and EnsureVisible either moves the scroll bar, whose handler repaints, or
		/// invalidates directly.
		/// </summary>
		public int SelectedItem
		{
			get { return m_selItem; }
			set
			{
				if (value < 0 || value >= m_list.Count || value == m_selItem) return;
				
				m_selItem = value;
		        EnsureVisible(m_selItem);
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// ForeColor is set before CreateGdiObjects because the normal text brush takes its colour
		/// from it.
		/// </summary>
		public TaskListControl()
		{
			// Initialize brushes and pens
			BackColor = Const.BackColor;
			ForeColor = Const.ForeColor;
			CreateGdiObjects();

			// Load icons
			m_icons = new Bitmap[2];
			m_icons[0] = LoadImage("openItem.png");
			m_icons[1] = LoadImage("closedItem.png");

			// Create image attributes for transparent background
			m_iconAttributes = new ImageAttributes();
			m_iconAttributes.SetColorKey(System.Drawing.Color.Transparent, System.Drawing.Color.Transparent);

			// Initialize the items list
			m_list = new ArrayList();

			// Create the scroll bar
			m_scrollBar = new VScrollBar();
			m_scrollBar.ValueChanged += new EventHandler(scrollBar_ValueChanged);
			this.Controls.Add(m_scrollBar);			
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The title is measured in the font it will be drawn with, bold for unread items, since
		/// bold text is wider. Both texts are cut to the current client width less 23 pixels, so
		/// items added before the control is sized are cut to that earlier width. The item is
		/// changed in place, so adding the same object again prefixes the date a second time. No
		/// repaint is requested here.
		/// </summary>
		public void AddItem(TaskListItem item)
		{
			Font font = m_fontTitle;
			switch(item.State)
			{
			case TaskListItem.state.READ_ENABLED: 
			case TaskListItem.state.READ_DISABLED: 
				font = m_fontTitle;
				break;
			case TaskListItem.state.UNREAD_ENABLED: 
			case TaskListItem.state.UNREAD_DISABLED: 
				font = m_fontTitleBold;
				break;
			}

			string itemStr = item.Title;
			AjustString(this, ref itemStr,  font, 23);
			item.Title = itemStr;

			itemStr = item.Date.ToShortDateString() + ": " + item.Description;
			AjustString(this, ref itemStr,  m_fontDescription, 23);
			item.Description = itemStr;

			m_list.Add(item);
			m_scrollDirty = true;
		}

		/// <summary>
		/// Same preparation as AddItem, then inserted at index, which must lie between 0 and the
		/// item count; m_selItem keeps its number, so the highlight stays on the row position
		/// rather than on the item.
		/// </summary>
		public void InsertItem(int index, TaskListItem item)
		{
			Font font = m_fontTitle;
			switch(item.State)
			{
			case TaskListItem.state.READ_ENABLED: 
			case TaskListItem.state.READ_DISABLED: 
				font = m_fontTitle;
				break;
			case TaskListItem.state.UNREAD_ENABLED: 
			case TaskListItem.state.UNREAD_DISABLED: 
				font = m_fontTitleBold;
				break;
			}

			string itemStr = item.Title;
			AjustString(this, ref itemStr,  font, 23);
			item.Title = itemStr;

			itemStr = item.Date.ToShortDateString() + ": " + item.Description;
			AjustString(this, ref itemStr,  m_fontDescription, 23);
			item.Description = itemStr;

			m_list.Insert(index, item);
			m_scrollDirty = true;
		}

		public void ClearList()
		{
			m_list.Clear();
			m_selItem = -1;
			m_scrollDirty = true;
			Invalidate();
		}

		/// <summary>
		/// Zeroes the stored position; because m_scrollDirty is set, RecalcScrollBar pushes it to
		/// the bar on the next paint.
		/// </summary>
		public void ResetScrollPos()
		{
			m_scrollValue = 0;
			m_selItem = -1;
			m_scrollDirty = true;
			Invalidate();                                          
		}

        #endregion

        #region Overrides

        /// <summary>
        /// RecalcItems runs first because row height, visible count and scroll range all feed
        /// DrawItems. Rows are drawn into a bitmap that is then copied to the screen in one step,
        /// and any exception is swallowed, leaving that paint incomplete.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                lock (this)
                {
                    // Create an in-memory bitmap
                    Bitmap bm = CreateMemoryBitmap();

                    RecalcItems(e.Graphics);
                    Graphics g = Graphics.FromImage(bm);
                    DrawItems(g);
                    e.Graphics.DrawImage(bm, 0, 0);
                    g.Dispose();
                    bm.Dispose();
                    base.OnPaint(e);
                }
            }
            catch
            {
            }

        }

		/// <summary>
		/// Left empty because OnPaint covers the drawing area with its bitmap, and erasing first
		/// would add flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// do nothing
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// the fonts, brushes, pens, icons and image attributes made for the control
				foreach (IDisposable gdi in new IDisposable[] { m_fontTitle, m_fontTitleBold, m_fontDescription, m_penSep,
					m_brushText, m_brushClosedText, m_brushSelText, m_brushSelBack, m_brushDisabledText, m_icons[0], m_icons[1], m_iconAttributes })
				{
					gdi.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Scrolls as little as needed. With Value 3 and DrawCount 5, rows 3 to 7 show; index 9
		/// sets Value to 9 - 5 + 1 = 5, making it the last row, and index 2 sets Value to 2. A row
		/// already shown only gets a repaint.
		/// </summary>
		public void EnsureVisible(int index)
		{
			if(index < m_scrollBar.Value)
			{
				m_scrollBar.Value = index;
			}
			else if (index >= m_scrollBar.Value + DrawCount)
			{
				m_scrollBar.Value = index - DrawCount + 1;
			}
			else
			{
				// Invalidate so it looks like its checked
				Invalidate();
			}
		}

		/// <summary>
		/// Rows in one page from the current value, shortened near the end: with Maximum 10,
		/// LargeChange 4 and Value 8, 8 + 4 exceeds 10, so it returns 10 - 8 + 1 = 3.
		/// </summary>
		protected int DrawCount
		{
			get
			{
				if (m_scrollBar.Value + m_scrollBar.LargeChange <= m_scrollBar.Maximum)
				{
					return m_scrollBar.LargeChange;
				}
				else
				{
					return m_scrollBar.Maximum - m_scrollBar.Value + 1;
				}
			}
		}

		/// <summary>
		/// Calls base.OnKeyDown directly, so Escape reaches KeyDown subscribers without passing
		/// through this class's OnKeyDown switch.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{

            try
            {

                // If ESC, convert it to key down event, since KeyDown doesn't fire it.
                char key = e.KeyChar;
                if (key == (char)Keys.Escape)
                {
                    e.Handled = true;
                    KeyEventArgs newEvent = new KeyEventArgs(Keys.Escape);
                    base.OnKeyDown(newEvent);
                }
            }
            catch
            {
            }
		}

		// the arrow keys are the list's own, not dialog keys
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Up and Down move the selection here and are not passed on; Enter, Left and Right reach
		/// KeyDown subscribers only when the selected item is enabled. Other keys are dropped, and
		/// errors are swallowed.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{

            try
            {

                switch (e.KeyCode)
                {
                    case Keys.Enter:
                    case Keys.Left:
                    case Keys.Right:

                        if (m_selItem >= 0)
                        {
                            TaskListItem tskItem = (TaskListItem)List[m_selItem];

                            if (tskItem != null && tskItem.State == TaskListItem.state.READ_ENABLED || tskItem.State == TaskListItem.state.UNREAD_ENABLED)
                                base.OnKeyDown(e);
                        }
                        break;


                    case Keys.Down:
                        if (m_selItem < m_list.Count - 1)
                        {
                            m_selItem++;
                            m_scrollDirty = true;
                            EnsureVisible(m_selItem);
                        }
                        break;

                    // Up stops at row 0 and does nothing while no row is selected; Down from -1
                    // selects row 0.
                    case Keys.Up:

                        if (m_selItem > 0)
                        {
                            m_selItem--;
                            m_scrollDirty = true;
                            EnsureVisible(m_selItem);
                        }
                        break;

                }
            }
            catch
            {
            }
		}

		/// <summary>
		/// HitTest uses the row metrics of the last paint; a miss sets the selection to -1, and
		/// Update repaints at once.
		/// </summary>
		public void SelecItemByLocation(int x, int y)
		{
			m_selItem = HitTest(x, y);
			Invalidate();
			Update();										 
		}

		#endregion

		#region Event Handlers

		void scrollBar_ValueChanged(object sender, EventArgs e)
		{
			m_scrollValue = m_scrollBar.Value;
			Invalidate();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A bold W 13 pixels high gives rows of 13 * 2 + 5 = 31 pixels, and a 100-pixel control
		/// gets (100 + 30) / 31 = 4 rows, the last one partial.
		/// </summary>
		private void RecalcItems(Graphics g)
		{
			m_textHeight = g.MeasureString("W", m_fontTitleBold).ToSize().Height;
			m_itemHeight = m_textHeight * 2 + 5;
			m_topItem = m_scrollValue;
			m_visibleCount = (this.Height + m_itemHeight - 1) / m_itemHeight;
			if(m_scrollDirty) RecalcScrollBar();
		}

		/// <summary>
		/// Maximum is the item count and LargeChange one less than the visible rows, at least 1: 10
		/// items and 4 visible rows give Maximum 10, LargeChange 3 and an enabled bar. The range is
		/// set before Value, so the stored position is applied against the new range.
		/// </summary>
		private void RecalcScrollBar()
		{
			m_scrollBar.Maximum = m_list.Count;
			m_scrollBar.LargeChange = Math.Max(m_visibleCount - 1, 1);
			m_scrollBar.Enabled = (m_visibleCount < m_list.Count);
			m_scrollBar.Value = m_scrollValue;
			m_scrollDirty = false;
		}

		/// <summary>
		/// Each visible row gets the selection fill if selected, a text colour by state (gray for
		/// READ_ENABLED, the fore colour for UNREAD_ENABLED, light gray when disabled), a font by
		/// read state, both texts, an icon and a separator below. Rows past the end of the list
		/// stay blank.
		/// </summary>
		private void DrawItems(Graphics g)
		{
			// clear the background
			g.Clear(this.BackColor);
			
			// Draw the items
			Rectangle rect = new Rectangle(0, 0, this.Width-Const.ScrollBarWidth, this.Height-1);
			SolidBrush brushText = null;
			Font font = null;
			int y = 0;
			int item = 0;
			for(int i = 0; i < m_visibleCount; i++)
			{
				item = i + m_topItem;
				if(item < m_list.Count)
				{
					// Get the item hilighted state
					bool bSelected = (m_selItem == item);

					// Draw the item background
					if(bSelected)
					{
                        g.FillRectangle(m_brushSelBack, 0, y, rect.Width, m_itemHeight);
					}

					TaskListItem taskItem = m_list[item] as TaskListItem;

					switch(taskItem.State)
					{
					case TaskListItem.state.READ_ENABLED: 
						brushText = m_brushClosedText;
						break;
					case TaskListItem.state.UNREAD_ENABLED: 
						brushText = m_brushText;
						break;
					case TaskListItem.state.READ_DISABLED: 
					case TaskListItem.state.UNREAD_DISABLED: 
						brushText = m_brushDisabledText;
						break;
					}

					switch(taskItem.State)
					{
					case TaskListItem.state.READ_ENABLED: 
					case TaskListItem.state.READ_DISABLED: 
						font = m_fontTitle;
						break;
					case TaskListItem.state.UNREAD_ENABLED: 
					case TaskListItem.state.UNREAD_DISABLED: 
						font = m_fontTitleBold;
						break;
					}

					
					// Draw the item text
					g.DrawString(taskItem.Title, font, bSelected ? m_brushSelText : brushText, Const.ColTitle, y + 2);

					// The description starts 3 pixels below the title's line height, inside the 5
					// spare pixels of the row.
					int y2 = y + m_textHeight + 3;
					g.DrawString(taskItem.Description, m_fontDescription, bSelected ? m_brushSelText : brushText, Const.ColDescription, y2);


					// Draw the icon
					Image icon = null;
					switch(taskItem.State)
					{
					case TaskListItem.state.READ_ENABLED: 
					case TaskListItem.state.READ_DISABLED: 
						icon = m_icons[0];
						break;
					case TaskListItem.state.UNREAD_ENABLED: 
					case TaskListItem.state.UNREAD_DISABLED: 
						icon = m_icons[1];
						break;
					}
					Rectangle iconRect = new Rectangle(1, y + 2, Const.IconSize, Const.IconSize);
					g.DrawImage(icon, iconRect, 0, 0, Const.IconSize, Const.IconSize, GraphicsUnit.Pixel, m_iconAttributes);

					// Item separation line
					y += m_itemHeight;
					// No separator is drawn when the row ends at or past the bottom edge.
					if(y < this.Height)
					{
						g.DrawLine(m_penSep, 0, y, rect.Width, y);
					}
				}
			}
			// Draw an outline around control
			using (Pen outline = new Pen(System.Drawing.Color.Black))
				g.DrawRectangle(outline, rect);
		}


		// cuts the string down, ending in dots, until it fits the control's width less the space
		public static void AjustString(Control control, ref string inString, Font font, int space)
		{
			Graphics g = control.CreateGraphics();
			// Each pass drops five characters and adds three dots, a net loss of two, until the
			// text fits or has five characters or fewer: with no room, abcdefghij becomes
			// abcde..., then abc..., then a..., and stops at length 4.
			while (inString.Length > 5 && g.MeasureString(inString,font).Width > (control.ClientSize.Width - space))
			{
				inString = inString.Substring(0,inString.Length - 5);
				inString = inString + "...";
			}
			g.Dispose();
		}

		/// <summary>
		/// Only y picks the row, using m_topItem and m_itemHeight from the last paint, and strict
		/// bounds mean a y exactly on a border matches nothing. With 31-pixel rows and top item 2,
		/// y = 40 misses row 0, lands in row 1 and returns item 3.
		/// </summary>
		private int HitTest(int x, int y)
		{
			int yt = 0;
			int item = 0;
			for(int i = 0; i < m_visibleCount; i++)
			{
				item = i + m_topItem;
				if(item >= m_list.Count)
				{
					return -1;
				}
				else if((y > yt) && (y < yt + m_itemHeight))
				{
					return item;
				}
				yt += m_itemHeight;
				if(yt > this.Height)
				{
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// m_brushText takes ForeColor at creation, so later ForeColor changes do not recolour the
		/// text.
		/// </summary>
		private void CreateGdiObjects()
		{
			// Initialize brushes and pens
			m_fontTitleBold = new Font(Const.FontName, Const.FontSize, FontStyle.Bold);
			m_fontTitle = new Font(Const.FontName, Const.FontSize, FontStyle.Regular);
			m_fontDescription = new Font(Const.FontName, Const.FontSize, FontStyle.Regular);

			m_brushText = new SolidBrush(ForeColor);
			m_brushClosedText = new SolidBrush(Const.ClosedForeColor);
			m_brushDisabledText = new SolidBrush(Const.DisabledForeColor);
			m_brushSelText = new SolidBrush(Const.SelForeColor);
			m_brushSelBack = new SolidBrush(Const.SelBackColor);

			m_penSep = new Pen(Const.SepLine);
		}

		/// <summary>
		/// Also moves the scroll bar to the right edge on every paint, so it follows resizes.
		/// </summary>
		private Bitmap CreateMemoryBitmap()
		{
			Bitmap memBitmap = new Bitmap(this.Width-Const.ScrollBarWidth, this.Height);
			// shift scrollbar all the way to right edge
			m_scrollBar.Left = this.Width - Const.ScrollBarWidth;
			m_scrollBar.Top = 0;
			m_scrollBar.Width = Const.ScrollBarWidth;
			m_scrollBar.Height = this.Height;
			return memBitmap;
		}

		#endregion
	}

	#endregion
}
