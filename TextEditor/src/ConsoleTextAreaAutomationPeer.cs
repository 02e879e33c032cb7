/*
 * Exposes a ConsoleTextArea to UI Automation as a read-only edit control. The Value pattern is
 * served by this peer itself, reading the whole text from the TextModelService. The Text pattern
 * is served by a TextProvider that is created on first request, and only while the owner's
 * EnableTextPattern flag is set. Selection changes published through TextServices are forwarded to
 * automation clients as text-selection-changed events.
 */
using System;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using TextEditor.Model;
using TextEditor.Services;
using TextEditor.Utils;

namespace TextEditor
{
    internal class ConsoleTextAreaAutomationPeer : UIElementAutomationPeer, IValueProvider
    {
        /// <summary>
        /// Shared with the TextProvider it creates, so both read the same text model and event
        /// system.
        /// </summary>
        private TextServices m_services = null;

        // Cached text provider clas used by uiautomation
        private TextProvider m_textProvider = null;

        public ConsoleTextAreaAutomationPeer(ConsoleTextArea consoleTextArea, TextServices services) : base(consoleTextArea)
        {
            if (consoleTextArea == null)
            {
                throw new ArgumentNullException("consoleTextArea", "ConsoleTextAreaAutomationPeer ConsoleTextArea cannot be null");
            }

            m_services = services;
            // Every selection change reported through the services raises the automation selection
            // event on this peer.
            m_services.RegisterEventHandler<Events.SelectionChangedEventArgs>(OnSelectionChanged);
        }

        #region IValueProvider Members
        /// <summary>
        /// Yields an empty string when the service, its model or the returned text is null, so
        /// clients never receive null.
        /// </summary>
        public string Value => (m_services.GetService<TextModelService>()?.TextModel)?.GetAllText("\r\n") ?? string.Empty;

        public bool IsReadOnly
        {
            // Always read-only
            get { return true; }
        }
        #endregion // IValueProvider Members

        #region Peer overrides
        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.Value:
                    return this;

                case PatternInterface.Text:
                    {
                        // The constructor requires a ConsoleTextArea owner, so this cast yields
                        // that control.
                        var textArea = Owner as ConsoleTextArea;
                        if (textArea.EnableTextPattern)
                        {
                            // Cached so repeated Text pattern queries return the same provider
                            // instance.
                            m_textProvider ??= new TextProvider(this, m_services);
                            return m_textProvider;
                        }
                        else
                        {
                            // With the flag off, clients see no Text pattern and can only use
                            // Value.
                            return null;
                        }
                    }

                default:
                    return null;
            }
        }

        #endregion // Peer overrides

        #region IValueProvider Members
        public void SetValue(string value)
        {
            // Matches IsReadOnly being true: every write attempt through the Value pattern fails.
            throw new InvalidOperationException("Cannot set value for read-only value pattern");
        }
        #endregion // IValueProvider Members

        #region Public methods
        /// <summary>
        /// Get automation provider from automation peer.
        /// </summary>
        internal IRawElementProviderSimple ProviderFromPeer(AutomationPeer peer)
        {
            if (peer == null)
            {
                throw new ArgumentNullException("ConsoleTextAutomationPeer.ProviderFromPeer AutomationPeer cannot be null");
            }

            // Checks for null first, then defers to the base implementation.
            return base.ProviderFromPeer(peer);
        }
        #endregion // Public methods

        #region Private methods  
        protected override string GetClassNameCore()
        {
            return "Text control";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Edit;
        }

        protected override string GetNameCore()
        {
            // The accessible name comes from the Name property of the nearest ConsoleTextControl
            // ancestor, not from the text area itself.
            var consoleTextControl = Owner.FindAncestor<ConsoleTextControl>();
            return consoleTextControl.GetValue(AutomationProperties.NameProperty) as string;
        }

        protected override bool IsContentElementCore()
        {
            return true;
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }

        private void OnSelectionChanged(object sender, Events.SelectionChangedEventArgs e)
        {
            // Lets screen readers follow caret and selection moves in the text.
            RaiseAutomationEvent(AutomationEvents.TextPatternOnTextSelectionChanged);
        }
        #endregion // Private methods   
    }
}
