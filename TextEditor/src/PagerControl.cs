using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TextEditor;

/// <summary>
/// This is a Tabcontrol with limited functionalities. It displays controls back to back and 
/// allows moving forward and backward, and gets some hinting.
/// It is intended to provide a panel of controls that can be treated like a sequence.
/// </summary>
public partial class PagerControl : TabControl, INotifyPropertyChanged
{
    /// <summary>
    /// Both move commands are built here and subscribe to this control's SelectionChanged, so they
    /// live as long as the pager does.
    /// </summary>
    public PagerControl()
    {
        InitializeComponent();

        MoveNextCommand = new MoveCommand(this, true);
        MovePreviousCommand = new MoveCommand(this, false);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets a value indicating the next command.
    /// </summary>
    public ICommand MoveNextCommand { get; }

    /// <summary>
    /// Gets a value indicating the previous command.
    /// </summary>
    public ICommand MovePreviousCommand { get; }
    /// <summary>
    /// The visibility of the information bar
    /// </summary>
    public Visibility TitleVisibility
    {
        get
        {
            if (Items.Count <= 1)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }
    /// <summary>
    /// The visibility of the navigation buttons
    /// </summary>
    public Visibility ButtonVisibility
    {
        get
        {
            if (Items.Count <= 1)
            {
                // Hidden rather than Collapsed keeps the buttons' space, so the layout does not
                // shift when a second page appears.
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    }

    public string PageTitle
    {
        get
        {
            // SelectedIndex 0 of 3 items shows "1 of 3". With nothing selected SelectedIndex is
            // -1, so it shows "0 of N".
            return $"{SelectedIndex + 1} of {Items.Count}";
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        // Only PageTitle is announced here. TitleVisibility and ButtonVisibility are not raised
        // again when the item count changes.
        OnPropertyChanged(nameof(PageTitle));
    }

    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }


    /// <summary>
    /// A concrete implementation of ICommand that moves the pager selection forward or backward
    /// </summary>
    sealed class MoveCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        private readonly PagerControl m_pagerControl;
        private readonly bool m_isForward;

        public MoveCommand(PagerControl control, bool forward)
        {
            m_isForward = forward;
            m_pagerControl = control;
            // Raising CanExecuteChanged on every selection change makes bound buttons re-query, so
            // they disable at the first and last page.
            m_pagerControl.SelectionChanged += (s, e) => { CanExecuteChanged?.Invoke(this, EventArgs.Empty); };
        }

        public bool CanExecute(object parameter)
        {
            if (m_isForward)
            {
                // Forward is allowed only while a later item exists. On an empty pager, -1 < -1 is
                // false, so it stays disabled.
                return (m_pagerControl.SelectedIndex < m_pagerControl.Items.Count - 1);
            }
            else
            {
                return (m_pagerControl.SelectedIndex > 0);
            }
        }

        public void Execute(object parameter)
        {
            // Guards direct calls that skip the CanExecute query, which keeps SelectedIndex inside
            // 0..Count-1.
            if (!CanExecute(parameter))
            {
                return;
            }

            if (m_isForward)
            {
                m_pagerControl.SelectedIndex = m_pagerControl.SelectedIndex + 1;
            }
            else
            {
                m_pagerControl.SelectedIndex = m_pagerControl.SelectedIndex - 1;
            }
        }
    }
}
