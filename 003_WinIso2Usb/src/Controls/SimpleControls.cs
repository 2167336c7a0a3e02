using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using WinIso2Usb.Converters;

namespace WinIso2Usb.Controls
{
    /// <summary>Shows that a lookup is running.</summary>
    public class SpinnerController : ProgressBar
    {
        public SpinnerController()
        {
            IsIndeterminate = true;
            Height = 4;
        }
    }

    /// <summary>A tooltip that its page opens and closes (IsOpen) as the pointer or the focus comes and goes.</summary>
    public class PopTooltipControl : Popup
    {
        public PopTooltipControl()
        {
            Placement = PlacementMode.Bottom;
        }
    }

    /// <summary>The button that switches between the automated and the advanced mode (the page's OSRIMode).</summary>
    public class OSRIModeControl : UserControl
    {
        internal readonly Button btn_switch = new Button();

        public OSRIModeControl()
        {
            btn_switch.SetBinding(Button.CommandProperty, "OSRIMode.ModeSwitchCommand");
            btn_switch.SetBinding(ContentProperty, new Binding("OSRIMode.RunningMode") { Converter = new RunningModeToTextConverter() });
            Content = btn_switch;
        }
    }

    /// <summary>The computer that a service tag names: model, service tag and model id.</summary>
    public class ComputerInfomation : UserControl
    {
        public ComputerInfomation()
        {
            var panel = new StackPanel();
            foreach (string path in new[] { "OtherPlatformName", "OtherServiceTag", "ModelId" })
            {
                var text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, path);
                panel.Children.Add(text);
            }

            Content = panel;
        }
    }
}
