/*
 * Drives the sign-in form: two validated fields feed SignInAsync, which checks them, signs in
 * through the user service behind a loader, and then either shows the server's reply or moves to
 * the main page. SignInUserAsync is the shared sign-in step that also hands the signed-in user id
 * to OneSignal. InitializeAsync clears any loader left up by the page shown before.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Validations;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// Sign-in screen: checks the email and password, signs in and opens the main page; also opens
    /// sign-up and the password reset.
    /// </summary>
    public class LoginPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        /// <summary>
        /// Resolved once in the constructor, unlike DialogService and NavigationService, which are
        /// resolved on each use.
        /// </summary>
        readonly ILogService _logService;
        ValidatableObject<string> _email;
        ValidatableObject<string> _password;

        /// <summary>
        /// The fields exist and carry their rules before any binding reads Email or Password.
        /// </summary>
        public LoginPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _email = new ValidatableObject<string>();
            _password = new ValidatableObject<string>();
            AddValidations();
        }

        public ValidatableObject<string> Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public ValidatableObject<string> Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// The splash page's loader is still up when login opens after it, as MainPageModel
        /// finds it too.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            return HideLoaderAsync();
        }

        /// <summary>
        /// Each read of these properties builds a new command; the two validate commands run one
        /// field's rules, so that field's message can appear on its own.
        /// </summary>
        public ICommand ValidateEmailCommand => new Command(() => ValidateEmail());
        public ICommand ValidatePasswordCommand => new Command(() => ValidatePassword());
        public ICommand SignInCommand => new AsyncCommand(SignInAsync);
        public ICommand SignUpCommand => new AsyncCommand(SignUpAsync);
        public ICommand ForgotPasswordCommand => new AsyncCommand(ForgotPasswordAsync);

        async Task SignInAsync()
        {
            // Invalid input stops here, before IsBusy or the loader is touched, and the fields'
            // messages show why.
            if (!Validate())
            {
                return;
            }

            try
            {
                IsBusy = true;
                await ShowLoaderAsync();
                var response = await SignInUserAsync(Email.Value.Trim(), Password.Value.Trim());
                // The loader comes down before any alert or navigation, so it does not sit over
                // them.
                await HideLoaderAsync();
                // Anything but the exact string SUCCESS counts as a failure, and its text becomes
                // the alert message.
                if (response != "SUCCESS")
                {
                    await DialogService.ShowAlertAsync(response, "Sign in", "OK");
                    return;
                }

                await NavigationService.NavigateToAsync<MainPageModel>();
            }
            catch (Exception ex)
            {
                // HideLoaderAsync removes whatever loaders are on the stack, so calling it here
                // does no harm even when the failure came before the loader was shown.
                await HideLoaderAsync();
                _logService.LogError(ex, "LoginPageModel-SignInAsync", "");
            }
            finally
            {
                // Runs on every exit, including the return after the failed sign-in alert.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Signs the user in; on "SUCCESS" the user service has stored the token, user id and name,
        /// and the user id becomes OneSignal's external user id. Returns the server's reply.
        /// RegistrationPageModel signs in through it too.
        /// </summary>
        internal static async Task<string> SignInUserAsync(string email, string password)
        {
            var response = await ViewModelLocator.Resolve<IUserService>().ValidateUserAsync(email, password);
            if (response == "SUCCESS")
            {
                // The user id is read from settings only after SUCCESS, since only then has the
                // user service stored it.
                Com.OneSignal.OneSignal.Current.SetExternalUserId(ViewModelLocator.Resolve<ISettingsService>().UserId);
            }
            return response;
        }

        async Task SignUpAsync()
        {
            await NavigationService.NavigateToAsync<RegistrationPageModel>();
        }

        async Task ForgotPasswordAsync()
        {
            await NavigationService.NavigateToAsync<ForgotPasswordPageModel>();
        }

        bool Validate()
        {
            // Both run, so each field shows its message at once.
            bool isValidEmail = ValidateEmail();
            bool isValidPassword = ValidatePassword();
            return isValidEmail && isValidPassword;
        }

        bool ValidateEmail()
        {
            return _email.Validate();
        }

        bool ValidatePassword()
        {
            return _password.Validate();
        }

        void AddValidations()
        {
            // Email rules run in order, presence and then format; the password only has to be
            // present.
            _email.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Email is required" });
            _email.Validations.Add(new EmailRule<string> { ValidationMessage = "Must be a valid email address" });
            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Password is required" });
        }

        public Task OnViewAppearingAsync(VisualElement view)
        {
            // Nothing to do when the page shows or hides; both methods complete at once to meet
            // the two interfaces.
            return Task.FromResult(true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }
    }
}
