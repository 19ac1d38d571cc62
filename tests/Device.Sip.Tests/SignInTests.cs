using System;
using System.Threading.Tasks;
using Device.Sip.Client.Exceptions;
using Device.Sip.Tests.Support;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Device.Sip.Tests;

/// <summary>
/// The provider's check registers on the server's standard port, so its peer takes 5060.
/// </summary>
public class SignInTests
{
    private static LoginCredentials Credentials(string username) => new()
    {
        Username = username, Password = "pw", Server = "127.0.0.1", Extension = "202", CountryPhoneCode = "44"
    };

    [Fact]
    public async Task Sign_in_registers_then_unregisters_and_gives_one_profile()
    {
        Host.Brand();
        using var peer = new SipPeer(5060);

        var profiles = await new SipProvider().GetDeviceProfiles(Credentials("bob@example.test"));

        var register = await peer.Expect("REGISTER");
        Assert.StartsWith("REGISTER sip:example.test ", register.Prefix);
        Assert.Equal("sip:bob@example.test", register.ToContact.Address);
        var unregister = await peer.Expect("REGISTER");
        Assert.Equal("0", unregister.Headers["Expires"]);
        var profile = Assert.Single(profiles);
        Assert.Equal(("bob", "example.test", "202", "127.0.0.1", DeviceType.SIP), (profile.Username, profile.Domain, profile.Extension, profile.Server, profile.DeviceType));
        Assert.NotNull(profile.AudioInfo);
        Assert.True(profile.NetworkInfo.IsAutoDetect);
    }

    [Fact]
    public async Task Sign_in_without_a_domain_takes_the_server_as_domain()
    {
        Host.Brand();
        using var peer = new SipPeer(5060);

        var profile = Assert.Single(await new SipProvider().GetDeviceProfiles(Credentials("bob")));

        Assert.Equal(("bob", "127.0.0.1"), (profile.Username, profile.Domain));
        Assert.Equal("sip:bob@127.0.0.1", (await peer.Expect("REGISTER")).ToContact.Address);
    }

    [Fact]
    public async Task Refused_sign_in_throws_and_gives_no_profile()
    {
        Host.Brand();
        using var peer = new SipPeer(5060) { RegisterCode = 403 };

        var error = await Assert.ThrowsAsync<SipException>(() => new SipProvider().GetDeviceProfiles(Credentials("bob@example.test")));

        Assert.Equal(403, error.ErrorCode);
        Assert.Contains("403", error.Message);
    }

    [Fact]
    public async Task Sign_in_without_a_server_is_refused_before_any_registration()
    {
        var credentials = Credentials("bob@example.test");
        credentials.Server = "";

        await Assert.ThrowsAsync<UserFriendlyException>(() => new SipProvider().GetDeviceProfiles(credentials));
    }

    [Fact]
    public async Task Provider_hands_back_credentials_no_policies_and_the_user_profile()
    {
        CustomSettings.CountryPhoneCode = "+";
        var provider = new SipProvider();
        var credentials = Credentials("bob@example.test");

        var user = await provider.GetUserProfile(credentials);

        Assert.Same(credentials, await provider.ProvideCredentials(credentials, provider.Id, true));
        Assert.Empty(await provider.GetPolicies(credentials, provider.Id));
        Assert.Equal(("bob@example.test", "202", "+44"), (user.UserId, user.InternalTel, user.ExternalTel));
        await Assert.ThrowsAsync<NotSupportedException>(() => provider.ChangePassword(credentials, "pw", "new"));
    }
}
