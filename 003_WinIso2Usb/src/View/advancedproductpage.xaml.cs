/*
 * Code-behind for a WPF wizard page where the user either picks a local ISO file or chooses a
 * download source ("this computer" or "another computer", with an input box and a search button).
 * Focus and click handlers keep the matching toggle button checked and call ChangePanel, so the
 * active panel's controls come first in tab order. Input, paste and text-change handlers limit
 * what the input box accepts. The KeyDown handlers override Tab, Shift+Tab and the arrow keys so
 * focus moves between the two panels, the Next and Cancel buttons and control_OSRIModeControl,
 * based on the controls' current IsChecked, IsFocused, IsEnabled and IsVisible states.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using utilities;
using System.Text.RegularExpressions;
using WinIso2Usb.ViewModels;
using System.Threading;
using System.Windows.Threading;
using static utilities.UIHelper;
using static utilities.Utils;

namespace WinIso2Usb.View
{
    /// <summary>
    /// Interaction logic for AdvancedProductPage.xaml
    /// </summary>
    public partial class AdvancedProductPage : OSRIStepBasePage
    {
        public AdvancedProductPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chooses the right-to-left file dialog when the current UI culture is RTL. An empty
        /// result (dialog cancelled) leaves the path box and toggle state unchanged; otherwise the
        /// chosen path is shown and the upload toggle becomes checked.
        /// </summary>
        private void BtnSelectImage_Click(object sender, RoutedEventArgs e)
        {
            String filter = "ISO Images (.iso)|*.iso";
            String fileName = String.Empty;

            if (utilities.Utils.IsRightToLeft(System.Threading.Thread.CurrentThread.CurrentUICulture))
            {
                fileName = FilePicker.OpenFormFileDialogWithRTL(filter, null);
            }
            else
            {
                fileName = FilePicker.OpenSingleFileDialog(filter, null);
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                txtImageName.Text = fileName;
                tbtnUploadImage.IsChecked = true;
            }
        }

        /// <summary>
        /// Focusing the download toggle reorders tab indices so the download panel comes first,
        /// then checks the toggle.
        /// </summary>
        private void TbtnDownloadImage_GotFocus(object sender, RoutedEventArgs e)
        {
            ChangePanel(1);
            tbtnDownloadImage.IsChecked = true;
        }

        private void BtnSelectImage_GotFocus(object sender, RoutedEventArgs e)
        {
            btnSelectImage.Focus();
        }

        /// <summary>
        /// Mirror of the download handler: checks the upload toggle and moves the upload panel's
        /// controls to tab indices 1 to 3.
        /// </summary>
        private void TbtnUploadImage_GotFocus(object sender, RoutedEventArgs e)
        {
            tbtnUploadImage.IsChecked = true;
            ChangePanel(0);   
        }

        /// <summary>
        /// Giving focus to the path box counts as choosing the upload option, so the upload toggle
        /// is checked.
        /// </summary>
        private void TxtImageName_GotFocus(object sender, RoutedEventArgs e)
        {
            tbtnUploadImage.IsChecked = true;
            txtImageName.Focus();
        }

        /// <summary>
        /// The null-conditional call skips Reset when DataContext is not a ProductPageViewModel;
        /// the flow direction is updated either way.
        /// </summary>
        private void AdvancedProductPage_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ProductPageViewModel)?.Reset();
            UIHelper.UpdateLayoutFlowDirection(_AdvancedProductPage);
        }

        /// <summary>
        /// The two tooltips open on mouse enter or keyboard focus and close on mouse leave or lost
        /// focus, so the same tooltip is reachable without a mouse.
        /// </summary>
        private void TooltipAdvancedProductOtherCompeterImage_MouseEnter(object sender, MouseEventArgs e)
        {
            propOtherTooltip.IsOpen = true;
        }

        private void TooltipAdvancedProductOtherCompeterImage_MouseLeave(object sender, MouseEventArgs e)
        {
            propOtherTooltip.IsOpen = false;
        }

        private void TooltipAdvancedProductUploadImageImage_MouseEnter(object sender, MouseEventArgs e)
        {
            propUploadTooltip.IsOpen = true;
        }

        private void TooltipAdvancedProductUploadImageImage_MouseLeave(object sender, MouseEventArgs e)
        {
            propUploadTooltip.IsOpen = false;
        }

        /// <summary>
        /// Validates each typed chunk against the length the box would have after insertion: the
        /// current length, minus any selected text that will be replaced, plus one. Example:
        /// "ABC1234" with nothing selected gives 7 - 0 + 1 = 8, so only a digit is accepted.
        /// Setting Handled to true drops the input.
        /// </summary>
        private void ST_InputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null && e != null)
            {
                e.Handled = !IsTextAllowed(e.Text, GetTextLength(textbox.Text) - textbox.SelectionLength + 1);
            }
        }



        /// <summary>
        /// Checks only the text passed in, not the whole box. Empty or null text is allowed. At
        /// resulting lengths up to 7 the text must be letters or digits; from 8 to 11 it must be
        /// digits only; above 11 it is always rejected.
        /// </summary>
        private static bool IsTextAllowed(String text, int length)
        {
            if (!string.IsNullOrEmpty(text))
            {
                if (length <= 7)
                {
                    Regex regex = new Regex("^[a-zA-Z0-9]+$");
                    return regex.IsMatch(text);
                }
                else if (length <= 11)
                {
                    Regex regex = new Regex("^[0-9]+$");
                    return regex.IsMatch(text);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Strips every space from pasted text before validating it, and rejects any paste that is
        /// not string data. Example: empty box, paste "AB 12" becomes "AB12" with length 4, which
        /// passes the alphanumeric rule.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var textbox = sender as TextBox;
                var text = (string)e.DataObject.GetData(typeof(string));
                text = new string(text.Where(c => c != ' ').ToArray()); // trim all space if exist

                // Resulting length is the current length, minus the selection being replaced, plus
                // the cleaned paste length.
                int length = GetTextLength(textbox.Text) - textbox.SelectionLength + text.Length;
                if (!IsTextAllowed(text, length))
                {
                    e.CancelCommand();
                    return;
                }

                // The data object is replaced so the cleaned text without spaces is what gets
                // inserted, not the original clipboard text.
                DataObject dataObject = new DataObject();
                dataObject.SetData(DataFormats.UnicodeText, text);
                e.DataObject = dataObject;
                ((ProductPageViewModel)this.DataContext).InputMaxLength = length <= 7 ? 7 : 11;
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// Trailing spaces are trimmed immediately and the caret is moved to the end, because
        /// setting Text would otherwise leave the caret at its old index.
        /// </summary>
        private void ST_InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox.Text.EndsWith(" "))
            {
                e.Handled = true;
                textBox.Text = textBox.Text.Trim();
                textBox.CaretIndex = textBox.Text.Length;
            }
            else
            {
                // Otherwise the whole current text is checked against the rule for its full
                // length. If it fails, Undo is queued on the dispatcher at Input priority instead
                // of being called inside this TextChanged handler.
                if (!IsTextAllowed(textBox.Text, GetTextLength(textBox.Text)))
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => textBox.Undo()));
                }
            }
        }

        /// <summary>
        /// Null-safe length: returns 0 for null or empty text so callers can subtract the selection
        /// length without a null check.
        /// </summary>
        private int GetTextLength(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text.Length;
            }
            else
            {
                return 0;
            }
        }

        private void TooltipAdvancedProductUploadImageImage_GotFocus(object sender, RoutedEventArgs e)
        {
            propUploadTooltip.IsOpen = true;
        }

        private void TooltipAdvancedProductUploadImageImage_LostFocus(object sender, RoutedEventArgs e)
        {
            propUploadTooltip.IsOpen = false;
        }

        private void TooltipAdvancedProductOtherCompeterImage_GotFocus(object sender, RoutedEventArgs e)
        {
            propOtherTooltip.IsOpen = true;
        }

        private void TooltipAdvancedProductOtherCompeterImage_LostFocus(object sender, RoutedEventArgs e)
        {
            propOtherTooltip.IsOpen = false;
        }

        /// <summary>
        /// Focus target when Tab leaves a panel: Next if enabled, else Cancel if enabled, else the
        /// mode control. That control is used even when both buttons are disabled.
        /// </summary>
        private void BreakOut()
        {
            if (Btn_Next.IsEnabled)
            {
                Btn_Next.Focus();
            }
            else if (Btn_Cancel.IsEnabled)
            {
                Btn_Cancel.Focus();
            }
            else
            {
                control_OSRIModeControl.Focus();
            }
        }

        /// <summary>
        /// Value 0 gives the upload panel indices 1 to 3 and the download panel 4 to 9. Value 1
        /// gives the download panel 1 to 6 and the upload panel 7 to 9. Any other value leaves the
        /// tab order unchanged.
        /// </summary>
        private void ChangePanel(int changeLR)
        {
            // move up
            if (changeLR == 0)
            {
                tbtnUploadImage.TabIndex = 1;
                TooltipAdvancedProductUploadImageImage.TabIndex = 2;
                btnSelectImage.TabIndex = 3;

                tbtnDownloadImage.TabIndex = 4;
                rbThisComputer.TabIndex = 5;
                rbAnotherComputer.TabIndex = 6;
                TooltipAdvancedProductOtherCompeterImage.TabIndex = 7;
                ST_InputBox.TabIndex = 8;
                btnSearchST.TabIndex = 9;
            }
            // move down
            else if (changeLR == 1)
            {
                tbtnUploadImage.TabIndex = 7;
                TooltipAdvancedProductUploadImageImage.TabIndex = 8;
                btnSelectImage.TabIndex = 9;

                tbtnDownloadImage.TabIndex = 1;
                rbThisComputer.TabIndex = 2;
                rbAnotherComputer.TabIndex = 3;
                TooltipAdvancedProductOtherCompeterImage.TabIndex = 4;
                ST_InputBox.TabIndex = 5;
                btnSearchST.TabIndex = 6;
            }
        }

        private void TbtnDownloadImage_KeyDown(object sender, KeyEventArgs e)
        {
            // Treated as Shift+Tab when the Tab key state matches the event's key state and Shift
            // is the only modifier. Shift+Tab from rbThisComputer returns to the download toggle.
            if (Keyboard.GetKeyStates(Key.Tab) == e.KeyStates && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (rbThisComputer.IsFocused)
                {
                    tbtnDownloadImage.Focus();
                    e.Handled = true;
                }
            }
            else
            {
                // -------------------------------------------------------
                // OPTII-2597: Input Rule at "This PC" input box.
                // Goto "Next/Cancel" if key tab focus...including if "Next/Cancel" 
                // is disabled.
                // -------------------------------------------------------
                if (e.Key == Key.Tab && !((!ST_InputBox.IsFocused || btnSearchST.IsEnabled) && (rbAnotherComputer.IsChecked != false || !rbAnotherComputer.IsFocused)
                    && !(rbAnotherComputer.IsChecked == true && control_ComputerInfomation.IsVisible && !tbtnDownloadImage.IsFocused && !rbThisComputer.IsFocused) && !btnSearchST.IsFocused
                    && (!ST_InputBox.IsFocused || btnSearchST.IsEnabled)))
                {
                    BreakOut();
                    e.Handled = true;
                }

                // Left or Right switches to the upload option, moving focus to its toggle and
                // checking it.
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    tbtnUploadImage.Focus();
                    tbtnUploadImage.IsChecked = true;
                    e.Handled = true;
                }

                // Up moves between the two radio buttons. If "another computer" is checked but not
                // focused, it takes focus first; from rbThisComputer focus goes to
                // rbAnotherComputer; any other case lands on rbThisComputer.
                if (e.Key == Key.Up)
                {
                    if (rbAnotherComputer.IsChecked == true && !rbAnotherComputer.IsFocused)
                    {
                        rbAnotherComputer.Focus();
                        e.Handled = true;
                    }
                    else if (rbThisComputer.IsFocused)
                    {
                        rbAnotherComputer.Focus();
                        e.Handled = true;
                    }
                    else
                    {
                        rbThisComputer.Focus();
                        e.Handled = true;
                    }
                }

                // Down uses the same two radio buttons. When "another computer" is checked, focus
                // goes to rbThisComputer unless it is already there, in which case it moves to
                // rbAnotherComputer.
                if (e.Key == Key.Down)
                {
                    if (rbAnotherComputer.IsChecked == true && !rbThisComputer.IsFocused)
                    {
                        rbThisComputer.Focus();
                        e.Handled = true;
                    }
                    else if (rbThisComputer.IsFocused)
                    {
                        rbAnotherComputer.Focus();
                        e.Handled = true;
                    }
                    else
                    {
                        rbThisComputer.Focus();
                        e.Handled = true;
                    }
                }
            }
        }

        private void TbtnUploadImage_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab walks back inside the upload panel: select button to tooltip, then tooltip
            // to toggle. From the toggle itself the event is left to default handling.
            if (Keyboard.GetKeyStates(Key.Tab) == e.KeyStates && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (btnSelectImage.IsFocused)
                {
                    TooltipAdvancedProductUploadImageImage.Focus();
                    e.Handled = true;
                }
                else if (TooltipAdvancedProductUploadImageImage.IsFocused)
                {
                    tbtnUploadImage.Focus();
                    e.Handled = true;
                }
            }
            else
            {
                // Tab from the select button, the last upload control, leaves the panel through
                // BreakOut.
                if (e.Key == Key.Tab && btnSelectImage.IsFocused)
                {
                    BreakOut();
                    e.Handled = true;
                }

                // Up and Down move along toggle, tooltip and select button. Up on the toggle and
                // Up on the tooltip are swallowed so focus stays put. Down from the toggle goes to
                // the tooltip, and Down from the tooltip goes to the button.
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    if (tbtnUploadImage.IsFocused && e.Key == Key.Up)
                    {
                        e.Handled = true;
                    }
                    else if (tbtnUploadImage.IsFocused && e.Key == Key.Down)
                    {
                        TooltipAdvancedProductUploadImageImage.Focus();
                        e.Handled = true;
                    }
                    else if (TooltipAdvancedProductUploadImageImage.IsFocused)
                    {
                        if (e.Key == Key.Up)
                        {
                            e.Handled = true;
                        }
                        else
                        {
                            btnSelectImage.Focus();
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (e.Key == Key.Down)
                        {
                            btnSelectImage.Focus();
                            e.Handled = true;
                        }
                        else
                        {
                            TooltipAdvancedProductUploadImageImage.Focus();
                            e.Handled = true;
                        }
                    }
                }

                // Left or Right switches to the download option, focusing and checking its toggle.
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    tbtnDownloadImage.Focus();
                    tbtnDownloadImage.IsChecked = true;
                    e.Handled = true;
                }
            }
        }

        private void Btn_Next_Cancle_switch_control_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.GetKeyStates(Key.Tab) == e.KeyStates && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // -------------------------------------------------------
                // OPTII-2597: Input Rule.
                // Got to "Next/Cancel" control if shift key tab back and focus
                // is at OSRIModeControl.
                // Or hit shift tab key at Cancel button.
                // One more condition is shift key + tab at Next button we don't
                // catch.
                // To "THIS Computer" control if shift key + tab AND target input
                // control is "THIS Computer".
                // -------------------------------------------------------
                if ((control_OSRIModeControl.IsFocused || control_OSRIModeControl.btn_switch.IsFocused) && (Btn_Cancel.IsEnabled || Btn_Next.IsEnabled))
                {
                    if (Btn_Cancel.IsEnabled)
                    {
                        Btn_Cancel.Focus();
                        e.Handled = true;
                    }
                    else if (Btn_Next.IsEnabled)
                    {
                        Btn_Next.Focus();
                        e.Handled = true;
                    }
                }
                else if (Btn_Cancel.IsFocused && Btn_Next.IsEnabled)
                {
                    Btn_Next.Focus();
                    e.Handled = true;
                }
                else
                {
                    // Otherwise Shift+Tab re-enters the checked panel at its last usable control.
                    // On the download panel, with "another computer" checked and the computer-info
                    // control hidden, that is the search button, else the input box if enabled; in
                    // all other cases it is rbAnotherComputer. On the upload panel it is the
                    // select button.
                    if (tbtnDownloadImage.IsChecked == true)
                    {
                        if (btnSearchST.IsEnabled && !control_ComputerInfomation.IsVisible && rbAnotherComputer.IsChecked == true)
                        {
                            btnSearchST.Focus();
                        }
                        else if (ST_InputBox.IsEnabled && !control_ComputerInfomation.IsVisible && rbAnotherComputer.IsChecked == true)
                        {
                            ST_InputBox.Focus();
                        }
                        else
                        {
                            rbAnotherComputer.Focus();
                        }
                        e.Handled = true;
                    }

                    if (tbtnUploadImage.IsChecked == true)
                    {
                        btnSelectImage.Focus();
                        e.Handled = true;
                    }
                }
            }
            else
            {
                // -------------------------------------------------------
                // OPTII-2597: Input block.
                // block the key combined with the other controls, as "Cancel/Next"
                // only focus at the left and right menu...
                // -------------------------------------------------------
                if (e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Up)
                {
                    e.Handled = true;
                }

                // -------------------------------------------------------
                // OPTII-2597: Input Rule.
                // Go to Device "Next/Cancel/OSRI" control if in "Cancel" + tab key.
                // Go to Device "OSRI" control if in "Next" + tab key.
                // -------------------------------------------------------
                if (e.Key == Key.Tab)
                {
                    if (Btn_Cancel.IsFocused)
                    {
                        control_OSRIModeControl.Focus();
                        e.Handled = true;
                    }
                    else if (Btn_Next.IsFocused)
                    {
                        if (Btn_Cancel.IsEnabled)
                        {
                            Btn_Cancel.Focus();
                            e.Handled = true;
                        }
                        else
                        {
                            control_OSRIModeControl.Focus();
                            e.Handled = true;
                        }
                    }
                }
            }
        }
    }
}
