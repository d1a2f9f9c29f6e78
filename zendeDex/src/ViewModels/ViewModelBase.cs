using CommunityToolkit.Mvvm.ComponentModel;

namespace zendeDex.ViewModels;

/// <summary>
/// Base of the view models: property change notification through <see cref="ObservableObject"/>
/// (<c>SetProperty(ref field, value)</c> and <c>OnPropertyChanged(name)</c>).
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
