using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Validations;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    /// <summary>
    /// Sign-up screen: checks the email and password, registers, signs in and opens the profile
    /// questions of RegistrationAfterPage.
    /// </summary>
    public class RegistrationPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        readonly ILogService _logService;
        readonly IUserService _userService;
        ValidatableObject<string> _email;
        ValidatableObject<string> _password;
        ValidatableObject<string> _confirmpassword;

        public RegistrationPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
            _email = new ValidatableObject<string>();
            _password = new ValidatableObject<string>();
            _confirmpassword = new ValidatableObject<string>();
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

        public ValidatableObject<string> ConfirmPassword
        {
            get { return _confirmpassword; }
            set
            {
                _confirmpassword = value;
                RaisePropertyChanged(() => ConfirmPassword);
            }
        }

        public ICommand ValidateEmailCommand => new Command(() => ValidateEmail());
        public ICommand ValidatePasswordCommand => new Command(() => ValidatePassword());
        public ICommand ValidateConfirmPasswordCommand => new Command(() => ValidateConfirmPassword());
        public ICommand RegisterCommand => new AsyncCommand(RegisterAsync);

        async Task RegisterAsync()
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

        bool Validate()
        {
            // All three run, so every invalid field shows its message at once.
            bool isValidEmail = ValidateEmail();
            bool isValidPassword = ValidatePassword();
            bool isValidConfirmPassword = ValidateConfirmPassword();
            return isValidEmail && isValidPassword && isValidConfirmPassword;
        }

        bool ValidateEmail()
        {
            return _email.Validate();
        }

        bool ValidatePassword()
        {
            return _password.Validate();
        }

        bool ValidateConfirmPassword()
        {
            return _confirmpassword.Validate();
        }

        void AddValidations()
        {
            _email.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Email is required" });
            _email.Validations.Add(new EmailRule<string> { ValidationMessage = "Must be a valid email address" });
            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Password is required" });
            _password.Validations.Add(new MinimumLengthRule<string>(6) { ValidationMessage = "Password must be at least 6 characters" });
            _confirmpassword.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Please confirm password" });
        }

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
