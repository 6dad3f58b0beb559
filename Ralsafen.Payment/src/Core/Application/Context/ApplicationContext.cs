/*
 * Holds the app's current user, configuration, language, device flag and restart flag in memory.
 * LoadAsync or Load fills them from the database, and the public setters change them later. The
 * setters raise UserChanged, ConfigurationChanged, LanguageChanged or DeviceChanged only when the
 * value they compare differs. The load methods write through the inner helpers and raise nothing.
 * DeviceSaved and RestartPosHost are raised on request and change no state.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Context
{
    public class ApplicationContext(
        IDbContextFactory<PaymentDatabaseContext> factory)
    {
        private readonly IDbContextFactory<PaymentDatabaseContext> _factory = factory;

        private User? _user;

        private Configuration? _configuration;

        private string? _language;
        private bool _shouldRestart;
        public User? User => _user;

        public string? Language => _language;
        public Configuration? Configuration => _configuration;

        public bool HasDevices { get; private set; }

        public bool IsConfigured => Configuration is { Host: not null };
        public bool ShouldRestart => _shouldRestart;

        public bool IsAuthorized => User is not null;

        public bool IsSetupCompleted => IsConfigured && HasDevices;
        public event EventHandler? UserChanged;

        public event EventHandler? ConfigurationChanged;

        public event EventHandler? DeviceChanged;

        public event EventHandler? DeviceSaved;
        public event EventHandler? RestartPosHost;
        public event EventHandler? LanguageChanged;

        /// <summary>
        /// Swaps in the new user and reports a change only when the login differs. Replacing user
        /// "a" with another object whose Login is also "a" returns false, while going from null to
        /// a user with a login returns true.
        /// </summary>
        private bool SetUserInner(User? user)
            => Interlocked.Exchange(ref _user, user)?.Login != _user?.Login;

        /// <summary>
        /// Same pattern keyed on Host, so a new configuration with an unchanged Host raises no
        /// ConfigurationChanged.
        /// </summary>
        private bool SetConfigurationInner(Configuration? configuration)
            => Interlocked.Exchange(ref _configuration, configuration)?.Host != _configuration?.Host;

        public void SetUser(User? user)
        {
            if (SetUserInner(user))
                UserChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetConfiguration(Configuration? configuration)
        {
            if (SetConfigurationInner(configuration))
                ConfigurationChanged?.Invoke(this, EventArgs.Empty);

            // Language is checked apart from Host. A save that keeps the Host but changes Language
            // raises only LanguageChanged, and a null configuration clears the language.
            if (Language != configuration?.Language)
            {
                Interlocked.Exchange(ref _language, configuration?.Language);

                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetHasDevices(bool value)
        {
            if (HasDevices != value)
            {
                HasDevices = value;

                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnDeviceSaved()
        {
            DeviceSaved?.Invoke(this, EventArgs.Empty);
        }
        public void OnRestartPosHost()
        {
            RestartPosHost?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Deletes the current user's row directly in the database by Id, and does nothing when no
        /// user is set.
        /// </summary>
        public void SignOut()
        {
            var currentUser = User;

            if (currentUser is not null)
            {
                using var context = _factory.CreateDbContext();

                context
                    .Users
                    .Where(x => x.Id == currentUser.Id)
                    .ExecuteDelete();
            }
        }

        public async Task LoadAsync()
        {
            await using var context = await _factory.CreateDbContextAsync();

            // FirstAsync throws when the table has no configuration row, so a row must exist
            // before loading.
            var configuration = await context.Configurations.AsNoTracking().FirstAsync();

            SetConfigurationInner(configuration);

            _language = configuration.Language;

            var hasDevices = await context.Devices.AnyAsync(x => !x.Del);

            HasDevices = hasDevices;

            // Only users with a positive ExternalUserId and both tokens present are candidates.
            var users = await context.Users.AsNoTracking()
                .Where(x => x.ExternalUserId > 0
                    && !string.IsNullOrEmpty(x.RefreshToken) && !string.IsNullOrEmpty(x.AccessToken))
                .ToListAsync();

            var now = DateTimeOffset.Now;

            // Picks the most recent login within 59 minutes. With now at 10:00, a login at 9:05
            // (55 minutes) qualifies and one at 8:55 (65 minutes) does not; if none qualifies,
            // User becomes null.
            var lastUser = users
                .Where(x => (now - x.LastLogin).TotalMinutes <= 59d)
                .OrderByDescending(x => x.LastLogin)
                .FirstOrDefault();

            SetUserInner(lastUser);
        }

        public void SetShouldRestart(bool value = true) => _shouldRestart = value;
        /// <summary>
        /// Synchronous variant that refreshes only the configuration and the device flag, leaving
        /// user and language untouched.
        /// </summary>
        public void Load()
        {
            using var context = _factory.CreateDbContext();

            var configuration = context.Configurations.AsNoTracking().First();

            SetConfigurationInner(configuration);

            var hasDevices = context.Devices.Any(x => !x.Del);

            HasDevices = hasDevices;
        }
    }
}
