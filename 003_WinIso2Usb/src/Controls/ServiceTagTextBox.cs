/*
 * Text box for a seven-character alphanumeric tag that also accepts a longer all-digit value.
 * Typed characters and pasted strings are screened by IsTextAllowed before they land, and
 * OnTextChanged then rechecks the whole text and queues an undo when it fails.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.Clarity.Controls;

namespace WinIso2Usb.Controls
{
    public class ServiceTagTextBox : Torritix_TextBox
    {
        public const int SERVICE_TAG_LENGTH = 7;

        static ServiceTagTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceTagTextBox),
                new FrameworkPropertyMetadata(typeof(ServiceTagTextBox)));
        }

        public ServiceTagTextBox()
        {
            this.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(this.TextBoxPasting));
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Only the typed characters are matched, at the length they would produce; with 7
            // characters already present, typing 'X' is blocked but '5' passes, because past the
            // limit the rule switches to digits only.
            e.Handled = !this.IsTextAllowed(e.Text, this.GetTextLength(this.Text) + 1);//Summarize the length of in-put character to current text length
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Assigning Text re-enters this handler, which then finds no trailing space.
            if (Text.EndsWith(" "))
            {
                e.Handled = true;
                Text = this.Text.TrimEnd();
                CaretIndex = this.Text.Length;
            }
            else if (!this.IsTextAllowed(this.Text, this.GetTextLength(this.Text)))
            {
                // The whole text must pass: 'ABC1234' plus '5' gives 8 characters that include
                // letters, which fails the digits-only rule, so the queued undo reverts that edit.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    this.Undo();
                }));
            }
        }

        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e) { 
            // Check if Copied content is into text format, or escape it
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // Read the text in pasted content
                String text = (String)e.DataObject.GetData(typeof(string));

                // Validate the pasted content and its existing text if it's a valid format
                if (!IsTextAllowed(text, GetTextLength(text)))
                {                   
                    // The pasted string is judged on its own length; the combined result is
                    // checked again in OnTextChanged.
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private int GetTextLength(string text)
        {
            if (!string.IsNullOrEmpty(text))
                return text.Length;

            return 0;
        }

        private bool IsTextAllowed(string text, int length)
        {
            // Allow only Number and alphabets (uper & lower)
            if (!string.IsNullOrEmpty(text))
            {
                // Null or empty text passes, so the box can be cleared; up to SERVICE_TAG_LENGTH
                // characters any letters or digits match, and beyond that only digits.
                if (length > SERVICE_TAG_LENGTH)
                {
                    // For Developer guid
                    Regex regex = new Regex("^[0-9]+$");
                    return regex.IsMatch(text);
                }
                else
                {
                    Regex regex = new Regex("^[a-zA-Z0-9]+$");
                    return regex.IsMatch(text);
                }
            }

            return true;
        }
    }
}
