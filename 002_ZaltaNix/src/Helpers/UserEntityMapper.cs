/*
 * Builds a UserEntity from a UserResponse for the given team and marks it as the current user,
 * stamped with the UTC time of mapping. Nullable flags from the response default to false,
 * MaxRecordsFromCrm defaults to 0 and DefaultGreetingType to an empty string. Most other fields
 * are copied as they are. Two are not: the photo URL is passed through
 * SidebarProfileIdentity.PersistPhotoUrl, and CrmProvider is read from the Country dictionary
 * under "crm_provider", giving null when Country is null or the key is absent.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

public static class UserEntityMapper
{
    public static UserEntity FromResponse(UserResponse userResponse, int teamId)
    {
        // UpdatedAt takes DateTime.UtcNow at the moment of mapping, so mapping the same response
        // twice gives entities with different timestamps.
        var user = new UserEntity
        {
            Id = userResponse.Id,
            Email = userResponse.Email,
            Name = userResponse.Name,
            FirstName = userResponse.FirstName,
            LastName = userResponse.LastName,
            Role = userResponse.Role,
            Phone = userResponse.Phone,
            CrmProvider = userResponse.Country?.GetValueOrDefault("crm_provider"),
            Timezone = userResponse.Timezone,
            Locale = userResponse.Locale,
            Title = userResponse.Title,
            PhotoUrl = SidebarProfileIdentity.PersistPhotoUrl(userResponse.PhotoUrl),
            Region = userResponse.Region,
            District = userResponse.District,
            Territory = userResponse.Territory,
            Hmac = userResponse.Hmac,
            AskForReview = userResponse.AskForReview ?? false,
            CalendarUrl = userResponse.CalendarUrl,
            ScannerEnabled = userResponse.ScannerEnabled ?? false,
            SalesforceProfileId = userResponse.SalesforceProfileId,
            SalesforceProfileName = userResponse.SalesforceProfileName,
            DefaultGreetingType = userResponse.DefaultGreetingType ?? string.Empty,
            CurrentTeamRole = userResponse.CurrentTeamRole,
            IsEmployee = userResponse.IsEmployee ?? false,
            IsSuperAdmin = userResponse.IsSuperAdmin ?? false,
            IsDebugMode = userResponse.IsDebugMode ?? false,
            MaxRecordsFromCrm = userResponse.MaxRecordsFromCrm ?? 0,
            CanUseHaystack = userResponse.CanUseHaystack ?? false,
            TeamId = teamId,
            IsCurrentUser = true,
            UpdatedAt = DateTime.UtcNow
        };

        return user;
    }
}
