/*
 * Shared base for the view models, adding nothing beyond ReactiveObject's property-change
 * notification.
 */
using ReactiveUI;

namespace TALDANIX.Check.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
