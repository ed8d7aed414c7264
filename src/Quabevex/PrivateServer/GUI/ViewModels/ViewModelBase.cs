using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quabevex.PrivateServer.GUI.ViewModels;

/// <summary>Base of the view models: change notification, and the interface strings by key.</summary>
public class ViewModelBase : INotifyPropertyChanged
{
    protected ViewModelBase(ServerHost host)
    {
        Host = host;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ServerHost Host { get; }

    protected void Raise(params string[] propertyNames)
    {
        foreach (var name in propertyNames)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The interface string of the given key; by default the calling property's name.</summary>
    protected string Text([CallerMemberName] string key = "") => Host.Strings[key];
}
