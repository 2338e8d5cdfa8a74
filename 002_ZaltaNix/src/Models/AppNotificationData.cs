/*
 * Holds one in-app notification as a bindable object. Identity, text, category and timestamp are
 * fixed at creation through init setters, and only IsRead raises PropertyChanged, so a bound view
 * can update its read state. CategoryIcon and RelativeTimeString are computed on each read from
 * Category and CreatedAt, so the relative time changes only when a binding reads it again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Wpf.Ui.Controls;

namespace ZaltaNix.Models
{
    /// <summary>
    /// Represents an in-app notification.
    /// </summary>
    public class AppNotificationData : System.ComponentModel.INotifyPropertyChanged
    {
        public string Id { get; init; } = System.Guid.NewGuid().ToString();
        public string Title { get; init; } = string.Empty;
        public string Body { get; init; } = string.Empty;
        public string Category { get; init; } = "general";

        /// <summary>
        /// WPF UI icon (<c>Wpf.Ui.Controls.SymbolRegular</c>) selected
        /// by category.
        /// </summary>
        public Wpf.Ui.Controls.SymbolRegular CategoryIcon => Category switch
        {
            "presentationUpdated" => SymbolRegular.Edit24,
            "presentationRemoved" => SymbolRegular.Delete24,
            "downloadFailed" => SymbolRegular.ErrorCircle24,
            _ => SymbolRegular.Info24
        };

        /// <summary>
        /// Stored in UTC because RelativeTimeString subtracts it from DateTime.UtcNow, so a local
        /// time set here would skew the result by the UTC offset.
        /// </summary>
        public System.DateTime CreatedAt { get; init; } = System.DateTime.UtcNow;

        private bool _isRead;
        public bool IsRead
        {
            get => _isRead;
            // The equality check skips redundant change notifications when the same value is
            // assigned again.
            set { if (_isRead == value) return; _isRead = value; OnPropertyChanged(); }
        }

        /// <summary>Optional presentation ID for navigation (e.g. opening presentation details).</summary>
        public System.Nullable<int> PresentationId { init; get; }
        public string? PresentationName { init; get; }

        /// <summary>Relative time string computed on read (e.g. "2 min. ago").</summary>
        public string RelativeTimeString
        {
            get
            {
                var diff = System.DateTime.UtcNow - CreatedAt;
                // A future CreatedAt gives a negative difference, which is below one minute, so it
                // also reads "Just now".
                if (diff.TotalMinutes < 1) return "Just now";
                if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes} min. ago";
                // The int casts truncate rather than round: 90 minutes gives TotalHours 1.5, which
                // shows as "1 hr. ago", and 3.9 days shows as "3 days ago".
                if (diff.TotalHours < 24) return $"{(int)diff.TotalHours} hr. ago";
                return $"{(int)diff.TotalDays} day{((int)diff.TotalDays == 1 ? "" : "s")} ago";
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
