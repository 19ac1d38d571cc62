/*
 * Tests sign-in through SipProvider. GetDeviceProfiles registers against a peer on port 5060,
 * unregisters, and returns a single profile. A refused or challenged REGISTER surfaces as a
 * SipException with the status code, and an empty server is rejected before any registration.
 * GetUserProfile builds the external number from CustomSettings. Parallel test runs are disabled,
 * because the peers bind fixed ports and the tests change global branding and settings.
 */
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
    /// <summary>
    /// The Extension "202" also serves as the auth name that the challenging peer's Account checks.
    /// </summary>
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
        // The sign-in check unregisters right after registering, with Expires 0.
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

        // A 403 to REGISTER becomes a SipException carrying 403 in both ErrorCode and Message.
        var error = await Assert.ThrowsAsync<SipException>(() => new SipProvider().GetDeviceProfiles(Credentials("bob@example.test")));

        Assert.Equal(403, error.ErrorCode);
        Assert.Contains("403", error.Message);
    }

    [Fact]
    public async Task Sign_in_at_a_challenging_registrar_needs_the_right_password()
    {
        Host.Brand();
        using var peer = new SipPeer(5060) { Account = ("202", "pw") };
        var wrong = Credentials("bob@example.test");
        wrong.Password = "not-pw";

        // The right password answers the 401 digest challenge and yields a profile.
        Assert.Single(await new SipProvider().GetDeviceProfiles(Credentials("bob@example.test")));
        var error = await Assert.ThrowsAsync<SipException>(() => new SipProvider().GetDeviceProfiles(wrong));

        // A wrong digest is challenged again, and the 401 surfaces as the error code.
        Assert.Equal(401, error.ErrorCode);
    }

    [Fact]
    public async Task Sign_in_without_a_server_is_refused_before_any_registration()
    {
        // No Brand or peer is set up, because the empty server is refused before any network use.
        var credentials = Credentials("bob@example.test");
        credentials.Server = "";

        await Assert.ThrowsAsync<UserFriendlyException>(() => new SipProvider().GetDeviceProfiles(credentials));
    }

    [Fact]
    public async Task User_profile_takes_the_extension_and_dials_it_out_behind_the_country_code()
    {
        // CountryPhoneCode is global, so it is saved here and restored in finally.
        var countryPhoneCode = CustomSettings.CountryPhoneCode;
        CustomSettings.CountryPhoneCode = "+49";
        try
        {
            var user = await new SipProvider().GetUserProfile(Credentials("bob@example.test"));

            // The ExternalTel "+49202" comes from CustomSettings plus the extension, not from the
            // credentials' "44".
            Assert.Equal(("bob@example.test", "202", "+49202"), (user.UserId, user.InternalTel, user.ExternalTel));
        }
        finally
        {
            CustomSettings.CountryPhoneCode = countryPhoneCode;
        }
    }
}
