/*
 * Lets a view model run async work when its view appears, and passes it that view.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ralnelia.ViewModels.Base
{
    public interface IHandleViewAppearing
    {
        Task OnViewAppearingAsync(VisualElement view);
    }
}
