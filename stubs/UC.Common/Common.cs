// Stand-in for the host client's shared services: the branding store, localised texts, logging,
// the async lock, contacts, and the sign-in provider contract with its credentials and profiles.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UC.Common.Device;
using UC.Common.Extensions;

namespace UC.Common
{
    public static class Loc
    {
        public static class Sip
        {
            public static string Null_Proxy_Server => "The SIP proxy server is not set.";
            public static string SipScreenCaption => "SIP";
        }
    }
}

namespace UC.Common.Branding
{
    /// <summary>
    /// The host's branding: a key/value store set by the host, read by the plug-in.
    /// </summary>
    public class Branding
    {
        private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        public static Branding Current { get; } = new Branding();

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// A null value removes the key, so its readers fall back to their defaults.
        /// </summary>
        public void SetString(string key, string value)
        {
            if (value == null)
            {
                _values.TryRemove(key, out _);
            }
            else
            {
                _values[key] = value;
            }
        }

        /// <summary>
        /// One branding key, read from the store on each access.
        /// </summary>
        public class BrandingValue<T>
        {
            private readonly string _key;
            private readonly T _defaultValue;

            public BrandingValue(string key, T defaultValue)
            {
                _key = key;
                _defaultValue = defaultValue;
            }

            public T Value => Current.GetString(_key).ToSafe(_defaultValue);
        }

        public static class Sip
        {
            public static BrandingValue<string> LicenseKey19 { get; } = new BrandingValue<string>("sipLicenseKey", null);
            public static BrandingValue<bool> UseVideoCall { get; } = new BrandingValue<bool>("sipUseVideoCall", false);
            public static BrandingValue<string> RejectMethod { get; } = new BrandingValue<string>("sipRejectMethod", null);
            public static BrandingValue<bool> UseReject { get; } = new BrandingValue<bool>("sipUseReject", true);
            public static BrandingValue<bool> UseDeflect { get; } = new BrandingValue<bool>("sipUseDeflect", true);
        }
    }
}

namespace UC.Common.Logging
{
    public static class Logger
    {
        public static void Debug(string message, string profile, string source, int code)
        {
            System.Diagnostics.Trace.WriteLine($"[{source}:{code}] {profile}: {message}");
        }

        public static void Trace(string message, string profile, string source, int code)
        {
            System.Diagnostics.Trace.WriteLine($"[{source}:{code}] {profile}: {message}");
        }

        public static void Exception(Exception exception, string source)
        {
            Console.Error.WriteLine($"[{source}] {exception.Message}");
        }
    }

    public enum DataDirection
    {
        Incoming,
        Outgoing
    }

    public static class DataLogger
    {
        public static void Log(string source, DataDirection direction, string data)
        {
            System.Diagnostics.Trace.WriteLine($"[{source}] {direction}:\n{data}");
        }
    }
}

namespace UC.Common.Exceptions
{
    /// <summary>
    /// An error whose message the host shows to the user as it is.
    /// </summary>
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message) : base(message)
        {
        }
    }
}

namespace UC.Common.Misc
{
    /// <summary>
    /// Holds one object behind an async reader/writer lock: updates replace it one at a time, while
    /// readers share it. A reader or update that requires the object throws when none is held.
    /// </summary>
    public class AsyncLocked<T> where T : class
    {
        private readonly SemaphoreSlim _exclusive = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _readersGate = new SemaphoreSlim(1, 1);
        private int _readers;
        private T _object;

        public Task UpdateObject(Func<T, Task<T>> update)
        {
            return UpdateObjectForResult<bool>(async held => Tuple.Create(true, await update(held)));
        }

        /// <summary>
        /// The update returns the result and the object to hold from now on.
        /// </summary>
        public async Task<TResult> UpdateObjectForResult<TResult>(Func<T, Task<Tuple<TResult, T>>> update, bool? required = null)
        {
            await _exclusive.WaitAsync();
            try
            {
                var result = await update(Held(required ?? false));
                _object = result.Item2;
                return result.Item1;
            }
            finally
            {
                _exclusive.Release();
            }
        }

        public Task ReaderLock(Func<T, Task> read, bool required)
        {
            return ReaderLockForResult<bool>(async held =>
            {
                await read(held);
                return true;
            }, required);
        }

        public async Task<TResult> ReaderLockForResult<TResult>(Func<T, Task<TResult>> read, bool required)
        {
            await _readersGate.WaitAsync();
            try
            {
                if (++_readers == 1)
                {
                    await _exclusive.WaitAsync();
                }
            }
            finally
            {
                _readersGate.Release();
            }

            try
            {
                return await read(Held(required));
            }
            finally
            {
                await _readersGate.WaitAsync();
                if (--_readers == 0)
                {
                    _exclusive.Release();
                }
                _readersGate.Release();
            }
        }

        private T Held(bool required)
        {
            if (required && _object == null)
            {
                throw new InvalidOperationException($"No {typeof(T).Name} is held.");
            }
            return _object;
        }
    }
}

namespace UC.Common.Contacts
{
    public class ContactInfo
    {
        public ContactInfo()
        {
        }

        public ContactInfo(string tel, string displayName)
        {
            Tel = tel;
            DisplayName = displayName;
        }

        public string Tel { get; set; }
        public string DisplayName { get; set; }
        public InternalContactInfo InternalInfo { get; set; }

        public class InternalContactInfo
        {
            public string Email { get; set; }
            public string Department { get; set; }
            public string Ddi { get; set; }
        }
    }

    public class Contact
    {
        public Contact(ContactInfo info)
        {
            Info = info;
        }

        public ContactInfo Info { get; }
        public string Tel => Info.Tel;
        public string DisplayName => Info.DisplayName;
    }
}

namespace UC.Common.Core
{
    public class LoginCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string Extension { get; set; }
        public string CountryPhoneCode { get; set; }
    }

    public class UserProfile
    {
        public string Name { get; set; }
        public string UserId { get; set; }
        public string InternalTel { get; set; }
        public string ExternalTel { get; set; }
    }

    public class Policy
    {
    }

    public static class CustomSettings
    {
        public static string CountryPhoneCode { get; set; }
    }

    /// <summary>
    /// A sign-in provider: it checks the credentials and gives the host the user's profiles.
    /// </summary>
    public interface IPolicyProvider
    {
        string Id { get; }

        event EventHandler PoliciesChanged;

        Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto);

        Task<Policy[]> GetPolicies(LoginCredentials credentials, string providerId);

        Task<UserProfile> GetUserProfile(LoginCredentials credentials);

        Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials credentials);

        Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword);
    }
}
