/*
 * Drives the forgot-password page model through its validation commands and checks the errors and
 * validity flag each field ends with.
 */
using ralnelia.ViewModels;
using Xunit;

namespace ralnelia.Tests
{
    /// <summary>
    /// The validation rules, run as the forgot-password page runs them while its fields are typed.
    /// </summary>
    public class ValidationTests
    {
        [Theory]
        [InlineData("", "Email is required")]
        [InlineData("player@", "Must be a valid email address")]
        [InlineData("player@example.com", null)]
        public void EmailShowsItsFirstBrokenRule(string email, string message)
        {
            var model = new ForgotPasswordPageModel();
            model.Email.Value = email;

            model.ValidateUserNameCommand.Execute(null);

            // Only the first error is compared, so an empty address that may break more than one
            // rule still passes as long as the required rule comes first; a null message means the
            // list must be empty.
            Assert.Equal(message, model.Email.Errors.Count > 0 ? model.Email.Errors[0] : null);
            Assert.Equal(message == null, model.Email.IsValid);
        }

        [Theory]
        [InlineData("12345", false)]
        [InlineData("123456", true)]
        public void PasswordNeedsSixCharacters(string password, bool valid)
        {
            var model = new ForgotPasswordPageModel();
            model.Password.Value = password;

            model.ValidatePasswordCommand.Execute(null);

            Assert.Equal(valid, model.Password.IsValid);
            // Five characters fail with exactly one error and six pass with none, pinning the
            // length boundary.
            Assert.Equal(valid ? 0 : 1, model.Password.Errors.Count);
        }
    }
}
