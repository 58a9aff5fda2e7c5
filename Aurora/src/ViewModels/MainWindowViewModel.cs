/*
 * Empty view model for the main window that adds nothing to its base.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aurora.ViewModels;

public class MainWindowViewModel : ViewModelBase
{

}
