/*
 * Keeps user preferences in an in-memory dictionary of JsonElement values, which the constructor
 * loads once from the settings file. Each property setter goes through SetValueAsync, which
 * updates the dictionary and schedules a write 200 ms later. A further change within that window
 * cancels the pending write and starts a new one. FlushPending and Dispose write immediately. The
 * API token is kept apart from the file, in the Windows PasswordVault, and every read or write of
 * it goes to the vault. One lock guards the dictionary, the dirty flag and the pending-flush token
 * source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using Microsoft.Extensions.Configuration;
using Windows.Security.Credentials;

namespace ZaltaNix.Services.Storage;

/// <summary>
/// Settings persistence service.
/// </summary>
public sealed class SettingsService : ISettingsService, IDisposable
{
   private static readonly JsonSerializerOptions SettingsFileJsonOptions = new()
   {
      WriteIndented = false
   };

   /// <summary>
   /// Debounce window: a burst of changes less than 200 ms apart produces a single file write, 200
   /// ms after the last change.
   /// </summary>
   private static readonly TimeSpan FlushDelay = TimeSpan.FromMilliseconds(200);

   private static string ApiTokenResource => ZaltaNixPaths.ApiTokenVaultResource;
   private static string ApiTokenUsername => "CurrentUser";

   /// <summary>
   /// Guards _settings, _dirty and _flushCts; file reads and writes happen outside it, on a copy.
   /// </summary>
   private readonly object _settingsLock = new();
   private readonly PasswordVault _vault;
   private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
   /// <summary>
   /// Values are held as JsonElement so that GetValue&lt;T&gt; can turn each key into whatever type
   /// the caller asks for.
   /// </summary>
   private Dictionary<string, JsonElement> _settings;
   /// <summary>
   /// Set by every change and cleared when WriteIfDirty takes its snapshot; a failed write sets it
   /// again.
   /// </summary>
   private bool _dirty;
   /// <summary>
   /// Token source for the delayed write that is pending; ScheduleFlushLocked replaces it on every
   /// change, and FlushPending takes and clears it.
   /// </summary>
   private CancellationTokenSource? _flushCts;
   /// <summary>
   /// Only stops Dispose from flushing twice; no other member checks it.
   /// </summary>
   private bool _disposed;

   public SettingsService(Microsoft.Extensions.Configuration.IConfiguration configuration)
   {
      _configuration = configuration;
      _vault = new PasswordVault();
      _settings = LoadSettings();
   }

   /// <summary>
   /// The getter returns the first credential stored under the resource, whatever its username. Any
   /// exception from the vault is reported as null.
   /// </summary>
   public string? ApiToken
   {
      get
      {
         try
         {
            var credentials = _vault.FindAllByResource(ApiTokenResource);
            if (credentials.Count == 0) return null;

            var credential = credentials[0];
            // Credentials returned by FindAllByResource do not carry the password until
            // RetrievePassword is called.
            credential.RetrievePassword();
            return credential.Password;
         }
         catch
         {
            return null;
         }
      }
      set
      {
         // Null, empty or whitespace removes only the credential stored under ApiTokenUsername,
         // and a failed lookup is ignored.
         if (string.IsNullOrWhiteSpace(value))
         {
            try
            {
               _vault.Remove(_vault.Retrieve(ApiTokenResource, ApiTokenUsername));
            }
            catch
            {
               // Ignore if not found
            }
         }
         else
         {
            try
            {
               // Every credential under the resource is removed, whatever its username, so the
               // getter's credentials[0] is the one added below. Exceptions from Add below are not
               // caught.
               foreach (var cred in _vault.FindAllByResource(ApiTokenResource))
               {
                  _vault.Remove(cred);
               }
            }
            catch
            {
               // Ignore if nothing to remove
            }

            var credential = new PasswordCredential(ApiTokenResource, ApiTokenUsername, value);
            _vault.Add(credential);
         }
      }
   }

   public bool HasApiToken => !string.IsNullOrWhiteSpace(ApiToken);

   /// <summary>
   /// The token is removed from the vault at once. Clearing the user and team ids removes their
   /// keys and schedules a file write.
   /// </summary>
   public Task ClearApiTokenAsync()
   {
      ApiToken = null;
      UserId = null;
      TeamId = null;
      return Task.CompletedTask;
   }

   public string Environment
   {
      get => GetValue("environment", "Production");
      set => SetValueAsync("environment", value);
   }

   public string Region
   {
      get => GetValue("region", "global");
      set => SetValueAsync("region", value);
   }

   public string ApiEndpoint => Constants.GetApiEndpoint(Environment, Region);

   /// <summary>
   /// Read from the app configuration, not from the settings file; 120 when the key is missing.
   /// </summary>
   public int DefaultTimeout => _configuration.GetValue("Api:DefaultTimeout", 120);

   public int? UserId
   {
      // Assigning null removes the key, and a missing key reads back as null.
      get => GetValue<int?>("user_id");
      set => SetValueAsync("user_id", value);
   }

   public int? TeamId
   {
      get => GetValue<int?>("team_id");
      set => SetValueAsync("team_id", value);
   }

   public int ConcurrentDownloads
   {
      get => GetValue("concurrent_downloads", Constants.DefaultConcurrentDownloads);
      // Clamped before storing, so 0 is stored as 1 and 25 as 10. The getter does not clamp, so a
      // value already outside 1..10 in the file is returned as it is.
      set => SetValueAsync("concurrent_downloads", Math.Clamp(value, 1, 10));
   }

   public bool CheckForUpdatesAutomatically
   {
      get => GetValue("check_for_updates_automatically", true);
      set => SetValueAsync("check_for_updates_automatically", value);
   }

   public string CachePath => ZaltaNixPaths.CacheFolder;

   public string AppVersion => AppVersionInfo.Short;

   public bool CrmEnabled
   {
      // The key strings are the file format and come in several styles. Renaming a property whose
      // key uses nameof changes its key, and the stored value is no longer found.
      get => GetValue(nameof(CrmEnabled), false);
      set => SetValueAsync(nameof(CrmEnabled), value);
   }

   public bool ShowCustomerButton
   {
      get => GetValue("showCustomerButton", false);
      set => SetValueAsync("showCustomerButton", value);
   }

   public bool PromptForCustomerBeforeSession
   {
      get => GetValue(nameof(PromptForCustomerBeforeSession), false);
      set => SetValueAsync(nameof(PromptForCustomerBeforeSession), value);
   }

   public int PromptForCustomerTimeoutMinutes
   {
      get => GetValue(nameof(PromptForCustomerTimeoutMinutes), 10);
      set => SetValueAsync(nameof(PromptForCustomerTimeoutMinutes), value);
   }

   public bool CanUseHaystack
   {
      get => GetValue("canUseHaystack", false);
      set => SetValueAsync("canUseHaystack", value);
   }

   public bool CanVerifyEmails
   {
      get => GetValue("canVerifyEmails", false);
      set => SetValueAsync("canVerifyEmails", value);
   }

   public bool CanUseMetabase
   {
      get => GetValue("canUseMetabase", false);
      set => SetValueAsync("canUseMetabase", value);
   }

   public bool CanAttendEvents
   {
      get => GetValue("canAttendEvents", false);
      set => SetValueAsync("canAttendEvents", value);
   }

   public bool CanSendSms
   {
      // The key is "canSendSMS". The dictionary uses the default case-sensitive comparer, so the
      // key must match exactly.
      get => GetValue("canSendSMS", false);
      set => SetValueAsync("canSendSMS", value);
   }

   public bool CanSendEmails
   {
      get => GetValue("canSendEmails", false);
      set => SetValueAsync("canSendEmails", value);
   }

   public bool SendEmailButtonEnabled
   {
      get => GetValue("sendEmailButtonEnabled", true);
      set => SetValueAsync("sendEmailButtonEnabled", value);
   }

   public bool CanUseCampaigns
   {
      get => GetValue("canUseCampaigns", false);
      set => SetValueAsync("canUseCampaigns", value);
   }

   public bool EmailFragmentsEnabled
   {
      get => GetValue("emailFragmentsEnabled", false);
      set => SetValueAsync("emailFragmentsEnabled", value);
   }

   public bool CanUseContactScanner
   {
      get => GetValue("canUseContactScanner", false);
      set => SetValueAsync("canUseContactScanner", value);
   }

   public bool CanScanBadges
   {
      get => GetValue("canScanBadges", false);
      set => SetValueAsync("canScanBadges", value);
   }

   public string ContactScannerLanguage
   {
      // A stored JSON null reads as "en". Assigning null stores "en" instead of removing the key.
      get => GetValue("contactScannerLanguage", "en") ?? "en";
      set => SetValueAsync("contactScannerLanguage", value ?? "en");
   }

   public long GetUserContactsSyncedAt() => GetValue("user_contacts_synced_at", 0L);

   public Task SetUserContactsSyncedAtAsync(long timestamp) =>
      SetValueAsync("user_contacts_synced_at", timestamp);

   /// <summary>
   /// Returns defaultValue when the key is missing or its JSON cannot be deserialized to T; for
   /// example, a stored "abc" read as int returns the default. A stored JSON null read as a
   /// reference type returns null, not defaultValue. Deserialization uses default options, not the
   /// API ones.
   /// </summary>
   public T GetValue<T>(string key, T defaultValue = default!)
   {
      lock (_settingsLock)
      {
         if (!_settings.TryGetValue(key, out var value))
         {
            return defaultValue;
         }

         try
         {
            // Extract the value from JsonElement
            return JsonSerializer.Deserialize<T>(value)!;
         }
         catch
         {
            return defaultValue;
         }
      }
   }

   /// <summary>
   /// Completes synchronously. Null removes the key, so later reads get the caller's default. Every
   /// call schedules a write, even when the value is unchanged.
   /// </summary>
   public Task SetValueAsync<T>(string key, T value)
   {
      lock (_settingsLock)
      {
         if (value is null)
         {
            _settings.Remove(key);
         }
         else
         {
            _settings[key] = JsonSerializer.SerializeToElement(value);
         }

         ScheduleFlushLocked();
      }

      return Task.CompletedTask;
   }

   /// <summary>
   /// Schedules a write even when the key was not present.
   /// </summary>
   public Task RemoveAsync(string key)
   {
      lock (_settingsLock)
      {
         _settings.Remove(key);
         ScheduleFlushLocked();
      }

      return Task.CompletedTask;
   }

   /// <summary>
   /// Writes pending preference changes to disk now (e.g. during app shutdown).
   /// </summary>
   public void FlushPending()
   {
      // The pending source is taken and cleared under the lock, so a change made afterwards
      // creates its own. Cancelling it stops the delayed write, and the write then runs
      // synchronously on the caller's thread; it does nothing if nothing changed.
      CancellationTokenSource? pendingFlush;

      lock (_settingsLock)
      {
         pendingFlush = _flushCts;
         _flushCts = null;
      }

      try
      {
         pendingFlush?.Cancel();
      }
      catch
      {
         // Ignore if already cancelled/disposed
      }
      pendingFlush?.Dispose();

      WriteIfDirty();
   }

   public void Dispose()
   {
      // The flag is not read under the lock.
      if (_disposed)
      {
         return;
      }

      _disposed = true;
      FlushPending();
   }

   /// <summary>
   /// A missing or unreadable file, malformed JSON, or a top-level JSON null all give an empty
   /// dictionary, so every setting falls back to its default and the next write replaces the file.
   /// </summary>
   private Dictionary<string, JsonElement> LoadSettings()
   {
      try
      {
         if (File.Exists(ZaltaNixPaths.SettingsPath))
         {
            var json = File.ReadAllText(ZaltaNixPaths.SettingsPath);
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json) ?? [];
         }
      }
      catch
      {
         // Return empty settings
      }

      return [];
   }

   /// <summary>
   /// Must be called with _settingsLock held. Only the newest delayed write survives; the task is
   /// not awaited, and WriteIfDirty catches its own I/O errors.
   /// </summary>
   private void ScheduleFlushLocked()
   {
      _dirty = true;
      _flushCts?.Cancel();
      _flushCts?.Dispose();

      var newFlushCts = new CancellationTokenSource();
      _flushCts = newFlushCts;
      var token = newFlushCts.Token;

      _ = FlushAfterDelayAsync(token);
   }

   private async Task FlushAfterDelayAsync(CancellationToken token)
   {
      try
      {
         // ConfigureAwait(false) lets the write run on a thread-pool thread instead of the
         // caller's context.
         await Task.Delay(FlushDelay, token).ConfigureAwait(false);
         WriteIfDirty();
      }
      catch (OperationCanceledException)
      {
         // A newer change scheduled another flush
      }
   }

   /// <summary>
   /// The dictionary is copied under the lock, so serializing and writing happen without holding
   /// it. _dirty is cleared before the write, so a change made during the write sets it again and
   /// its own timer saves it.
   /// </summary>
   private void WriteIfDirty()
   {
      Dictionary<string, JsonElement> snapshot;

      lock (_settingsLock)
      {
         if (!_dirty)
         {
            return;
         }

         _dirty = false;
         snapshot = new Dictionary<string, JsonElement>(_settings);
      }

      try
      {
         // Creates the settings folder if it does not exist yet.
         ZaltaNixPaths.EnsureDirectoriesExist();
         var json = JsonSerializer.Serialize(snapshot, SettingsFileJsonOptions);
         File.WriteAllText(ZaltaNixPaths.SettingsPath, json);
      }
      catch
      {
         // Keep the changes pending on failure
         lock (_settingsLock)
         {
            // Marks the changes as pending again. No timer is started here, so a retry waits for
            // the next change or for FlushPending.
            _dirty = true;
         }
      }
   }
}
