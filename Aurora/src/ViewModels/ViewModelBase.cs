using CommunityToolkit.Mvvm.ComponentModel;

namespace Aurora.ViewModels;

/// <summary>
/// Provides a base class for view models, implementing common observable
/// properties and change notification capabilities. This class is intended
/// to be inherited by specific view models within an MVVM architecture.
/// </summary>
public class ViewModelBase : ObservableObject
{

}
