/*
 * Runs a forgot-password form with three validated string fields: email, new password and
 * confirmation. The constructor attaches each field's rules once, and per-field commands let the
 * view re-check one field at a time. RegisterAsync checks all fields and compares the two
 * passwords, then shows a loader popup while the user service is called. On an exact "SUCCESS"
 * reply it alerts the user and navigates to the login page. Other replies are shown as alerts, and
 * exceptions close the loader and are logged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Validations;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
	public class ForgotPasswordPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
	{
		ValidatableObject<string> _email;
		ValidatableObject<string> _password;
		ValidatableObject<string> _confirmpassword;
		bool _isValid;
		bool _isLogin;

		public ForgotPasswordPageModel()
		{
			_email = new ValidatableObject<string>();
			_password = new ValidatableObject<string>();
			_confirmpassword = new ValidatableObject<string>();
			// The rules are added to the objects created just above, so field objects assigned
			// later through the setters get no rules from this class.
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

		public bool IsValid
		{
			get { return _isValid; }
			set
			{
				_isValid = value;
				RaisePropertyChanged(() => IsValid);
			}
		}

		public bool IsLogin
		{
			get { return _isLogin; }
			set
			{
				_isLogin = value;
				RaisePropertyChanged(() => IsLogin);
			}
		}

		public ICommand RegisterCommand
		{
			get
			{
				// Each read of this property builds a new Command, and the lambda awaits
				// RegisterAsync so its exceptions reach that method's own catch.
				return new Command(async () => await RegisterAsync());
			}
		}

		public ICommand ValidateUserNameCommand
		{
			get
			{
				return new Command(() => ValidateEmail());
			}
		}

		public ICommand ValidatePasswordCommand
		{
			get
			{
				return new Command(() => ValidatePassword());
			}
		}

		public ICommand ValidateConfirmPasswordCommand
		{
			get
			{
				return new Command(() => ValidateConfirmPassword());
			}
		}
		protected virtual async Task RegisterAsync()
		{
			
			IsBusy = true;
			try
			{
				// Returning from inside try still runs the finally block, so IsBusy is cleared on
				// every early exit.
				if (!Validate())
				{
					return;
				}

				// The raw values are compared, so "secret1 " and "secret1" count as a mismatch
				// here, even though the service later receives trimmed values.
				if (Password.Value != ConfirmPassword.Value)
				{
					await DialogService.ShowAlertAsync("Passwords do not match", "Forgot password", "OK");
					return;

				}

				// The loader is pushed only after local checks pass, and HideLoaderAsync runs on
				// both the normal path and the exception path.
				await PopupNavigation.Instance.PushAsync(new Views.PopupMenu.MainLoader(), true);

				var response = await ViewModelLocator.Resolve<IUserService>().ForgotPasswordAsync(Email.Value.Trim(), Password.Value.Trim());
				await HideLoaderAsync();
				// Any reply other than the exact string "SUCCESS" is treated as an error message
				// and shown to the user word for word.
				if (response != "SUCCESS")
				{
					await DialogService.ShowAlertAsync(response,"Forgot password", "OK");
					return;
				}

				await DialogService.ShowAlertAsync("Please check your email and click the link to reset password", "Forgot password", "OK");
				IsValid = true;
				IsLogin = true;
				IsBusy = false;

				// Navigation to the login page happens before RemoveBackStackAsync is called.
				await NavigationService.NavigateToAsync<LoginPageModel>();
				await NavigationService.RemoveBackStackAsync();
			}
			catch (Exception ex)
			{
				await HideLoaderAsync();
				ViewModelLocator.Resolve<ILogService>().LogError(ex, "ForgotPasswordPageModel-RegisterAsync", "");
			}
			finally
			{
				IsBusy = false;
			}
			
		}
		public override Task InitializeAsync(object navigationData)
		{
			return base.InitializeAsync(navigationData);
		}
		protected bool Validate()
		{
			// Each check is stored in its own variable so all three fields validate and update
			// their messages, rather than stopping at the first failure as a chained && would.
			bool isValidEmail = ValidateEmail();
			bool isValidPassword = ValidatePassword();
			bool isValidConfirmPassword = ValidateConfirmPassword();
			// For example, a valid email, a four-character password and an empty confirmation run
			// all three checks and give false.
			return isValidEmail && isValidPassword  && isValidConfirmPassword;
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
			// The confirmation field only needs to be non-empty here, because RegisterAsync
			// separately checks that it equals the password.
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
