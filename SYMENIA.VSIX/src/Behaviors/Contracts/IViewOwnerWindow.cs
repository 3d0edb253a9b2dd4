/*
 * Contract for views that need a settable reference to the WPF Window hosting them.
 */
using System.Windows;

namespace SYMENIA.VSIX.Behaviors.Contracts
{
    public interface IViewOwnerWindow
    {
        Window OwnerWindow { get; set; }
    }
}
