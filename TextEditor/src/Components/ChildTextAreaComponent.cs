/*
 * Hosts a ConsoleTextArea inside a Border, giving it its own TextServices while borrowing the
 * render properties and zoom of the enclosing ConsoleTextControl, whose services are read through
 * ConsoleTextControl.TextServicesProperty on this element. The dependency properties for model,
 * selection and width are pushed into the child's services only once EndInit has set
 * m_textAreaInitialized; before that the Update methods do nothing. Vertical scrolling is linked
 * both ways: parent scroll is copied into the child with X reset to 0, and child scroll is pushed
 * to the parent when its Y differs. Selection changes in the child flow back into TextSelection
 * and out through OnSelectionChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Visual;

namespace TextEditor.Components
{
	public class ChildTextAreaComponent : Border
	{
		/// <summary>
		/// The child's own services, separate from the parent's, so the child keeps its own
		/// ViewState, TextEditingState and text model.
		/// </summary>
		TextServices m_textServices;
		ConsoleTextArea m_textArea;
		/// <summary>
		/// Only written by UpdateZoomAndWidth, from the same value assigned to Width.
		/// </summary>
		double m_desiredWidth;
		/// <summary>
		/// Set in EndInit; UpdateChildTextModel, UpdateTextSelection and UpdateZoomAndWidth return
		/// without effect while it is false.
		/// </summary>
		bool m_textAreaInitialized;

		//
		//     Dependency Properties
		// 
		public static readonly DependencyProperty ChildTextModelProperty =
			DependencyProperty.Register("ChildTextModel", typeof(ITextModel), typeof(ChildTextAreaComponent), 
				new FrameworkPropertyMetadata(OnChildTextModelChanged));

		public static readonly DependencyProperty WidthInCharactersProperty =
			DependencyProperty.Register("WidthInCharacters", typeof(double), typeof(ChildTextAreaComponent), 
				new FrameworkPropertyMetadata(OnWidthInCharactersChanged));

		public static readonly DependencyProperty TextSelectionProperty =
			DependencyProperty.Register("TextSelection", typeof(TextRange), typeof(ChildTextAreaComponent), 
				new FrameworkPropertyMetadata(OnTextSelectionChanged));

		/// <summary>
		/// Defaults to true, so the text pattern is on unless turned off.
		/// </summary>
		public static readonly DependencyProperty EnableTextPatternProperty =
			DependencyProperty.Register("EnableTextPattern", typeof(Boolean), typeof(ChildTextAreaComponent), 
				new FrameworkPropertyMetadata(true, OnEnableTextPatternChanged));

		public ChildTextAreaComponent()
		{
			m_textArea = new ConsoleTextArea();
			m_textServices = new TextServices();
			// Giving the area our services rather than the parent's keeps its scroll, zoom and
			// selection independent until the handlers below link them.
			m_textArea.SetValue(ConsoleTextControl.TextServicesProperty, m_textServices);

			m_textServices.RegisterEventHandler<TextEditor.Events.SelectionChangedEventArgs>(OnTextAreaSelectionChanged);
			m_textServices.RegisterEventHandler<ScrollPositionChangedEventArgs>(OnScrollPositionChanged);
			Child = m_textArea;
		}

		//
		//   External API
		//

		public event EventHandler<TextEditor.Events.SelectionChangedEventArgs> OnSelectionChanged;

		public ITextModel ChildTextModel
		{
			get { return (ITextModel)GetValue(ChildTextModelProperty); }
			set { SetValue(ChildTextModelProperty, value); }
		}

		/// <summary>
		/// Width in terms of characters.  Width will be set to this amount * the character width of the ' ' character,
		/// adjusted by the current zoom.
		/// </summary>
		public double WidthInCharacters
		{
			get { return (double)GetValue(WidthInCharactersProperty); }
			set { SetValue(WidthInCharactersProperty, value); }
		}

		public TextRange TextSelection
		{
			get { return (TextRange)GetValue(TextSelectionProperty); }
			set { SetValue(TextSelectionProperty, value); }
		}

		/// <summary>
		/// A property to control whether or not the ConsoleTextArea supports the Text UIAutomation pattern
		/// or not.  If set to false, the user will be able to select and copy text from the window, as it is
		/// considered editable, but cannot read or manipulate the text via any Text pattern interface.
		/// </summary>
		public bool EnableTextPattern
		{
			get { return (bool)GetValue(EnableTextPatternProperty); }
			set { SetValue(EnableTextPatternProperty, value); }
		}

		public ConsoleTextArea ChildTextAreaComponentTextArea
		{
			get { return m_textArea; }
			private set { m_textArea = value; }
		}


		//
		//   Internal API
		//  

		private TextServices ParentTextServices
		{
			get { return (TextServices)GetValue(ConsoleTextControl.TextServicesProperty); }
		}

		/// <summary>
		/// Throws unless a parent TextServices is reachable; the parent's TextRenderProperties are
		/// shared before the area is initialized so they are in place during its initialization.
		/// </summary>
		public override void EndInit()
		{
			if (ParentTextServices == null)
				throw new InvalidOperationException("ChildTextAreaComponent is only supported inside a ConsoleTextControl");

			ParentTextServices.RegisterEventHandler<ScrollPositionChangedEventArgs>(OnParentScrollPositionChanged);
			ParentTextServices.RegisterEventHandler<ZoomChangedEventArgs>(OnParentZoomChanged);
			ParentTextServices.RegisterEventHandler<FontInfoChangedEventArgs>(OnParentFontInfoChanged);

			m_textServices.SetService(ParentTextServices.GetService<TextRenderProperties>());

			m_textArea.BeginInit();
			m_textArea.EndInit();

			// Must be set before the Update calls below, which otherwise return early and leave
			// the child without its model, selection and width.
			m_textAreaInitialized = true;
			UpdateChildTextModel();
			UpdateTextSelection();
			// A property left at its default true never raises its changed callback, so its value
			// is copied here explicitly.
			m_textArea.EnableTextPattern = EnableTextPattern;
			UpdateZoomAndWidth();
			
			base.EndInit();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new ConsoleTextAreaAutomationPeer(m_textArea, m_textServices);
		}

		private static void OnChildTextModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ChildTextAreaComponent).UpdateChildTextModel();
		}

		private static void OnWidthInCharactersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ChildTextAreaComponent).UpdateZoomAndWidth();
		}

		private static void OnTextSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ChildTextAreaComponent).UpdateTextSelection();
		}

		private static void OnEnableTextPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var childTextAreaComponent = d as ChildTextAreaComponent;
			childTextAreaComponent.m_textArea.EnableTextPattern = childTextAreaComponent.EnableTextPattern;
		}

		/// <summary>
		/// Scrolls a child <see cref="ConsoleTextArea"/> whose scrolling is independent of its parent.
		/// </summary>
		private void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
		{
			Point parentScrollPosition = ParentTextServices.GetService<ViewState>().ScrollPosition;
			Point scrollPosition = e.ScrollPosition;

			// Skips the call when the parent already sits at this Y.
			if (parentScrollPosition.Y != scrollPosition.Y)
			{
				ParentTextServices.GetService<ViewState>().SetVerticalScroll(scrollPosition.Y);
			}
		}

		/// <summary>
		/// Scrolls a child <see cref="ConsoleTextArea"/> whose scrolling is dependent on its parent.
		/// </summary>
		private void OnParentScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
		{
			Point parentScrollPosition = e.ScrollPosition;
			// X is forced to 0, so only the vertical position follows the parent; the child's
			// horizontal scroll is reset on every parent scroll.
			Point scrollPosition = new Point(0.0, parentScrollPosition.Y);
			m_textServices.GetService<ViewState>().ScrollPosition = scrollPosition;
		}

		private void OnTextAreaSelectionChanged(object sender, TextEditor.Events.SelectionChangedEventArgs e)
		{
			// Setting the property runs UpdateTextSelection, which writes the same range back to
			// the editing state.
			this.TextSelection = m_textServices.GetService<TextEditingState>().Selection;
			OnSelectionChanged?.Invoke(this, e);
		}

		private void OnParentZoomChanged(object sender, ZoomChangedEventArgs e)
		{
			UpdateZoomAndWidth();
		}

		private void OnParentFontInfoChanged(object sender, FontInfoChangedEventArgs e)
		{
			UpdateZoomAndWidth();
		}

		private void UpdateZoomAndWidth()
		{
			if (!m_textAreaInitialized)
				return;

			// The zoom is copied from the parent even when WidthInCharacters is 0.
			var zoom = ParentTextServices.GetService<ViewState>().Zoom;
			m_textServices.GetService<ViewState>().Zoom = zoom;

			// At 0, its default, Width is left as it is.
			if (WidthInCharacters != 0)
			{
				var charsWidth = m_textServices.GetService<TextRenderProperties>().FontInfo.GetCharacterWidthForStyle(StyleFlags.None, ' ');
				// For example, 80 characters with a space width of 7 at zoom 1.5 gives 80 * 7 *
				// 1.5 + 1 = 841.
				m_desiredWidth = WidthInCharacters * charsWidth * zoom + 1.0;

				Width = m_desiredWidth;
			}
		}

		private void UpdateChildTextModel()
		{
			// Before EndInit the model sits only in the property; EndInit copies it in.
			if (m_textAreaInitialized)
			m_textServices.GetService<TextModelService>().TextModel = this.ChildTextModel;
		}

		private void UpdateTextSelection()
		{
			if (m_textAreaInitialized)
				m_textServices.GetService<TextEditingState>().Selection = this.TextSelection;
		}
	}
}
