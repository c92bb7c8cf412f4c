/*
 * A view model with no state or commands; its appearing and disappearing hooks return
 * already-completed tasks and do no work.
 */
using System.Threading.Tasks;
using ralnelia.ViewModels.Base;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class RewardPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }
    }
}
