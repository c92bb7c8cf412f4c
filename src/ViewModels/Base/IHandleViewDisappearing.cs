/*
 * Lets a view model run async work when its view disappears, and passes it that view.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralnelia.ViewModels.Base
{
    public interface IHandleViewDisappearing
    {
        Task OnViewDisappearingAsync(VisualElement view);
    }
}
