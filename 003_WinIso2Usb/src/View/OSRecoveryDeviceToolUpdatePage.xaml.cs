/*
 * A window that opens a fixed support web page and closes itself when the user clicks a button,
 * swipes left by touch or makes a left mouse gesture. A shared flag lets the swipe and the gesture
 * navigate at most once. It also exposes a ScaleValue dependency property, recomputed on each grid
 * resize, that scales content against a 1000 by 700 layout. Ctrl+Alt key shortcuts call language
 * tools on App.
 */
using Torritix.Clarity.Controls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using WinIso2Usb;

namespace WinIso2Usb.View
{
    /// <summary>
    /// Interaction logic for OSRecoveryUpdateWindow.xaml
    /// </summary>
    public partial class OSRecoveryUpdateWindow : Torritix_Window, IComponentConnector
    {
        /// <summary>
        /// Set on each touch-down and null until the first touch, which is why the move handler
        /// checks it.
        /// </summary>
        protected TouchPoint TouchStart;
        MouseGestures.MouseGestures mouseGestures;
        /// <summary>
        /// Shared by the touch and gesture handlers so that only the first swipe or gesture
        /// navigates; nothing in this class sets it back to false.
        /// </summary>
        bool AlreadySwiped = false;
        public OSRecoveryUpdateWindow()
        {
            InitializeComponent();
            mouseGestures = new MouseGestures.MouseGestures(true);
            
            TouchDown += OSRecoveryUpdateWindow_TouchDown;
            TouchMove += OSRecoveryUpdateWindow_TouchMove;
            mouseGestures.Gesture += MouseGestures_Gesture;
        }

        private void OSRecoveryUpdateWindow_TouchDown(object sender, TouchEventArgs e)
        {
            TouchStart = e.GetTouchPoint(this);
        }

        private void OSRecoveryUpdateWindow_TouchMove(object sender, TouchEventArgs e)
        {
            if(!AlreadySwiped)
            {
                TouchPoint t = e.GetTouchPoint(this);
                if (TouchStart != null)
                {
                    // Fires once the finger is more than 200 units left of where it went down: a
                    // touch down at X=600 fires past X=400. Rightward or vertical moves do
                    // nothing.
                    if (t.Position.X < TouchStart.Position.X - 200)
                    {
                        AlreadySwiped = true;
                        NavigateNextStep();
                    }
                }
            }
            //prevent the mouseGesture detect this as same down...
            e.Handled = true;
        }

        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // The mask keeps only the Ctrl and Alt bits, so both keys must be held; Shift may also
            // be held without blocking the shortcut.
            if (e.Key == Key.I && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Alt)))
            {
                App.SetCurrentLanguage();
            }else if(e.Key == Key.U && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Alt)))
            {
                App.ShowTranslationTagString();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            NavigateNextStep();
        }
        private void NavigateNextStep()
        {
            // Runs through the application dispatcher so that Close happens on the UI thread;
            // Invoke blocks until the browser launch and close finish.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Process.Start("https://vendor.example/support/osrecovery");
                this.Close();
            });
        }

        private void MouseGestures_Gesture(object sender, MouseGestures.MouseGestureEventArgs e)
        {
            if(!AlreadySwiped && e.Gesture.ToString() == "L"){
                AlreadySwiped = true;
                NavigateNextStep();
            }
                
        }

        /// <summary>
        /// this callback is used to close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        
        // Using a DependencyProperty as the backing store for ScaleValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(OSRecoveryUpdateWindow), new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnScaleValueChanged), new CoerceValueCallback(OnCoerceScaleValue)));

        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            OSRecoveryUpdateWindow mainWindow = o as OSRecoveryUpdateWindow;
            if (mainWindow != null && value != null)
                return mainWindow.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OSRecoveryUpdateWindow mainWindow = o as OSRecoveryUpdateWindow;
            if (mainWindow != null && e.OldValue != null && e.NewValue != null)
                mainWindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// NaN falls back to a scale of 1 and anything under 0.1 is raised to 0.1, so the scale
        /// stays positive; there is no upper limit.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Empty here; a subclass can override it to react when the scale changes.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }

        private void CalculateScale()
        {
            // The scale is the smaller of the width and height ratios against a 1000 by 700 base,
            // which keeps the aspect ratio: a 1500 by 700 window gives min(1.5, 1.0) = 1.0.
            double yScale = ActualHeight / 700f;
            double xScale = ActualWidth / 1000f;

            double value = Math.Min(xScale, yScale);
            // The static coercion clamps only when ParentWindow is this window type and otherwise
            // passes the value through. Assigning ScaleValue still runs the registered coerce
            // callback on this window.
            ScaleValue = (double)OnCoerceScaleValue(ParentWindow, value);
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateScale();
            // A maximized state is reset to normal on the next resize, so the window does not stay
            // maximized.
            if(WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }
    }
}
