using System;
using System.Threading.Tasks;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// Sign-up screen: checks the email and password, registers, signs in and opens the profile
    /// questions of RegistrationAfterPage.
    /// </summary>
    public class RegistrationPageModel : ForgotPasswordPageModel
    {
        readonly ILogService _logService;
        readonly IUserService _userService;

        /// <summary>
        /// The form and its rules are the password reset's: email, password (at least 6) and its
        /// confirmation.
        /// </summary>
        public RegistrationPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        protected override async Task RegisterAsync()
        {
            if (!Validate())
            {
                return;
            }

            // The confirm field only has a non-empty rule, so matching is checked here.
            if (Password.Value != ConfirmPassword.Value)
            {
                await DialogService.ShowAlertAsync("Passwords do not match", "Sign up", "OK");
                return;
            }

            try
            {
                IsBusy = true;
                await ShowLoaderAsync();
                var email = Email.Value.Trim();
                var password = Password.Value.Trim();
                var response = await _userService.RegisterUserAsync(email, password);
                if (response == "SUCCESS")
                {
                    response = await LoginPageModel.SignInUserAsync(email, password);
                }
                await HideLoaderAsync();
                // The reply of whichever step failed is shown as the message.
                if (response != "SUCCESS")
                {
                    await DialogService.ShowAlertAsync(response, "Sign up", "OK");
                    return;
                }

                await NavigationService.NavigateToAsync<RegistrationAfterPageModel>();
            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(ex, "RegistrationPageModel-RegisterAsync", "");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
