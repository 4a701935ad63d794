/*
 * Arranges the visible menu buttons in a near-square grid whose shape follows orientation, and
 * gives every button the same width and height. OnSizeAllocated records whether the area is wider
 * than tall. OnMeasure and LayoutChildren both call DoLayout, which rebuilds the grid with
 * LayoutButtonGrid, measures each button against a per-cell constraint, picks one common button
 * size and centers the grid. OnMeasure reports the extent of the resulting rectangles, while
 * LayoutChildren places each button into its rectangle.
 */
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
	public class MainMenu : Layout <MainMenuButton>
	{
		/// <summary>
		/// Holds the result of one layout pass: the grid shape plus one entry per slot, null where
		/// no visible button was placed. Its helpers fold the sizes measured for the entries.
		/// </summary>
		private class LayoutObjects
		{
			public int
				Rows,
				Cols;

			public LayoutEntry[,] Entries;

			public LayoutObjects(int intRows, int intCols, LayoutEntry[,] aleEntries)
			{
				Rows = intRows;
				Cols = intCols;
				Entries = aleEntries;
			}

			/// <summary>
			/// Returns the far right and bottom edges of the placed rectangles, so the centering
			/// margin and any offset count toward the size.
			/// </summary>
			public Size GetRequestSize()
			{
				double
					dblMaxX = 0,
					dblMaxY = 0;

				for (int i = 0; i < Rows; i++)
				{
					for (int j = 0; j < Cols; j++)
					{
						LayoutEntry le = Entries[i, j];

						if (le != null)
						{
							if (dblMaxX < le.Rect.X + le.Rect.Width) dblMaxX = le.Rect.X + le.Rect.Width;
							if (dblMaxY < le.Rect.Y + le.Rect.Height) dblMaxY = le.Rect.Y + le.Rect.Height;
						}
					}
				}

				return new Size(dblMaxX, dblMaxY);
			}

			/// <summary>
			/// Sums the request widths along each row and keeps the widest row, then adds up the
			/// tallest request height of each row; spacing is not included.
			/// </summary>
			public Size GetRequestTotal()
			{
				double
					dblWidth = 0,
					dblHeight = 0;

				for (int i = 0; i < Rows; i++)
				{
					double dblCurHeight = 0, dblCurWidth = 0;
					for (int j = 0; j < Cols; j++)
					{
						LayoutEntry le = Entries[i, j];

						if (le != null)
						{
							if (dblCurHeight < le.Request.Height) dblCurHeight = le.Request.Height;
							dblCurWidth += le.Request.Width;
						}
					}
					dblHeight += dblCurHeight;
					if (dblWidth < dblCurWidth) dblWidth = dblCurWidth;
				}
				return new Size(dblWidth, dblHeight);
			}

			public Size GetRequestMax()
			{
				double
					dblWidth = 0,
					dblHeight = 0;

				for (int i = 0; i < Rows; i++)
				{
					for (int j = 0; j < Cols; j++)
					{
						LayoutEntry le = Entries[i, j];

						if (le != null)
						{
							if (dblWidth < le.Request.Width) dblWidth = le.Request.Width;
							if (dblHeight < le.Request.Height) dblHeight = le.Request.Height;
						}
					}
				}
				return new Size(dblWidth, dblHeight);
			}

			public Size GetMinimumMax()
			{
				double
					dblWidth = 0,
					dblHeight = 0;

				for (int i = 0; i < Rows; i++)
				{
					for (int j = 0; j < Cols; j++)
					{
						LayoutEntry le = Entries[i, j];

						if (le != null)
						{
							if (dblWidth < le.Minimum.Width) dblWidth = le.Minimum.Width;
							if (dblHeight < le.Minimum.Height) dblHeight = le.Minimum.Height;
						}
					}
				}
				return new Size(dblWidth, dblHeight);
			}

			/// <summary>
			/// Adds every entry's minimum width and minimum height, across rows and columns alike.
			/// </summary>
			public Size GetMinSize()
			{
				double
					dblWidth = 0,
					dblHeight = 0;

				for (int i = 0; i < Rows; i++)
				{
					for (int j = 0; j < Cols; j++)
					{
						LayoutEntry le = Entries[i, j];

						if (le != null)
						{
							dblWidth += le.Minimum.Width;
							dblHeight += le.Minimum.Height;
						}
					}
				}
				return new Size(dblWidth, dblHeight);
			}

		}

		private class LayoutEntry
		{
			public MainMenuButton Button;
			public Rectangle Rect;
			public Size Request;
			public Size Minimum;

			public LayoutEntry(MainMenuButton mmbButton)
			{
				Button = mmbButton;
			}
		}

		//---------------------------------------------------------------------

		//	Member variables

		double m_dblSpacing;

		/// <summary>
		/// False until the first size allocation, so the first measure uses the portrait grid.
		/// </summary>
		bool m_blnIsLandscape;

		//---------------------------------------------------------------------

		//	Properties

		/// <summary>
		/// Gets or sets the value of spacing, the space between the buttons,
		/// measured in pixels.
		/// </summary>
		/// <value>The spacing (spacing between buttons).</value>
		public double Spacing
		{
			get
			{
				return m_dblSpacing;
			}

			set
			{
				m_dblSpacing = value;
			}
		}

		public MainMenu() : base()
		{
			// Default gap between neighbouring buttons. The Spacing setter only stores the value,
			// which is read on the next measure or layout pass.
			m_dblSpacing = 7;
			this.VerticalOptions = this.HorizontalOptions = LayoutOptions.FillAndExpand;
		}

		protected override void OnChildMeasureInvalidated()
		{
			base.OnChildMeasureInvalidated();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// Set before the base call, which triggers layout, so that LayoutButtonGrid already
			// sees the new orientation.
			m_blnIsLandscape = (width > height);
			base.OnSizeAllocated(width, height);
		}

		//	OnMeasure - This function returns the size and minimum size based on
		//	the layout calculated in 'DoLayout'
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			LayoutObjects lo = DoLayout(0, 0, widthConstraint, heightConstraint);

			return new SizeRequest(lo.GetRequestSize(), lo.GetMinSize());
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			LayoutObjects lo = DoLayout(x, y, width, height);

			for (int i = 0; i < lo.Rows; i++)
			{
				for (int j = 0; j < lo.Cols; j++)
				{
					LayoutEntry le = lo.Entries[i, j];

					if (le != null)
					{
						Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(le.Button, le.Rect);
					}
				}
			}
		}

		private LayoutObjects DoLayout(double dblXOff, double dblYOff, double width, double height)
		{
			LayoutObjects lo = LayoutButtonGrid();

			// LayoutButtonGrid starts both counts at 1, so with no visible buttons this still runs
			// on a 1x1 grid holding one null entry.
			if ((lo.Rows > 0) && (lo.Cols > 0))
			{
				// This per-cell constraint is used only to measure the buttons; the final button
				// size is chosen further down.
				double
					dblCWidth = (width - (lo.Cols > 1 ? m_dblSpacing / (lo.Cols - 1) : 0)) / lo.Cols,
					dblCHeight = (height - (lo.Rows > 1 ? m_dblSpacing / (lo.Rows - 1) : 0)) / lo.Rows,
					dblCurWidth, dblCurHeight,
					dblX, dblY,
					dblCurX, dblCurY;
				SizeRequest sr;
				LayoutEntry le;

				// A non-positive constraint skips both measuring and placing, which leaves every
				// Rect as an empty default rectangle.
				if ((dblCWidth > 0) && (dblCHeight > 0))
				{
					for (int i = 0; i < lo.Rows; i++) {
						for (int j = 0; j < lo.Cols; j++) {
							le = lo.Entries[i, j];
							if (le != null) {
								sr = le.Button.Measure(dblCWidth, dblCHeight);
								le.Request = sr.Request;
								le.Minimum = sr.Minimum;
							}
						}
					}

					Size sRequestMax = lo.GetRequestMax();
					Size sMinimumMax = lo.GetMinimumMax();
					Size sRequestTotal = lo.GetRequestTotal();
					double
						dblAvailWidth = width - m_dblSpacing * (lo.Cols - 1),
						dblAvailHeight = height - m_dblSpacing * (lo.Rows - 1),
						dblTotWidth = sRequestTotal.Width + m_dblSpacing * (lo.Cols - 1),
						dblTotHeight = sRequestTotal.Height + m_dblSpacing * (lo.Rows - 1);

					// These two are final sizes and spacing of the buttons
					dblCurWidth = sRequestMax.Width;
					dblCurHeight = sRequestMax.Height;

					// If the requested rows do not fit, each button gets an equal share of the
					// space left after spacing. For example, width 300 with spacing 7 and 2
					// columns leaves 293, so a requested total of 320 shrinks each button to
					// 146.5.
					if (dblAvailWidth < dblTotWidth) dblCurWidth = (dblAvailWidth / lo.Cols);
					if (dblAvailHeight < dblTotHeight) dblCurHeight = (dblAvailHeight / lo.Rows);

					// The largest minimum overrides the shrink, so the grid can overflow the given
					// area.
					if (dblCurWidth < sMinimumMax.Width) dblCurWidth = sMinimumMax.Width;
					if (dblCurHeight < sMinimumMax.Height) dblCurHeight = sMinimumMax.Height;


					// Half of the leftover width goes to each side. With unbounded height the grid
					// starts at the top instead.
					dblX = (width - (dblCurWidth * lo.Cols) - m_dblSpacing * (lo.Cols - 1)) / 2;
					dblY = (double.IsInfinity(height) ?
						0 :
						(height - (dblCurHeight * lo.Rows) - m_dblSpacing * (lo.Rows - 1)) / 2);

					dblCurY = dblY;
					for (int i = 0; i < lo.Rows; i++)
					{
						dblCurX = dblX;
						for (int j = 0; j < lo.Cols; j++)
						{
							le = lo.Entries[i, j];
							if (le != null) {
								le.Rect = new Rectangle(
									new Point(dblCurX + dblXOff, dblCurY + dblYOff),
									new Size(dblCurWidth, dblCurHeight));
							}
							// Advances past empty slots too, so the buttons in a short last row
							// stay aligned with the columns above.
							dblCurX += dblCurWidth + m_dblSpacing;
						}
						dblCurY += dblCurHeight + m_dblSpacing;
					}
				}
			}

			return lo;
		}

		private LayoutObjects LayoutButtonGrid()
		{
			int
				intCols = 1,
				intRows = 1,
				intCount = 0;

			// Landscape adds columns first and allows at most one more column than rows. For 3
			// buttons, 1x2 grows to 1x3, which exceeds 1+1, so the grid becomes 2x2; 5 buttons
			// give 2x3 and 7 give 3x3. Portrait mirrors this with rows.
			if (m_blnIsLandscape)
			{
				for (int i = 0; i < this.Children.Count; i++)
				{
					if (this.Children[i].IsVisible)
					{
						intCount++;
						if (intCount > intRows * intCols)
						{
							intCols++;
							if (intCols > intRows + 1)
							{
								intRows++;
								intCols--;
							}
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < this.Children.Count; i++)
				{
					if (this.Children[i].IsVisible)
					{
						intCount++;
						if (intCount > intRows * intCols)
						{
							intRows++;
							if (intRows > intCols + 1)
							{
								intCols++;
								intRows--;
							}
						}
					}
				}
			}

			LayoutEntry[,] aleEntries = new LayoutEntry[intRows, intCols];

			intCount = 0;

			// Fills slots row by row from visible children only, so a hidden button leaves no gap.
			// intCol advances only when a button is placed, while intCount steps through every
			// child.
			for (int intRow = 0; intRow < intRows && intCount < this.Children.Count; intRow++)
				for (int intCol = 0; intCol < intCols && intCount < this.Children.Count; intCount++)
					if (this.Children[intCount].IsVisible)
						aleEntries[intRow, intCol++] = new LayoutEntry(this.Children[intCount]);

			return new LayoutObjects(intRows, intCols, aleEntries);
		}
	}
}
