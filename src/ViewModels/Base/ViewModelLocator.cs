/*
 * Keeps one TinyIoC container, filled once by the static constructor with the app's services and
 * view models, and pairs each page with its view model through an attached bindable property.
 * Setting AutoWireViewModel to true on a page builds a view model type name from the page's class
 * name, resolves it from the container and makes it the BindingContext. Resolve and
 * RegisterSingleton expose the same container, so view models and services can ask it for their
 * dependencies from their own constructors.
 */
using System;
using TinyIoC;
using ralnelia.Services.AzureStorage;
using ralnelia.Services.Dialog;
using ralnelia.Services.Logging;
using ralnelia.Services.Navigation;
using ralnelia.Services.Request;
using ralnelia.Services.Settings;
using ralnelia.Services.UpdateFeed;
using ralnelia.Services.User;
using Xamarin.Forms;

namespace ralnelia.ViewModels.Base
{
    /// <summary>
    /// Holds the container of the services and view models, and wires a page to its view model:
    /// ralnelia.Views.XPage gets a ralnelia.ViewModels.XPageModel as BindingContext.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// Created in the static constructor, which the runtime runs once before any member of the
        /// class is used, so every Resolve sees the registrations below.
        /// </summary>
        private static readonly TinyIoCContainer _container;

        /// <summary>
        /// Attached property set from XAML; its change callback does the wiring, and its default of
        /// false leaves pages that never set it with whatever BindingContext they have.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        static ViewModelLocator()
        {
            _container = new TinyIoCContainer();

            #region Services

            // Services are registered first and as singletons, so every view model that resolves,
            // say, IDialogService gets the one shared instance.
            RegisterSingleton<IDialogService, DialogService>();
            RegisterSingleton<INavigationService, NavigationService>();
            RegisterSingleton<ISettingsService, SettingsService>();
            RegisterSingleton<ILogService, LogService>();
            RegisterSingleton<IRequestService, RequestService>();
            RegisterSingleton<IUserService, UserService>();
            RegisterSingleton<IUpdateFeedService, UpdateFeedService>();
            RegisterSingleton<IBlobService, BlobService>();

            #endregion

            #region View models

            // View models are registered by their concrete type, which is the form
            // OnAutoWireViewModelChanged passes to Resolve.
            _container.Register<ChallengePopupViewModel>();
            _container.Register<ChooseHighlightPopupViewModel>();
            _container.Register<ExtendedSplashPageModel>();
            _container.Register<ForgotPasswordPageModel>();
            _container.Register<HighlightsPageModel>();
            _container.Register<HomePageModel>();
            _container.Register<LoginPageModel>();
            _container.Register<MainPageModel>();
            _container.Register<MasterChallengeCommentPageModel>();
            _container.Register<MasterChallengeUpdatePageModel>();
            _container.Register<MatePageModel>();
            _container.Register<MateProfileExperiencePageModel>();
            _container.Register<MateProfileHighlightPageModel>();
            _container.Register<MateProfilePageModel>();
            _container.Register<MateProfileStylePageModel>();
            _container.Register<MateRequestPageModel>();
            _container.Register<MateSuggestionPageModel>();
            _container.Register<MenuPageModel>();
            _container.Register<MorePageModel>();
            _container.Register<NotificationPopupViewModel>();
            _container.Register<NotificationsPageModel>();
            _container.Register<PersonBallingExperiencePageModel>();
            _container.Register<PersonExperiencePageModel>();
            _container.Register<PersonHighlightPageModel>();
            _container.Register<PersonProfileStylePageModel>();
            _container.Register<ProfileCardPageModel>();
            _container.Register<ProfilePageModel>();
            _container.Register<RatingPageModel>();
            _container.Register<RegistrationAfterPageModel>();
            _container.Register<RegistrationPageModel>();
            _container.Register<RewardPageModel>();
            _container.Register<StorePageModel>();
            _container.Register<SubscriptionBallerPageModel>();
            _container.Register<SubscriptionPlayerPageModel>();
            _container.Register<UpdateCommentPageModel>();
            _container.Register<UpdateMatePageModel>();
            _container.Register<UpdateMyPageModel>();
            _container.Register<UpdatePageModel>();
            _container.Register<VideoPlayerPageModel>();

            #endregion
        }

        /// <summary>
        /// Accessor pair named after the attached property, the form XAML uses to read and set it
        /// on a page.
        /// </summary>
        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// Registers (or replaces) a service of which everyone gets the same instance.
        /// </summary>
        public static void RegisterSingleton<TInterface, T>() where T : class, TInterface where TInterface : class
        {
            _container.Register<TInterface, T>().AsSingleton();
        }

        /// <summary>
        /// Used by BaseViewModel's service properties and by view model constructors such as
        /// LoginPageModel's.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return _container.Resolve<T>();
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only an Element with the flag turned on is wired; turning the flag off leaves the
            // BindingContext already set.
            if (!(bindable is Element view) || !(bool)newValue)
            {
                return;
            }

            // The name comes from the runtime class name alone, so a page class LoginPage looks up
            // ralnelia.ViewModels.LoginPageModel in this assembly whatever the page's own
            // namespace, and a subclass of a page is looked up under its own name.
            var viewModelType = typeof(ViewModelLocator).Assembly.GetType($"ralnelia.ViewModels.{view.GetType().Name}Model");
            // A page without a matching view model type keeps its current BindingContext, and no
            // error is raised.
            if (viewModelType == null)
            {
                return;
            }
            // Each wiring asks the container afresh, which runs the view model's constructor and
            // whatever it resolves there.
            view.BindingContext = _container.Resolve(viewModelType);
        }
    }
}
