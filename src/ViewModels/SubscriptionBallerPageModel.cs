/*
 * Collects one amount from the user as a survey answer and submits it. InitializeAsync writes a
 * debug log entry and creates a blank SurveyItem. SaveAsync fills that item with the user id, a
 * fixed survey type and the entered text, then sends it through AddSurveyAsync. The amount must
 * pass NumberOnlyRule first. A loader popup is shown while the call runs, and a check popup
 * follows once the call returns.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ralnelia.Models;
using ralnelia.Services.Logging;
using ralnelia.Services.Settings;
using ralnelia.Services.User;
using ralnelia.Validations;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class SubscriptionBallerPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;

        /// <summary>
        /// Holds the entered amount as text; whether it is accepted is decided by the
        /// NumberOnlyRule added in AddValidations.
        /// </summary>
        private ValidatableObject<string> _subscriptionCost;
        /// <summary>
        /// A new item is created on every InitializeAsync, so each visit starts a new survey
        /// record; SaveAsync reads it without a null check and so depends on InitializeAsync having
        /// run.
        /// </summary>
        private SurveyItem _survey;

        public SubscriptionBallerPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            _userService = ViewModelLocator.Resolve<IUserService>();

            _subscriptionCost = new ValidatableObject<string>();


            AddValidations();
        }

        public ValidatableObject<string> SubscriptionCost
        {
            get { return _subscriptionCost; }
            set
            {
                _subscriptionCost = value;
                RaisePropertyChanged(() => SubscriptionCost);
            }
        }
        public SurveyItem Survey
        {
            get => _survey;
            set
            {
                _survey = value;
                OnPropertyChanged(nameof(Survey));
            }
        }

        public override Task InitializeAsync(object navigationData)
        {
            _logService.LogDebug(nameof(SubscriptionBallerPageModel) + "-" + nameof(InitializeAsync), "", "SUBSCRIPTIONBALLERPAGEMODEL");
            Survey = new SurveyItem();
            return Task.FromResult(true);
        }

        public ICommand SaveCommand => new AsyncCommand(SaveAsync);
        private async Task SaveAsync()
        {
            try
            {
                // When validation fails nothing else happens beyond the field's own error message,
                // and IsBusy is set only after validation passes.
                if (Validate())
                {
                    IsBusy = true;
                    Survey.AspNetUserId = _settingsService.UserId;
                    // The survey type is a fixed tag, so every answer saved from this page carries
                    // the same type.
                    Survey.SurveyType = "SUBSCRIPTIONBALLERCOST";
                    Survey.SurveyResponse = SubscriptionCost.Value;

                    await PopupNavigation.Instance.PushAsync(new MainLoader(), true);
                    await _userService.AddSurveyAsync(Survey);
                    await HideLoaderAsync();

                    // The check popup appears whenever AddSurveyAsync finishes without throwing.
                    await PopupNavigation.Instance.PushAsync(new CheckPopup(), true);
                }
            }
            catch (Exception ex)
            {
                // The exception may come after the loader was pushed, so it is hidden here as
                // well; the error is logged and not shown.
                await HideLoaderAsync();
                _logService.LogError(ex, nameof(SubscriptionBallerPageModel) + "-" + nameof(SaveAsync), "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool Validate()
        {
            return ValidateSubscriptionCost();
        }

        #region Validate Commmands



        /// <summary>
        /// Bound from the view so the amount can be checked while it is typed, using the same rule
        /// that SaveAsync applies.
        /// </summary>
        public ICommand ValidateSubscriptionCostCommand => new Command(() => ValidateSubscriptionCost());

        private bool ValidateSubscriptionCost()
        {
            return _subscriptionCost.Validate();
        }

        #endregion

        #region Methods

        private void AddValidations()
        {
            _subscriptionCost.Validations.Add(new NumberOnlyRule<string> { ValidationMessage = "Please enter amount" });
        }
        #endregion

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
