/*
 * Resolves a view for any ViewModelBase by naming convention: the type name with "ViewModel"
 * swapped for "View" is created as a control, or a "Not Found" text block is shown.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Aurora.ViewModels;
using System;

namespace Aurora;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
        {
            return null;
        }

        // Every occurrence is replaced, so a view model named Aurora.ViewModels.ScaleViewModel
        // maps to Aurora.Views.ScaleView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // Without an assembly-qualified name, Type.GetType searches only the calling assembly and
        // the core library, so a view defined in a plugin assembly gets the "Not Found" block.
        var type = Type.GetType(name);

        return type is null ? new TextBlock { Text = "Not Found: " + name } : (Control)Activator.CreateInstance(type)!;
    }

    /// <summary>
    /// Indicates whether the template can process the specified data.
    /// </summary>
    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
