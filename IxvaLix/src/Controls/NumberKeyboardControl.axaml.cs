/*
 * Code-behind that only loads the control's XAML.
 */
using Avalonia.Controls;

namespace IxvaLix.Controls;

public partial class NumberKeyboardControl : UserControl
{
    public NumberKeyboardControl()
    {
        InitializeComponent();
    }
}
