#pragma warning disable 1591

namespace WinIso2Usb.View {
    
    
    /// <summary>
    /// ProductPage
    /// </summary>
    public partial class ProductPage : WinIso2Usb.View.OSRIStepBasePage, System.Windows.Markup.IComponentConnector {
        
        public ProductPage() {
            InitializeComponent();
        }
        
        private void ProductPage_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            WinIso2Usb.ViewModels.ProductPageViewModel vm = this.DataContext as WinIso2Usb.ViewModels.ProductPageViewModel;
            if (vm != null) {
                vm.Reset();
                if (!vm.IsTorritix) {
                    vm.IsThisComputerServiceTagValid = false;
                    string message = WinIso2Usb.Resx.Resources.STR_OTHER_DEVICE_TOOLTIP_ST;
                    WinIso2Usb.Helpers.DialogService.Instance.ShowPopupLayer(message, WinIso2Usb.ViewModels.PopupLayerViewModel.MessageBoxUIIcon.Info, WinIso2Usb.ViewModels.PopupLayerViewModel.MessageBoxUIButton.OK, null, 0);
                    vm.RaisePropertyChanged(() => vm.OtherComputerIcon);
                } else {
                    vm.RaisePropertyChanged(() => vm.ThisComputerIcon);
                    vm.RaisePropertyChanged(() => vm.OtherComputerIcon);
                    vm.InitThisComputerInfo();
                }
            }
            utilities.UIHelper.UpdateLayoutFlowDirection(_ProductPage);
        }
        
        private void ST_InputBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null && e != null) {
                e.Handled = !IsTextAllowed(e.Text, GetTextLength(textBox.Text) - textBox.SelectionLength + 1);
            }
        }
        
        private static bool IsTextAllowed(string text, int length) {
            if (string.IsNullOrEmpty(text)) {
                return true;
            }
            if (length <= 7) {
                System.Text.RegularExpressions.Regex serviceTagRegex = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]+$");
                return serviceTagRegex.IsMatch(text);
            }
            if (length <= 11) {
                System.Text.RegularExpressions.Regex digitsRegex = new System.Text.RegularExpressions.Regex("^[0-9]+$");
                return digitsRegex.IsMatch(text);
            }
            return false;
        }
        
        private void TextBoxPasting(object sender, System.Windows.DataObjectPastingEventArgs e) {
            if (!e.DataObject.GetDataPresent(typeof(string))) {
                e.CancelCommand();
                return;
            }
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            string pasted = (string)e.DataObject.GetData(typeof(string));
            pasted = new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(pasted, c => c != ' ')));
            int newLength = GetTextLength(textBox.Text) - textBox.SelectionLength + pasted.Length;
            if (!IsTextAllowed(pasted, newLength)) {
                e.CancelCommand();
                return;
            }
            System.Windows.DataObject dataObject = new System.Windows.DataObject();
            dataObject.SetData(System.Windows.DataFormats.UnicodeText, pasted);
            e.DataObject = dataObject;
            ((WinIso2Usb.ViewModels.ProductPageViewModel)this.DataContext).InputMaxLength = newLength <= 7 ? 7 : 11;
        }
        
        private void ST_InputBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox.Text.EndsWith(" ")) {
                e.Handled = true;
                textBox.Text = textBox.Text.Trim();
                textBox.CaretIndex = textBox.Text.Length;
                return;
            }
            if (!IsTextAllowed(textBox.Text, GetTextLength(textBox.Text))) {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() => textBox.Undo()));
            }
        }
        
        private int GetTextLength(string text) {
            if (string.IsNullOrEmpty(text)) {
                return 0;
            }
            return text.Length;
        }
        
        private void OtherDeviceBox_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            ChangePanel(1);
            OtherDeviceBox.IsChecked = true;
        }
        
        private void TooltipOtherComputerIamge_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            propTooltip.IsOpen = true;
        }
        
        private void TooltipOtherComputerIamge_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            propTooltip.IsOpen = false;
        }
        
        private void ThisDeviceBox_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            ThisDeviceBox.IsChecked = true;
            ChangePanel(0);
        }
        
        private void TooltipOtherComputerIamge_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            propTooltip.IsOpen = true;
        }
        
        private void TooltipOtherComputerIamge_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            propTooltip.IsOpen = false;
        }
        
        private void BreakOut() {
            if (Btn_Next.IsEnabled) {
                Btn_Next.Focus();
                return;
            }
            if (Btn_Cancel.IsEnabled) {
                Btn_Cancel.Focus();
                return;
            }
            control_OSRIModeControl.Focus();
        }
        
        private void ChangePanel(int changeLR) {
            if (changeLR == 0) {
                ThisDeviceBox.TabIndex = 1;
                Btn_Next.TabIndex = 2;
                control_OSRIModeControl.TabIndex = 3;
                return;
            }
            if (changeLR == 1) {
                OtherDeviceBox.TabIndex = 1;
                TooltipOtherComputerIamge.TabIndex = 2;
                ST_InputBox.TabIndex = 3;
                btnSearchST.TabIndex = 4;
                Btn_Next.TabIndex = 5;
                Btn_Cancel.TabIndex = 6;
                control_OSRIModeControl.TabIndex = 7;
                ThisDeviceBox.TabIndex = 8;
            }
        }
        
        private void ThisDeviceBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Tab && ThisDeviceBox.IsFocused) {
                if (e.KeyStates != System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Tab) || System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift) {
                    BreakOut();
                    e.Handled = true;
                }
            }
            if (e.Key == System.Windows.Input.Key.Right) {
                OtherDeviceBox.Focus();
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Left) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Up) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Down) {
                e.Handled = true;
            }
        }
        
        private void OtherDeviceBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Tab && OtherDeviceBox.IsChecked.GetValueOrDefault()) {
                if (e.KeyStates != System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Tab) || System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift) {
                    if ((ST_InputBox.IsFocused && !btnSearchST.IsEnabled) || btnSearchST.IsFocused) {
                        BreakOut();
                        e.Handled = true;
                    }
                }
            }
            if (e.Key == System.Windows.Input.Key.Up) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Down) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Left) {
                ThisDeviceBox.Focus();
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Right) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Escape && ST_InputBox.IsFocused) {
                OtherDeviceBox.Focus();
                e.Handled = true;
            }
        }
        
        private void Btn_Next_Cancle_switch_control_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.KeyStates == System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Tab) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) {
                if (control_OSRIModeControl.IsFocused || control_OSRIModeControl.btn_switch.IsFocused) {
                    if (Btn_Cancel.IsEnabled) {
                        Btn_Cancel.Focus();
                        e.Handled = true;
                        return;
                    }
                    if (Btn_Next.IsEnabled) {
                        Btn_Next.Focus();
                        e.Handled = true;
                        return;
                    }
                }
                if (Btn_Cancel.IsFocused && Btn_Next.IsEnabled) {
                    Btn_Next.Focus();
                    e.Handled = true;
                    return;
                }
                if (ThisDeviceBox.IsChecked.GetValueOrDefault()) {
                    ThisDeviceBox.Focus();
                    e.Handled = true;
                }
                if (OtherDeviceBox.IsChecked.GetValueOrDefault()) {
                    if (ST_InputBox.IsVisible) {
                        ST_InputBox.Focus();
                    } else {
                        OtherDeviceBox.Focus();
                    }
                    e.Handled = true;
                }
                return;
            }
            if (e.Key == System.Windows.Input.Key.Right || e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Up) {
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Tab) {
                if (Btn_Cancel.IsFocused) {
                    control_OSRIModeControl.Focus();
                    e.Handled = true;
                    return;
                }
                if (Btn_Next.IsFocused) {
                    if (Btn_Cancel.IsEnabled) {
                        Btn_Cancel.Focus();
                        e.Handled = true;
                        return;
                    }
                    control_OSRIModeControl.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}

#pragma warning restore 1591
