// Stand-in for the maker's WPF control library Clarity (Torritix.Clarity.Controls) that 003 (the OS Recovery Tool)
// builds its windows and inputs from. The real controls carry the maker's look; these are the plain WPF controls.
using System.Windows;
using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    public class Torritix_Window : Window
    {
    }

    public class Torritix_TextBox : TextBox
    {
    }

    public class Torritix_CheckBox : CheckBox
    {
    }

    public class Torritix_RadioButton : RadioButton
    {
    }

    public class Torritix_IconButton : Button
    {
    }
}
