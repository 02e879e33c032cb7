using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TextEditor.Util
{
	/// <summary>
	/// Small numeric helpers.
	/// </summary>
	static class TextUtils
	{
		/// <summary>
		/// Returns min or max when val is outside the range; min is assumed not above max.
		/// </summary>
		public static T Clamp<T>( this T val, T min, T max ) where T : System.IComparable
		{
			if ( val.CompareTo( min ) < 0 ) return min;
			if ( val.CompareTo( max ) > 0 ) return max;
			return val;
		}

		/// <summary>
		/// Maps val into 0 to max-1, e.g. Wrap(-1, 5) is 4; max must be positive.
		/// </summary>
		public static int Wrap( int val, int max )
		{
			while ( val < 0 ) val += max;
			return val % max;
		}
	}

	/// <summary>
	/// TextEditor hack. The text area column panel refers to the area containing the line numbers, line text and minimap.
	/// This class was written to solve the issue of only the text area scrolling.
	/// </summary>
	/// <see
	///		cref="https://stackoverflow.com/questions/10416485/prevent-stackpanel-from-scrolling-children-if-they-can-stretch-to-fit-or-are-no"/>
	class TextAreaColumnPanel : System.Windows.Controls.Panel, IScrollInfo
	{
		/// <summary>
		/// Marks the one child that scrolls; all others are fixed-width side columns.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsMainTextAreaProperty =
			System.Windows.DependencyProperty.RegisterAttached(
			"IsMainTextArea",
			typeof( bool ),
			typeof( TextAreaColumnPanel ),
			new System.Windows.FrameworkPropertyMetadata( false ) );

		private double _horizontalOffset;
		private System.Windows.Size _lastViewport;

		/// <summary>
		/// The vertical scrolling property; we simply work with the vertical scrolling property from the main text area.
		/// </summary>
		public bool CanVerticallyScroll
		{
			get
			{
				return this.ScrollableElement.CanVerticallyScroll;
			}
			set
			{
				this.ScrollableElement.CanVerticallyScroll = value;
			}
		}

		/// <summary>
		/// The horizontal scrolling property; we simply work with the horizontal scrolling property from the main text area.
		/// </summary>
		public bool CanHorizontallyScroll
		{
			get
			{
				return this.ScrollableElement.CanHorizontallyScroll;
			}
			set
			{
				this.ScrollableElement.CanHorizontallyScroll = value;
			}
		}

		/// <summary>
		/// The draggable area on the stack panel; we calculate this as the extent - display area.
		/// </summary>
		public double ExtentWidth
		{
			get
			{
				// The side columns' width is added so the scrollbar covers them too.
				return this.ScrollableElement.ExtentWidth + this.NonScrollableWidth;
			}
		}

		/// <summary>
		/// The height of the actual content within the scrollable area; we simply relay the request.
		/// </summary>
		public double ExtentHeight
		{
			get
			{
				return this.ScrollableElement.ExtentHeight;
			}
		}

		/// <summary>
		/// The width of the display area; we simply relay the request.
		/// </summary>
		public double ViewportWidth
		{
			get
			{
				return this.ScrollableElement.ViewportWidth;
			}
		}

		/// <summary>
		/// The height of the display area; we simply relay the request.
		/// </summary>
		public double ViewportHeight
		{
			get
			{
				return this.ScrollableElement.ViewportHeight;
			}
		}

		/// <summary>
		/// The horizontal offset, which is expressed as the scrollbar offset plus the unscrollable area width.
		/// </summary>
		public double HorizontalOffset
		{
			get
			{
				// The panel's own offset scrolls the side columns; the text area offset starts
				// after them.
				return this.ScrollableElement.HorizontalOffset + this._horizontalOffset;
			}
		}

		/// <summary>
		/// The vertical offset; we simply relay the vertical offset from the fixed text area.
		/// </summary>
		public double VerticalOffset
		{
			get
			{
				return this.ScrollableElement.VerticalOffset;
			}
		}

		/// <summary>
		/// Gets/sets the scroll owner, which we just relay to the scrollable element.
		/// </summary>
		public System.Windows.Controls.ScrollViewer ScrollOwner
		{
			get
			{
				return this.ScrollableElement.ScrollOwner;
			}
			set
			{
				this.ScrollableElement.ScrollOwner = value;
			}
		}

		/// <summary>
		/// The element within the UI that scrolls; we actually relay the request so you can scroll on the panel and get all the UI to move together.
		/// </summary>
		private IScrollInfo ScrollableElement => (IScrollInfo)this.Children
				.OfType<FrameworkElement>()
				.FirstOrDefault( x => GetIsMainTextArea( x ) )!;

		/// <summary>
		/// The elements with the UI that don't scroll; these contribute to the offset.
		/// </summary>
		private System.Collections.Generic.IEnumerable<FrameworkElement> NonScrollableElements
		{
			get
			{
				return this.Children
					.OfType<FrameworkElement>().Where( x => !GetIsMainTextArea( x ) );
			}
		}

		/// <summary>
		/// The width of the unscrollable area.
		/// </summary>
		private double NonScrollableWidth =>
				this.NonScrollableElements
					.Sum( x => x.ActualWidth );

		[AttachedPropertyBrowsableForChildren]
		public static bool GetIsMainTextArea( UIElement element )
		{
			if ( element == null )
			{
				throw new System.ArgumentNullException( "element" );
			}

			return (bool)element.GetValue( TextAreaColumnPanel.IsMainTextAreaProperty );
		}

		public static void SetIsMainTextArea( UIElement element, bool isMainTextArea )
		{
			if ( element == null )
			{
				throw new System.ArgumentNullException( "element" );
			}

			element.SetValue( TextAreaColumnPanel.IsMainTextAreaProperty, isMainTextArea );
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void LineDown()
		{
			this.ScrollableElement.LineDown();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void LineLeft()
		{
			this.ScrollableElement.LineLeft();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void LineRight()
		{
			this.ScrollableElement.LineRight();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void LineUp()
		{
			this.ScrollableElement.LineUp();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public Rect MakeVisible( System.Windows.Media.Visual visual, Rect rectangle )
		{
			return this.ScrollableElement.MakeVisible( visual, rectangle );
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void MouseWheelDown()
		{
			this.ScrollableElement.MouseWheelDown();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void MouseWheelLeft()
		{
			this.ScrollableElement.MouseWheelLeft();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void MouseWheelRight()
		{
			this.ScrollableElement.MouseWheelRight();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void MouseWheelUp()
		{
			this.ScrollableElement.MouseWheelUp();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void PageDown()
		{
			this.ScrollableElement.PageDown();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void PageLeft()
		{
			this.ScrollableElement.PageLeft();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void PageRight()
		{
			this.ScrollableElement.PageRight();
		}

		/// <summary>
		/// Relay the request to the scrollable element.
		/// </summary>
		public void PageUp()
		{
			this.ScrollableElement.PageUp();
		}

		/// <summary>
		/// Sets the horizontal offset for the panel; this results in the unscrollable content moving in time with the scrollable content.
		/// </summary>
		public void SetHorizontalOffset( double offset )
		{
			// A negative offset, such as the negative infinity of a scroll to the left end, means 0.
			offset = System.Math.Max( 0.0, offset );
			// Offsets inside the side columns shift only the panel and keep the text area at 0.
			if ( offset < this.NonScrollableWidth && this.NonScrollableWidth != 0 )
			{
				if ( this._horizontalOffset != offset )
				{
					this._horizontalOffset = offset;
					this.InvalidateMeasure();
				}

				this.ScrollableElement.SetHorizontalOffset( 0.0 );
			}
			else
			{
				// Past the columns, the rest goes to the text area and the panel offset pins at
				// their full width.
				this.ScrollableElement.SetHorizontalOffset( offset - this.NonScrollableWidth );
				if ( this._horizontalOffset != this.NonScrollableWidth )
				{
					this._horizontalOffset = this.NonScrollableWidth;
					this.InvalidateMeasure();
				}
			}
		}

		/// <summary>
		/// Passes the vertical offset request to the underlying scrollable element.
		/// </summary>
		public void SetVerticalOffset( double offset )
		{
			this.ScrollableElement.SetVerticalOffset( offset );
		}

		/// <summary>
		/// Arrange the children in the panel.
		/// </summary>
		protected override System.Windows.Size ArrangeOverride( System.Windows.Size arrangeSize )
		{
			// Arrange the unscrollable content first.
			var children = this.InternalChildren;
			double x = 0.0;
			for ( int index = 0; index < children.Count; ++index )
			{
				var child = children[index];
				if ( child != this.ScrollableElement )
				{
					// Side columns get unlimited width so DesiredSize is their natural width.
					child.Measure( new System.Windows.Size( System.Double.PositiveInfinity, arrangeSize.Height ) );
					var childFrameworkElement = (FrameworkElement)child;
					var childRect = new Rect( x - _horizontalOffset,
						0,
						childFrameworkElement.DesiredSize.Width,
						arrangeSize.Height );
					x += childFrameworkElement.DesiredSize.Width;
					child.Arrange( childRect );
				}
			}

			// Now, arrange the scrollable content.
			if ( this.ScrollableElement != null )
			{
				// The text area is placed after the columns, shifted left by the same offset.
				var rect = new Rect( new Point( x - _horizontalOffset, 0.0 ), arrangeSize );
				((UIElement)this.ScrollableElement).Arrange( rect );
			}

			return arrangeSize;
		}

		/// <summary>
		/// Measure what the layout size of the panel should be.
		/// </summary>
		protected override System.Windows.Size MeasureOverride( System.Windows.Size constraint )
		{
			// Inside an unbounded container the panel returns an empty size.
			if ( ( constraint.Width == double.PositiveInfinity ) ||
				 ( constraint.Height == double.PositiveInfinity ) )
			{
				// disallow infinity scroll window:
				return System.Windows.Size.Empty;
			}

			((UIElement)this.ScrollableElement).Measure( constraint );

			// On a viewport change the offset is clamped so it never exceeds extent minus
			// viewport.
			if ( this._lastViewport != constraint && this.ExtentWidth - constraint.Width < this._horizontalOffset )
			{
				this._horizontalOffset = System.Math.Max( 0, this.ExtentWidth - constraint.Width );
				this.InvalidateArrange();
			}

			this._lastViewport = constraint;
			return constraint;
		}
	}
}
