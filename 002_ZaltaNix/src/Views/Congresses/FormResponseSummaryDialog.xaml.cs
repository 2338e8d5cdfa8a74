/*
 * Hosts the form-response summary for one event in a window and starts the host's asynchronous
 * binding only after the window has loaded. Its own Loaded and Closed handlers are removed when
 * the window closes.
 */
using System;
using System.Windows;

using ZaltaNix.Data.Entities;

namespace ZaltaNix.Views.Congresses
{
    /// <summary>Non-modal window wrapping the registration-form completion summary for an event.</summary>
    public sealed partial class FormResponseSummaryDialog
    {
        private readonly EventEntity _event;

        public FormResponseSummaryDialog(EventEntity ev)
        {
            InitializeComponent();
            _event = ev;

            DialogTitleBar.Title = "Form Responses";
            Title = "Form Responses";
            SubtitleText.Text = ev.Name ?? string.Empty;

            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        /// <summary>
        /// This async void handler swallows only cancellation from the bind. Any other exception is
        /// not caught here.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await SummaryHost.BindAsync(_event);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            Loaded -= OnLoaded;
            Closed -= OnClosed;
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
