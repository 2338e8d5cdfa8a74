/*
 * Supports Windows Hello sign-in. Static methods check whether user-consent verification is
 * available and ask the user to verify. Any exception from those methods yields false. Instance
 * methods save, read and clear an email and region through the settings service.
 */
using System;
using System.Threading.Tasks;
using ZaltaNix.Contracts;
using Windows.Security.Credentials.UI;

namespace ZaltaNix.Services;

public sealed class WindowsHelloService
{
   /// <summary>
   /// These keys live in the general settings store, not in the credential vault.
   /// </summary>
   private const string EmailKey = "winhello_email";
   private const string RegionKey = "winhello_region";

   private readonly ISettingsService _settings;

   public WindowsHelloService(ISettingsService settings)
   {
      _settings = settings;
   }

   public static async Task<bool> IsAvailableAsync()
   {
      try
      {
         var result = await UserConsentVerifier.CheckAvailabilityAsync();
         return result == UserConsentVerifierAvailability.Available;
      }
      catch
      {
         return false;
      }
   }

   public bool HasStoredCredentials()
   {
      // Only the email is checked, so this can return true while GetStoredCredentials returns null
      // because the region is missing.
      var email = _settings.GetValue<string>(EmailKey);
      return !string.IsNullOrEmpty(email);
   }

   /// <summary>
   /// Returns null unless both email and region are non-empty.
   /// </summary>
   public (string Email, string Region)? GetStoredCredentials()
   {
      var email = _settings.GetValue<string>(EmailKey);
      var region = _settings.GetValue<string>(RegionKey);
      if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(region))
         return null;
      return (email, region);
   }

   public async Task StoreCredentialsAsync(string email, string region)
   {
      await _settings.SetValueAsync(EmailKey, email).ConfigureAwait(false);
      await _settings.SetValueAsync(RegionKey, region).ConfigureAwait(false);
   }

   public async Task ClearCredentialsAsync()
   {
      // RemoveAsync on a missing key is allowed, so this works when nothing is stored.
      await _settings.RemoveAsync(EmailKey).ConfigureAwait(false);
      await _settings.RemoveAsync(RegionKey).ConfigureAwait(false);
   }

   /// <summary>
   /// False when the user cancels, verification fails, no device is available, or the call throws.
   /// </summary>
   public static async Task<bool> AuthenticateAsync(string message = "Sign in to ZaltaNix")
   {
      try
      {
         var result = await UserConsentVerifier.RequestVerificationAsync(message);
         return result == UserConsentVerificationResult.Verified;
      }
      catch
      {
         return false;
      }
   }
}
