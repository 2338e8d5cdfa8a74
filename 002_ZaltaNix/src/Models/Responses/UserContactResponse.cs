/*
 * Maps a user contact as it arrives in JSON and converts it to a UserContactEntity, turning its
 * four timestamp strings into UTC DateTime values along the way. IsOwnedBy compares the contact's
 * user and team ids against optional ids from the caller. UserContactsCursorResponse wraps a page
 * of these contacts with its counts and next cursor, reading the numeric fields through custom
 * converters.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses
{
    public class UserContactResponse
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("uuid")]
        public string Uuid { get; set; } = string.Empty;

        [JsonPropertyName("user_id")]
        public int UserId { get; set; }

        [JsonPropertyName("team_id")]
        public int TeamId { get; set; }

        /// <summary>
        /// Status, GreetingType and Source start as "Active", "Formal" and "ML", and keep those
        /// values only when their keys are absent.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; } = "Active";

        [JsonPropertyName("greeting_type")]
        public string GreetingType { get; set; } = "Formal";

        [JsonPropertyName("greeting")]
        public string? Greeting { get; set; }

        [JsonPropertyName("salutation")]
        public string? Salutation { get; set; }

        [JsonPropertyName("first_name")]
        public string? FirstName { get; set; }

        [JsonPropertyName("last_name")]
        public string? LastName { get; set; }

        [JsonPropertyName("suffix")]
        public string? Suffix { get; set; }

        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("designation")]
        public string? Designation { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("slug")]
        public string? Slug { get; set; }

        [JsonPropertyName("initials")]
        public string? Initials { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        /// <summary>
        /// Kept as text here. ToEntity parses it, as it does LastContactedAt, CreatedAt and
        /// UpdatedAt.
        /// </summary>
        [JsonPropertyName("unsubscribed_at")]
        public string? UnsubscribedAt { get; set; }

        [JsonPropertyName("company_name")]
        public string? CompanyName { get; set; }

        [JsonPropertyName("crm_provider")]
        public string? CrmProvider { get; set; }

        [JsonPropertyName("crm_object")]
        public string? CrmObject { get; set; }

        [JsonPropertyName("crm_object_id")]
        public string? CrmObjectId { get; set; }

        [JsonPropertyName("source")]
        public string Source { get; set; } = "ML";

        [JsonPropertyName("specialty")]
        public string? Specialty { get; set; }

        [JsonPropertyName("npi")]
        public string? Npi { get; set; }

        [JsonPropertyName("email_deliverability_status")]
        public string? EmailDeliverabilityStatus { get; set; }

        [JsonPropertyName("level")]
        public string? Level { get; set; }

        [JsonPropertyName("tier")]
        public string? Tier { get; set; }

        [JsonPropertyName("segment")]
        public string? Segment { get; set; }

        [JsonPropertyName("lead_source")]
        public string? LeadSource { get; set; }

        [JsonPropertyName("last_contacted_at")]
        public string? LastContactedAt { get; set; }

        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        [JsonPropertyName("can_be_deleted")]
        public bool CanBeDeleted { get; set; }

        [JsonPropertyName("address1")]
        public string? Address1 { get; set; }

        [JsonPropertyName("address2")]
        public string? Address2 { get; set; }

        [JsonPropertyName("locality")]
        public string? Locality { get; set; }

        [JsonPropertyName("administrative_area")]
        public string? AdministrativeArea { get; set; }

        [JsonPropertyName("postal_code")]
        public string? PostalCode { get; set; }

        [JsonPropertyName("country")]
        public string? Country { get; set; }

        [JsonPropertyName("contact_role")]
        public string? ContactRole { get; set; }

        [JsonPropertyName("created_at")]
        public string? CreatedAt { get; set; }

        [JsonPropertyName("updated_at")]
        public string? UpdatedAt { get; set; }

        /// <summary>
        /// Both ids must be supplied and must both match, so a null for either returns false
        /// instead of matching on the other alone. For a contact with UserId 5 and TeamId 2, (5, 2)
        /// gives true, (5, 3) gives false and (5, null) gives false.
        /// </summary>
        public bool IsOwnedBy(int? userId, int? teamId)
        {
            if (!userId.HasValue || !teamId.HasValue)
            {
                return false;
            }

            return UserId == userId.Value && TeamId == teamId.Value;
        }

        /// <summary>
        /// Copies fields by name onto a new entity. Only the four timestamp fields are transformed,
        /// each through ParseDateTime, so an unreadable timestamp becomes null instead of failing
        /// the whole conversion.
        /// </summary>
        public UserContactEntity ToEntity()
        {
            return new UserContactEntity
            {
                Id = Id,
                Uuid = Uuid,
                UserId = UserId,
                TeamId = TeamId,
                Status = Status,
                GreetingType = GreetingType,
                Greeting = Greeting,
                Salutation = Salutation,
                FirstName = FirstName,
                LastName = LastName,
                Suffix = Suffix,
                Title = Title,
                Designation = Designation,
                Name = Name,
                Slug = Slug,
                Initials = Initials,
                Email = Email,
                UnsubscribedAt = ParseDateTime(UnsubscribedAt),
                CompanyName = CompanyName,
                CrmProvider = CrmProvider,
                CrmObject = CrmObject,
                CrmObjectId = CrmObjectId,
                Source = Source,
                Specialty = Specialty,
                Npi = Npi,
                EmailDeliverabilityStatus = EmailDeliverabilityStatus,
                Level = Level,
                Tier = Tier,
                Segment = Segment,
                LeadSource = LeadSource,
                LastContactedAt = ParseDateTime(LastContactedAt),
                CanBeDeleted = CanBeDeleted,
                Address1 = Address1,
                Address2 = Address2,
                Locality = Locality,
                AdministrativeArea = AdministrativeArea,
                PostalCode = PostalCode,
                Country = Country,
                ContactRole = ContactRole,
                CreatedAt = ParseDateTime(CreatedAt),
                UpdatedAt = ParseDateTime(UpdatedAt)
            };
        }

        /// <summary>
        /// Returns null, without throwing, for null, empty or whitespace input and for text that
        /// DateTime.TryParse cannot read. The null provider means the current culture's formats
        /// apply.
        /// </summary>
        private static DateTime? ParseDateTime(string? dateString)
        {
            if (string.IsNullOrWhiteSpace(dateString)) return null;
            // RoundtripKind keeps zone information. A trailing Z gives a Utc value that
            // ToUniversalTime leaves unchanged, and an explicit offset gives a local time that is
            // converted back to UTC. Text with no zone gives Unspecified, which ToUniversalTime
            // treats as local time.
            if (DateTime.TryParse(dateString, null, DateTimeStyles.RoundtripKind, out var parsed))
            {
                return parsed.ToUniversalTime();
            }
            return null;
        }
    }

    /// <summary>
    /// A page of contacts from a cursor-paged listing. Data starts as an empty list, so a payload
    /// without data still yields a usable page.
    /// </summary>
    public class UserContactsCursorResponse
    {
        [JsonPropertyName("data")]
        public List<UserContactResponse> Data { get; set; } = new();

        /// <summary>
        /// Count and TotalCount bind through FlexibleIntConverter instead of the default int
        /// handling. A missing key leaves 0.
        /// </summary>
        [JsonPropertyName("count")]
        [JsonConverter(typeof(FlexibleIntConverter))]
        public int Count { get; set; }

        [JsonPropertyName("total_count")]
        [JsonConverter(typeof(FlexibleIntConverter))]
        public int TotalCount { get; set; }

        [JsonPropertyName("has_more")]
        public bool HasMore { get; set; }

        /// <summary>
        /// Uses the nullable variant of the converter, so this property can hold null where the two
        /// counts cannot. A missing key also leaves it null.
        /// </summary>
        [JsonPropertyName("next_cursor")]
        [JsonConverter(typeof(FlexibleNullableIntConverter))]
        public int? NextCursor { get; set; }
    }
}
