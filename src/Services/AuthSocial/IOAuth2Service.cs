/*
 * Authenticate returns void and reports its outcome through the three events. Handlers must
 * therefore be attached before it is called.
 */
using System;

namespace ralnelia.Services.AuthSocial
{
    public interface IOAuth2Service
    {
        event EventHandler<string> OnSuccess;

        event EventHandler<string> OnError;

        event EventHandler OnCancel;

        void Authenticate(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl);
    }
}
