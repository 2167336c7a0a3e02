// Working replacement for the MouseGestures library that 003's update window uses: while a mouse button is held
// down anywhere in the program's WPF windows, the pointer's travel is watched; on release, a stroke of at least
// 100 device-independent pixels raises Gesture with its direction (L, R, U or D).
using System;
using System.Windows;
using System.Windows.Input;

namespace MouseGestures
{
    public enum MouseGesture
    {
        L,
        R,
        U,
        D
    }

    public class MouseGestureEventArgs : EventArgs
    {
        public MouseGestureEventArgs(MouseGesture gesture)
        {
            Gesture = gesture;
        }

        public MouseGesture Gesture { get; }
    }

    public class MouseGestures
    {
        private const double MinimumStroke = 100;
        private readonly MouseButton _button;
        private Point? _start;

        /// <param name="leftButton">true: strokes made with the left button; false: with the right button.</param>
        public MouseGestures(bool leftButton)
        {
            _button = leftButton ? MouseButton.Left : MouseButton.Right;
            InputManager.Current.PreProcessInput += OnInput;
        }

        public event EventHandler<MouseGestureEventArgs> Gesture;

        private void OnInput(object sender, PreProcessInputEventArgs e)
        {
            if (!(e.StagingItem.Input is MouseButtonEventArgs args) || args.ChangedButton != _button || !(args.Source is IInputElement element))
            {
                return;
            }

            Point position = args.GetPosition(Window.GetWindow(element as DependencyObject) ?? element);
            if (args.ButtonState == MouseButtonState.Pressed)
            {
                _start = position;
                return;
            }

            if (_start is Point start)
            {
                _start = null;
                Vector stroke = position - start;
                if (stroke.Length >= MinimumStroke)
                {
                    MouseGesture gesture = Math.Abs(stroke.X) >= Math.Abs(stroke.Y)
                        ? (stroke.X < 0 ? MouseGesture.L : MouseGesture.R)
                        : (stroke.Y < 0 ? MouseGesture.U : MouseGesture.D);
                    Gesture?.Invoke(this, new MouseGestureEventArgs(gesture));
                }
            }
        }
    }
}
