/*
 * Plays a local video file with a WPF MediaElement and a custom control bar covering play/pause,
 * seeking, ±10 s skips, volume/mute, speed, lock and captions. Loaded starts playback and looks
 * for a caption file next to the video; Unloaded stops the timer and releases the media. A 250 ms
 * DispatcherTimer drives the seek slider, the time text and the caption overlay, reading the
 * shared drag, caption and last-shown fields. Locking hides the bar, shows an unlock button, and
 * makes most handlers return early. Each user action is reported to the session tracking service,
 * but only while the view model has an active session id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Content.Viewer.Video
{
    public partial class VideoPresentationView : UserControl
    {
        private readonly PresentationViewerViewModel _viewModel;
        private readonly ISessionTrackingService _sessionTracking;
        private DispatcherTimer? _uiTimer;
        /// <summary>
        /// True between mouse-down and mouse-up on the seek slider; while set, the timer stops
        /// moving the slider so it does not fight the user's drag.
        /// </summary>
        private bool _seekDragging;
        private bool _playing;
        private bool _locked;
        /// <summary>
        /// Set from Loaded until Unloaded; the speed handler uses it to decide whether to log.
        /// </summary>
        private bool _ready;
        private bool _muted;
        /// <summary>
        /// The last non-silent volume, which unmuting restores; it starts at full volume (1.0).
        /// </summary>
        private double _volumeBeforeMute = 1.0;

        private System.Collections.Generic.List<WebVttParser.Cue> _cues = new();
        private bool _captionsEnabled = true;
        /// <summary>
        /// The whole second the time text last showed; -1 forces the next tick to redraw the text.
        /// </summary>
        private int _lastShownSecond = -1;
        /// <summary>
        /// The caption text currently on screen, compared against each tick's caption so the
        /// overlay only changes when the cue changes.
        /// </summary>
        private string? _lastCaptionText;

        public event EventHandler<string>? Failed;

        public VideoPresentationView(PresentationViewerViewModel viewModel, ISessionTrackingService sessionTracking)
        {
            _viewModel = viewModel;
            _sessionTracking = sessionTracking;
            InitializeComponent();

            // Focus lets PreviewKeyDown receive the keyboard shortcuts. Playback starts before the
            // caption lookup, so a caption failure cannot stop the video.
            Loaded += (_, _) =>
            {
                _ready = true;
                Focus();
                StartPlayback();
                LoadCaptions();
            };

            Unloaded += (_, _) =>
            {
                _ready = false;
                StopUiTimer();
                try { VideoViewer.Stop(); VideoViewer.Source = null; }
                catch { /* MediaElement isn't disposable in WPF, but stopping releases the file */ }
            };
        }

        /// <summary>
        /// Resetting the cues first means a missing file or a thrown exception leaves no cues, so
        /// the timer shows no captions.
        /// </summary>
        private void LoadCaptions()
        {
            _cues = new System.Collections.Generic.List<WebVttParser.Cue>();
            try
            {
                var path = _viewModel.LocalFilePath;
                if (string.IsNullOrEmpty(path)) return;
                var folder = System.IO.Path.GetDirectoryName(path);
                var stem = System.IO.Path.GetFileNameWithoutExtension(path); // e.g., "intro"
                if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(stem)) return;

                // Try in priority: same-stem (.vtt, then .srt), captions.vtt, subtitles.vtt
                string? sub = null;
                // The first existing file wins; for a video at folder\intro.mp4, folder\intro.vtt
                // is checked before folder\intro.srt, then the two fixed names.
                var candidates = new[]
                {
                    System.IO.Path.Combine(folder, stem + ".vtt"),
                    System.IO.Path.Combine(folder, stem + ".srt"),
                    System.IO.Path.Combine(folder, "captions.vtt"),
                    System.IO.Path.Combine(folder, "subtitles.vtt"),
                };
                sub = candidates.FirstOrDefault(System.IO.File.Exists);
                if (sub == null)
                {
                    CcToggle.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                // The chosen file goes to WebVttParser whatever its extension, and the CC toggle
                // only appears when at least one cue was parsed.
                _cues = WebVttParser.ParseFile(sub);
                CcToggle.Visibility = _cues.Count > 0
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
                CcToggle.IsChecked = _captionsEnabled;
            }
            catch
            {
                CcToggle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turning captions off clears the overlay and forgets the last caption, so turning them
        /// back on shows the current cue on the next tick even if it has not changed.
        /// </summary>
        private void CcToggle_Click(object sender, RoutedEventArgs e)
        {
            _captionsEnabled = CcToggle.IsChecked == true;
            if (!_captionsEnabled)
            {
                SubtitleHint.Visibility = System.Windows.Visibility.Collapsed;
                SubtitleHint.Text = "";
                _lastCaptionText = null;
            }
        }

        /// <summary>
        /// Nothing happens without a local path. Volume and speed are applied before Source is set
        /// and Play is called, and the timer starts after the bar is unlocked and visible.
        /// </summary>
        private void StartPlayback()
        {
            if (string.IsNullOrEmpty(_viewModel.LocalFilePath)) return;
            VideoViewer.Volume = VideoVolumeSlider.Value;
            ApplySpeed();
            VideoViewer.Source = new Uri("file:///" + _viewModel.LocalFilePath.Replace('\\', '/'));
            VideoViewer.Play();
            SetPlaying(true);
            _locked = false;
            VideoControlsBar.Visibility = System.Windows.Visibility.Visible;
            VideoUnlockButton.Visibility = System.Windows.Visibility.Collapsed;
            StartUiTimer();
            LogEvent("play");
        }

        private void StartUiTimer()
        {
            // The timer is created once and reused. Removing the handler before adding it keeps
            // repeated starts from subscribing twice.
            _uiTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _uiTimer.Tick -= UiTimer_Tick;
            _uiTimer.Tick += UiTimer_Tick;
            _uiTimer.Start();
        }

        private void StopUiTimer()
        {
            if (_uiTimer == null) return;
            _uiTimer.Stop();
            _uiTimer.Tick -= UiTimer_Tick;
        }

        /// <summary>
        /// Skips every update until the media reports a duration, and also during a drag, so the
        /// slider maximum is never set from an unknown length.
        /// </summary>
        private void UiTimer_Tick(object? sender, EventArgs e)
        {
            if (_seekDragging || !VideoViewer.NaturalDuration.HasTimeSpan) return;
            var pos = VideoViewer.Position;
            var dur = VideoViewer.NaturalDuration.TimeSpan;
            if (dur.TotalSeconds <= 0) return;

            VideoSeekSlider.Maximum = dur.TotalSeconds;
            var posSec = pos.TotalSeconds;
            // The 0.05 s tolerance avoids rewriting the slider value, and so raising ValueChanged,
            // when it already matches the position.
            if (Math.Abs(VideoSeekSlider.Value - posSec) > 0.05) VideoSeekSlider.Value = posSec;

            // Truncation means 12.7 s and 12.2 s both count as second 12, so the time text is
            // rewritten at most once per second.
            var second = (int)posSec;
            if (second != _lastShownSecond)
            {
                _lastShownSecond = second;
                VideoTimeText.Text = FormatTime(pos) + " / " + FormatTime(dur);
            }

            // Captions: only swap when the active cue actually changes (avoid WPF re-render churn)
            if (_captionsEnabled && _cues.Count > 0)
            {
                // An empty or null caption hides the overlay; any other text is shown. Both paths
                // only run when the text differs from the last caption.
                var caption = WebVttParser.TextAt(_cues, pos);
                if (caption != _lastCaptionText)
                {
                    _lastCaptionText = caption;
                    if (string.IsNullOrEmpty(caption))
                    {
                        SubtitleHint.Visibility = System.Windows.Visibility.Collapsed;
                        SubtitleHint.Text = "";
                    }
                    else
                    {
                        SubtitleHint.Text = caption;
                        SubtitleHint.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Hours appear only from one hour on; 75 s gives "1:15" and 3725 s gives "1:02:05".
        /// </summary>
        private static string FormatTime(TimeSpan t)
            => t.TotalHours >= 1 ? t.ToString(@"h\:mm\:ss") : t.ToString(@"m\:ss");

        /// <summary>
        /// Keeps the play/pause flag and the button icon in sync; the icon shows the action a click
        /// would take, so Pause while playing.
        /// </summary>
        private void SetPlaying(bool playing)
        {
            _playing = playing;
            VideoPlayPauseIcon.Symbol = playing
                ? Wpf.Ui.Controls.SymbolRegular.Pause24
                : Wpf.Ui.Controls.SymbolRegular.Play24;
        }

        private void SetMuted(bool muted)
        {
            _muted = muted;
            VideoMuteIcon.Symbol = muted
                ? Wpf.Ui.Controls.SymbolRegular.SpeakerMute24
                : Wpf.Ui.Controls.SymbolRegular.Speaker224;
        }

        private void VideoPlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (_locked) return;
            if (_playing)
            {
                VideoViewer.Pause();
                SetPlaying(false);
                LogEvent("pause");
            }
            else
            {
                VideoViewer.Play();
                SetPlaying(true);
                LogEvent("play");
            }
        }

        /// <summary>
        /// While locked, the mouse event is marked handled so the slider cannot be grabbed.
        /// </summary>
        private void VideoSeek_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_locked) { e.Handled = true; return; }
            _seekDragging = true;
        }

        /// <summary>
        /// The seek happens only on release, using the slider value; the logged position is read
        /// back from the player.
        /// </summary>
        private void VideoSeek_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_locked) { e.Handled = true; return; }
            _seekDragging = false;
            VideoViewer.Position = TimeSpan.FromSeconds(VideoSeekSlider.Value);
            LogEvent("seek", $"{{\"position_ms\":{(long)VideoViewer.Position.TotalMilliseconds}}}");
        }

        private void VideoSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_seekDragging)
            {
                // While dragging, the text shows only the dragged time. Resetting the last second
                // makes the next tick after the drag restore the "position / duration" text.
                _lastShownSecond = -1;
                VideoTimeText.Text = FormatTime(TimeSpan.FromSeconds(e.NewValue));
            }
        }

        private void VideoVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (VideoViewer == null) return;
            // While muted, slider moves do not reach the player, but a non-silent value is still
            // remembered for unmuting.
            if (!_muted) VideoViewer.Volume = e.NewValue;
            if (e.NewValue > 0.001) _volumeBeforeMute = e.NewValue;
        }

        private void VideoMute_Click(object sender, RoutedEventArgs e)
        {
            if (_locked) return;
            if (_muted)
            {
                // Falls back to full volume if the remembered volume is zero, and moves the slider
                // to match the restored volume.
                VideoViewer.Volume = _volumeBeforeMute > 0 ? _volumeBeforeMute : 1.0;
                VideoVolumeSlider.Value = VideoViewer.Volume;
                SetMuted(false);
                LogEvent("unmute");
            }
            else
            {
                // Remembers the slider level before silencing, or 1.0 if the slider is already at
                // zero.
                _volumeBeforeMute = VideoVolumeSlider.Value > 0 ? VideoVolumeSlider.Value : 1.0;
                VideoViewer.Volume = 0;
                SetMuted(true);
                LogEvent("mute");
            }
        }

        private void VideoSkipBack_Click(object sender, RoutedEventArgs e) => SkipSeconds(-10);
        private void VideoSkipForward_Click(object sender, RoutedEventArgs e) => SkipSeconds(10);

        /// <summary>
        /// Clamps the target to the media length; at 5 s a −10 s skip gives −5 s, which becomes 0.
        /// The event logs both the delta and the resulting position.
        /// </summary>
        private void SkipSeconds(int delta)
        {
            if (_locked || !VideoViewer.NaturalDuration.HasTimeSpan) return;
            var pos = VideoViewer.Position + TimeSpan.FromSeconds(delta);
            if (pos < TimeSpan.Zero) pos = TimeSpan.Zero;
            var dur = VideoViewer.NaturalDuration.TimeSpan;
            if (pos > dur) pos = dur;
            VideoViewer.Position = pos;
            LogEvent(delta < 0 ? "skip_back" : "skip_forward",
                $"{{\"delta_s\":{delta},\"position_ms\":{(long)pos.TotalMilliseconds}}}");
        }

        /// <summary>
        /// Space, Left, Right and M map to play/pause, skip back, skip forward and mute. Marking
        /// them handled keeps them from reaching other controls.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_locked) return;
            if (e.Key == System.Windows.Input.Key.Space)
            {
                VideoPlayPause_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                SkipSeconds(-10);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                SkipSeconds(10);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.M)
            {
                VideoMute_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The combo's Tag holds the chosen speed so ApplySpeed can reapply it when playback
        /// restarts. The speed is logged only once the view is loaded.
        /// </summary>
        private void VideoSpeed_Click(object sender, RoutedEventArgs e)
        {
            // Each item carries Tag = the speed as a string ("0.5" ... "2").
            if (sender is not MenuItem mi || mi.Tag is not string tag) return;
            VideoSpeedCombo.Content = mi.Header;
            VideoSpeedCombo.Tag = tag;
            ApplySpeed();
            if (_ready) LogEvent("speed", $"{{\"speed\":{tag}}}");
        }

        private void ApplySpeed()
        {
            if (VideoSpeedCombo.Tag is not string tag) return;
            // Parsing with the invariant culture reads "0.5" correctly even where the system
            // decimal separator is a comma. A tag that does not parse leaves the speed unchanged.
            if (double.TryParse(tag,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out var value))
            {
                VideoViewer.SpeedRatio = value;
            }
        }

        private void VideoLock_Click(object sender, RoutedEventArgs e) => SetLocked(true);
        private void VideoUnlock_Click(object sender, RoutedEventArgs e) => SetLocked(false);

        /// <summary>
        /// Locking swaps the control bar for the unlock button and disables the seek slider, the
        /// play button and the speed menu. Logs "lock" or "unlock".
        /// </summary>
        private void SetLocked(bool locked)
        {
            _locked = locked;
            VideoControlsBar.Visibility = locked
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
            VideoUnlockButton.Visibility = locked
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
            VideoSeekSlider.IsEnabled = !locked;
            VideoPlayPauseButton.IsEnabled = !locked;
            VideoSpeedCombo.IsEnabled = !locked;
            LogEvent(locked ? "lock" : "unlock");
        }

        /// <summary>
        /// Sets the slider range and shows "0:00 / duration" as soon as the length is known.
        /// Setting the last second to 0 stops the first tick from redrawing the same text.
        /// </summary>
        private void VideoViewer_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (VideoViewer.NaturalDuration.HasTimeSpan)
            {
                VideoSeekSlider.Maximum = VideoViewer.NaturalDuration.TimeSpan.TotalSeconds;
                _lastShownSecond = 0;
                VideoTimeText.Text = "0:00 / " + FormatTime(VideoViewer.NaturalDuration.TimeSpan);
            }
        }

        /// <summary>
        /// Only the play state and icon change when the video ends; the timer keeps running.
        /// </summary>
        private void VideoViewer_MediaEnded(object sender, RoutedEventArgs e)
        {
            SetPlaying(false);
            LogEvent("ended");
        }

        /// <summary>
        /// Passes the media error message, or "unknown error", to listeners through Failed, then
        /// stops the timer.
        /// </summary>
        private void VideoViewer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Failed?.Invoke(this, e.ErrorException?.Message ?? "unknown error");
            StopUiTimer();
        }

        /// <summary>
        /// Sends the session id, the "video" category, the action, the file path and optional JSON
        /// data to the tracking service. It does nothing when there is no active session, and
        /// exceptions from the call are caught here.
        /// </summary>
        private void LogEvent(string action, string? data = null)
        {
            var sessionId = _viewModel.ActiveSessionId;
            if (string.IsNullOrEmpty(sessionId)) return;
            try
            {
                _sessionTracking.LogEventAsync(
                    sessionId,
                    "video",
                    action,
                    _viewModel.LocalFilePath,
                    data);
            }
            catch { }
        }
    }
}
