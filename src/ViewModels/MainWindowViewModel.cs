/*
 * Main-window view model with no members of its own; it inherits ReactiveUI change notification
 * through ViewModelBase.
 */
namespace TALDANIX.Check.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
    }
}
