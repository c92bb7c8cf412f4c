/*
 * Contract for a platform service that hides the on-screen keyboard on request.
 */
namespace ralnelia.Helper
{
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
