#pragma warning disable 1591

namespace WinIso2Usb.View {
    
    
    /// <summary>
    /// QRCodeContent
    /// </summary>
    public partial class QRCodeContent : Torritix.Clarity.Controls.Torritix_Window, System.Windows.Markup.IComponentConnector {
        
        public static readonly System.Windows.DependencyProperty ScaleValueProperty = System.Windows.DependencyProperty.Register("ScaleValue", typeof(double), typeof(QRCodeContent), new System.Windows.UIPropertyMetadata(1d, new System.Windows.PropertyChangedCallback(OnScaleValueChanged), new System.Windows.CoerceValueCallback(OnCoerceScaleValue)));
        
        public QRCodeContent() {
            InitializeComponent();
        }
        
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        
        private static object OnCoerceScaleValue(System.Windows.DependencyObject o, object value) {
            QRCodeContent window = o as QRCodeContent;
            if (window != null && value != null) {
                return window.OnCoerceScaleValue((double)value);
            }
            return value;
        }
        
        private static void OnScaleValueChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e) {
            QRCodeContent window = o as QRCodeContent;
            if (window != null && e.OldValue != null && e.NewValue != null) {
                window.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        
        protected virtual double OnCoerceScaleValue(double value) {
            if (double.IsNaN(value)) {
                return 1d;
            }
            value = System.Math.Max(0.1, value);
            return value;
        }
        
        protected virtual void OnScaleValueChanged(double oldValue, double newValue) {
        }
        
        public double ScaleValue {
            get {
                return (double)GetValue(ScaleValueProperty);
            }
            set {
                SetValue(ScaleValueProperty, value);
            }
        }
        
        private void CalculateScale() {
            double yScale = ActualHeight / 490d;
            double scale = System.Math.Min(ActualWidth / 600d, yScale);
            ScaleValue = (double)OnCoerceScaleValue(ParentWindow, scale);
        }
        
        private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            CalculateScale();
            if (WindowState == System.Windows.WindowState.Maximized) {
                WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}

#pragma warning restore 1591
