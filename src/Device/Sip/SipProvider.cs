/*
 * Policy provider for plain SIP logins: it passes credentials through unchanged, returns no
 * policies and builds the user profile from the username and extension. GetDeviceProfiles loads a
 * SipClient with the account to check it, then returns a single SIP device profile. Password
 * changes are not supported.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using Device.Sip.Client;
using Microsoft.IdentityModel.Tokens;
using UC.Common;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Exceptions;
using UC.Common.Extensions;
using UC.Common.Logging;

namespace Device.Sip;

public class SipProvider : IPolicyProvider
{
    private const string LogHeader = nameof(SipProvider);

    public string Id => "SipClient";

    public Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto)
    {
        return Task.FromResult(creds);
    }

    public Task<Policy[]> GetPolicies(LoginCredentials credentials, string providerId)
    {
        return Task.FromResult(Array.Empty<Policy>());
    }

    public event EventHandler? PoliciesChanged;

    public Task<UserProfile> GetUserProfile(LoginCredentials credentials)
    {
        // The external number is the configured country code prepended as text to the extension,
        // so "49" and "201" give "49201".
        return Task.FromResult(new UserProfile
        {
            Name = credentials.Username,
            UserId = credentials.Username,
            InternalTel = credentials.Extension,
            ExternalTel = CustomSettings.CountryPhoneCode + credentials.Extension
        });
    }

    public Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials credentials)
    {
        if (credentials.Server.IsNullOrEmpty())
        {
            throw new UserFriendlyException(Loc.Sip.Null_Proxy_Server);
        }

        // When SplitEmailString fails, the whole username is kept and the proxy server also serves
        // as the SIP domain.
        if (!credentials.Username.SplitEmailString(out var username, out var domain))
        {
            username = credentials.Username;
            domain = credentials.Server;
        }

        var client = new SipClient(UC.Common.Branding.Branding.Sip.LicenseKey19.Value);
        try
        {
            // Loading the client with these settings is the check. A failure is logged and
            // rethrown, so no profile is returned, and Unload runs in finally on success and
            // failure alike.
            client.Load(new()
            {
                Password = credentials.Password,
                Domain = domain,
                DisplayName = Loc.Sip.SipScreenCaption,
                Proxy = credentials.Server,
                Username = username,
                Ext = credentials.Extension
            });
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, LogHeader);
            throw;
        }
        finally
        {
            client.Unload();
        }

        // The profile stores the split username and domain, not the raw login name.
        return Task.FromResult(new[]
        {
            new DeviceProfile(LogHeader)
            {
                DeviceClass = DeviceClass.Own,
                DeviceType = DeviceType.SIP,
                Username = username,
                Domain = domain,
                Extension = credentials.Extension,
                CountryPhoneCode = credentials.CountryPhoneCode,
                Server = credentials.Server,
                Password = credentials.Password
            }.WithAudioInfo().WithNetworkInfo()
        });
    }

    public Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword)
    {
        throw new NotSupportedException();
    }
}
