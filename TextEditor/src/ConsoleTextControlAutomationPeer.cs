/*
 * Gives ConsoleTextControl a UI Automation peer that reports it as a Text control and refuses to
 * be built without an owner control.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

using TextEditor.Services;
using TextEditor.Model;
using TextEditor.Control;
using TextEditor.Visual;
using static TextEditor.ConsoleTextControl;
using Color = System.Windows.Media.Color;

namespace TextEditor
{
    /*
        Ref: https://learn.microsoft.com/en-US/dotnet/framework/ui-automation/ui-automation-support-for-text
    */

    public class ConsoleTextControlAutomationPeer : UserControlAutomationPeer
    {
        public ConsoleTextControlAutomationPeer(ConsoleTextControl consoleTextControl) : base(consoleTextControl)
        {
            if (consoleTextControl == null)
            {
                throw new ArgumentNullException("consoleTextControl", @"ConsoleTextControlAutomationPeer ConsoleTextControl owner cannot be null");
            }
        }

        /// <summary>
        /// Clients see the control as Text, the type whose text support the reference above
        /// describes, rather than the user-control default.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Text;
        }
    }
}
