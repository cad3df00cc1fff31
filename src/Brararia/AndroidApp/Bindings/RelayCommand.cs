using System;
using System.Windows.Input;
using EldeNo.Tools;

namespace Brararia.AndroidApp.Bindings
{
    /// <summary>
    /// The shared command (runs its action in the background) as an ICommand for the views.
    /// </summary>
    public class RelayCommand : Command, ICommand
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
