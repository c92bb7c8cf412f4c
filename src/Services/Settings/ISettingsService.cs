/*
 * Read-write settings: auth tokens, the signed-in user's identity and email status, and version
 * fields with flags for loaded and forced updates.
 */
namespace ralnelia.Services.Settings
{
    public interface ISettingsService
    {
        string AuthAccessToken { get; set; }

        string AuthRefreshToken { get; set; }

        string UserName { get; set; }

        string UserId { get; set; }

        string FullName { get; set; }

        bool UpdateLoaded { get; set; }

        bool ForceUpdateApp { get; set; }

        string ServerVersionNo { get; set; }

        string AppVersionNo { get; set; }

        bool EmailConfirmed { get; set; }
    }

}
