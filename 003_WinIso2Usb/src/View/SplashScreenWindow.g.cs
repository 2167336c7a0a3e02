#pragma warning disable 1591

namespace WinIso2Usb.View {
    
    
    /// <summary>
    /// SplashScreenWindow
    /// </summary>
    public partial class SplashScreenWindow : Torritix.Clarity.Controls.Torritix_Window, System.Windows.Markup.IComponentConnector {
        
        public static readonly System.Windows.DependencyProperty ScaleValueProperty = System.Windows.DependencyProperty.Register("ScaleValue", typeof(double), typeof(SplashScreenWindow), new System.Windows.UIPropertyMetadata(1d, new System.Windows.PropertyChangedCallback(OnScaleValueChanged), new System.Windows.CoerceValueCallback(OnCoerceScaleValue)));
        
        private System.Timers.Timer aTimer;
        
        public SplashScreenWindow() {
            InitializeComponent();
        }
        
        private void Torritix_Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += ATimer_Elapsed;
            aTimer.Interval = 1000d;
            aTimer.Start();
        }
        
        private void ATimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            aTimer.Stop();
        }
        
        private static object OnCoerceScaleValue(System.Windows.DependencyObject o, object value) {
            SplashScreenWindow window = o as SplashScreenWindow;
            if (window != null && value != null) {
                return window.OnCoerceScaleValue((double)value);
            }
            return value;
        }
        
        private static void OnScaleValueChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e) {
            SplashScreenWindow window = o as SplashScreenWindow;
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
            double yScale = ActualHeight / 423d;
            double scale = System.Math.Min(ActualWidth / 560d, yScale);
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
