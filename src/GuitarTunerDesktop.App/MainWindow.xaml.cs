/*
 * Runs the tuner's main window: it opens a WasapiAudioInput on a capture device, passes each
 * captured frame to a TunerEngine, and queues the resulting snapshot onto the window's dispatcher,
 * where Render updates the note text, drives spoken and audio feedback and steps the guided string
 * picker. Settings are loaded at startup and edited through a dialog whose callback pushes changes
 * into the running engine and feedback. They are saved to a JSON file on close, after the Settings
 * dialog and after first-run guidance. Capture starts in StartDevice and stops in StopInput, which
 * swap _engine so that renders queued for a replaced engine are dropped. ScreenReaderAnnouncer
 * raises UI Automation notifications, and SettingsStorageService reads, resets and writes the
 * settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GuitarTunerDesktop.Audio;
using GuitarTunerDesktop.Core;
using GuitarTunerDesktop.Feedback;

namespace GuitarTunerDesktop.App;

public partial class MainWindow : Window, IAnnouncer
{
    /// <summary>
    /// Routed commands owned by this window. Each has an Executed handler below, and the button
    /// captions name Ctrl+Space and Ctrl+G as shortcuts for pause and mode.
    /// </summary>
    public static readonly RoutedCommand OpenSettingsCommand = new("OpenSettings", typeof(MainWindow));
    public static readonly RoutedCommand TogglePauseCommand = new("TogglePause", typeof(MainWindow));
    public static readonly RoutedCommand OpenReferenceTonesCommand = new("OpenReferenceTones", typeof(MainWindow));
    public static readonly RoutedCommand ToggleModeCommand = new("ToggleMode", typeof(MainWindow));
    public static readonly RoutedCommand SendFeedbackCommand = new("SendFeedback", typeof(MainWindow));

    // The base feedback URL (product, version, edition and OS are appended).
    private const string FeedbackBaseUrl = "https://talretix.com/feedback/";

    // How long an auto-advance needs to see a sustained in-tune reading.
    private static readonly TimeSpan AutoAdvanceHold = TimeSpan.FromSeconds(1.2);

    /// <summary>
    /// Supplies the device list and the default device id to StartDevice and to the Settings
    /// dialog.
    /// </summary>
    private readonly CaptureDeviceService _devices = new();
    private readonly SettingsStorageService _storage = new();
    /// <summary>
    /// The running capture device, or null while stopped; StopInput unhooks and disposes it.
    /// </summary>
    private WasapiAudioInput? _input;
    /// <summary>
    /// Replaced on every successful StartDevice and nulled by StopInput. OnFrameAvailable compares
    /// against it to discard renders meant for an engine that is gone.
    /// </summary>
    private TunerEngine? _engine;
    /// <summary>
    /// The device actually opened, which may differ from the requested one. ApplySettings compares
    /// it with the saved id to decide whether to restart capture.
    /// </summary>
    private string? _activeDeviceId;
    private AppSettings _settings = new();
    private AudioCueCoordinator? _cues;
    private FeedbackController? _feedback;
    /// <summary>
    /// Set while code moves the threshold slider itself, so that ThresholdSlider_ValueChanged does
    /// not write a rounded value back into settings.
    /// </summary>
    private bool _suppressThresholdEvent;
    /// <summary>
    /// True only after the user pauses; Help uses it to decide whether to restart capture when it
    /// closes.
    /// </summary>
    private bool _isPaused;

    // The in-tune input threshold, shown to people in dB on the normalised -1..1
    // scale — not as a raw amplitude, which means nothing to them.
    private const double ThresholdMinDb = -46;
    private const double ThresholdMaxDb = -18;

    private bool _guidedMode;
    private TuningTarget? _currentTarget;
    /// <summary>
    /// Only assigned in ApplySettings, so it keeps its default value until the Settings dialog
    /// applies once.
    /// </summary>
    private AdvanceBehavior _advanceBehavior;
    /// <summary>
    /// UTC time of the first Locked reading in the current episode, used only by the AutoOnLock
    /// hold.
    /// </summary>
    private DateTime? _lockHeldSince;
    /// <summary>
    /// True while an AutoOnConfirm announcement waits for Enter in TargetList_KeyDown.
    /// </summary>
    private bool _awaitingConfirm;

    // One auto-advance per lock episode: set once the string has been handled, reset
    // when the needle leaves the lock.
    private bool _lockEpisodeHandled;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Closed += OnClosed;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Settings must be loaded first, because the theme, the slider, feedback and the device
        // choice below all read them.
        _settings = _storage.Load();
        ThemeManager.Apply(_settings.Theme);
        ThemeManager.ApplyFontSize(_settings.FontSize);
        // The slider is set from the stored amplitude. Suppression stops that programmatic change
        // from being turned back into a rounded threshold.
        _suppressThresholdEvent = true;
        ThresholdSlider.Value = Math.Round(ThresholdToDb(_settings.InputThreshold));
        ThresholdValueText.Text = $"{ThresholdSlider.Value:0} dB";
        _suppressThresholdEvent = false;

        Title = "Centsability — Beta";
        ModeButton.Visibility = Visibility.Collapsed;
        ReferenceTonesButton.Visibility = Visibility.Collapsed;

        // Feedback is built before ApplyFeedbackSettings, which does nothing while _feedback is
        // null.
        _cues = new AudioCueCoordinator(44100);
        _feedback = new FeedbackController(this, _cues);
        ApplyFeedbackSettings();
        StartDevice(_settings.InputDeviceId);
        // Runs after StartDevice so the new engine gets its target cleared and the guided panel
        // starts collapsed. No announcement is made.
        SetGuidedMode(false, announce: false);
        // The first time the app has a chance to explain itself, say where the
        // microphone settings live in case listening doesn't start.
        if (!_settings.HasSeenMicGuidance)
        {
            ShowFirstRunMicGuidance();
            // Saved straight away rather than only at close, so the guidance is not shown again
            // even if the window never closes normally.
            _settings.HasSeenMicGuidance = true;
            _storage.Save(_settings);
        }
    }

    private void OnClosed(object sender, EventArgs e)
    {
        // Settings are written before capture is torn down. StopInput also turns KeepAwake off.
        _storage.Save(_settings);
        StopInput();
        _feedback?.Dispose();
        _feedback = null;
        _cues = null;
    }

    /// <summary>
    /// The window is handed to FeedbackController, and its own messages go out as screen reader
    /// notifications raised from this element.
    /// </summary>
    public void Announce(string message) => ScreenReaderAnnouncer.Announce(this, message);

    private void PauseButton_Click(object sender, RoutedEventArgs e) => TogglePause();

    private void TogglePause_Executed(object sender, ExecutedRoutedEventArgs e) => TogglePause();

    /// <summary>
    /// Resuming reopens the saved device instead of reusing the old one, because pausing disposes
    /// the input and engine. Pausing also silences feedback and sets the status text, which
    /// OnFrameAvailable's engine check keeps from being overwritten by queued renders.
    /// </summary>
    private void TogglePause()
    {
        if (_isPaused)
        {
            _isPaused = false;
            PauseButton.Content = "Pause tuning (Ctrl+Space)";
            StartDevice(_settings.InputDeviceId);
            return;
        }

        _isPaused = true;
        StopInput();
        _feedback?.Silence();
        PauseButton.Content = "Resume tuning (Ctrl+Space)";
        StatusText.Text = "Paused";
    }

    private void ModeButton_Click(object sender, RoutedEventArgs e) => ToggleGuidedMode();

    private void ToggleMode_Executed(object sender, ExecutedRoutedEventArgs e) => ToggleGuidedMode();

    private void ToggleGuidedMode()
    {
        Announce("Guided tuning is in Centsability Premium.");
    }

    /// <summary>
    /// Records the mode in settings as well as in the field. Leaving guided mode clears both the
    /// window's target and the engine's TargetMidi, so readings are chromatic again.
    /// </summary>
    private void SetGuidedMode(bool guided, bool announce)
    {
        _guidedMode = guided;
        _settings.GuidedTuningMode = guided;
        ModeButton.Content = guided ? "Tuning mode: Guided (Ctrl+G)" : "Tuning mode: Chromatic (Ctrl+G)";
        GuidedPanel.Visibility = guided ? Visibility.Visible : Visibility.Collapsed;

        if (!guided)
        {
            _currentTarget = null;
            if (_engine is not null)
            {
                _engine.TargetMidi = null;
            }

            if (announce)
            {
                Announce("Chromatic tuning.");
            }

            return;
        }

        // With nothing selected, setting index 0 raises SelectionChanged, which calls ApplyTarget.
        // An existing selection raises no event, so ApplyTarget is called directly.
        if (TargetList.SelectedIndex < 0)
        {
            TargetList.SelectedIndex = 0;
        }
        else
        {
            ApplyTarget();
        }

        if (announce)
        {
            Announce("Guided tuning. Choose an instrument and tuning, then pick a string.");
            // Focus is queued at Input priority so it runs after the panel has just become
            // visible.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () => GuidedInstrumentCombo.Focus());
        }
    }

    private void TargetList_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyTarget();

    /// <summary>
    /// Points the engine at the chosen string and resets all lock-episode state, so a hold or
    /// pending Enter from the previous string cannot advance the new one.
    /// </summary>
    private void ApplyTarget()
    {
        if (TargetList.SelectedItem is not TuningTarget target)
        {
            return;
        }

        _currentTarget = target;
        if (_engine is not null)
        {
            _engine.TargetMidi = target.Midi;
        }

        _lockHeldSince = null;
        _awaitingConfirm = false;
        _lockEpisodeHandled = false;
    }

    // ---- Guided picker ----

    private void SelectSavedGuidedProfile()
    {
        // Finds the saved instrument by name and falls back to the first group. Setting
        // SelectedIndex then drives the chain of picker handlers below.
        var groups = TuningProfiles.GuidedGroups;
        var groupIndex = 0;
        if (_settings.GuidedInstrument is { } savedGroup)
        {
            for (var i = 0; i < groups.Count; i++)
            {
                if (groups[i].Name == savedGroup)
                {
                    groupIndex = i;
                    break;
                }
            }
        }

        GuidedInstrumentCombo.SelectedIndex = groupIndex;
    }

    /// <summary>
    /// First link of the picker chain. Choosing an instrument swaps in its tunings and selects the
    /// saved tuning by name, or the first one. That selection fires
    /// GuidedTuningCombo_SelectionChanged, which fills TargetList, which in turn fires ApplyTarget.
    /// </summary>
    private void GuidedInstrumentCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (GuidedInstrumentCombo.SelectedItem is not TuningGroup group)
        {
            return;
        }

        // Store the instrument by identity — its name — not by a position that shifts
        // whenever the library grows.
        _settings.GuidedInstrument = group.Name;
        var tuningIndex = 0;
        if (_settings.GuidedTuning is { } saved)
        {
            for (var i = 0; i < group.Tunings.Count; i++)
            {
                if (group.Tunings[i].Name == saved)
                {
                    tuningIndex = i;
                    break;
                }
            }
        }

        GuidedTuningCombo.ItemsSource = group.Tunings;
        GuidedTuningCombo.SelectedIndex = tuningIndex;
    }

    private void GuidedTuningCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (GuidedTuningCombo.SelectedItem is not TuningProfile profile)
        {
            return;
        }

        _settings.GuidedTuning = profile.Name;
        TargetList.ItemsSource = profile.Targets;
        // An empty profile leaves TargetList with no selection, so no target is applied.
        if (profile.Targets.Count > 0)
        {
            TargetList.SelectedIndex = 0;
        }
    }

    // Advances the picker when the needle has been locked on the current string for a
    // short hold. Called from Render for each snapshot.
    private void HandleAutoAdvance(TunerSnapshot snapshot)
    {
        if (!_guidedMode || _advanceBehavior == AdvanceBehavior.Manual)
        {
            return;
        }

        // Any reading that is not Locked ends the lock episode. This clears the hold timer and any
        // pending Enter confirmation, so the next lock starts fresh.
        if (snapshot.State != TunerState.Locked)
        {
            _lockHeldSince = null;
            _awaitingConfirm = false;
            _lockEpisodeHandled = false;
            return;
        }

        // Keeps one hold from triggering more than one announcement or advance.
        if (_lockEpisodeHandled)
        {
            // This string has already been dealt with; wait for the needle to leave the
            // lock rather than advancing again on the same hold.
            return;
        }

        var noteName = _currentTarget?.NoteName ?? string.Empty;
        // True on the final entry. For example, with six strings the index must be 5 or more. An
        // empty list, where Count - 1 is -1, also counts as last.
        var onLastString = TargetList.SelectedIndex >= TargetList.Items.Count - 1;

        // AutoOnConfirm acts on the first Locked reading, with no hold. It announces, then either
        // finishes or waits for Enter.
        if (_advanceBehavior == AdvanceBehavior.AutoOnConfirm)
        {
            _lockEpisodeHandled = true;
            if (onLastString)
            {
                Announce($"{noteName} in tune. All strings done.");
            }
            else
            {
                _awaitingConfirm = true;
                Announce($"{noteName} in tune. Press Enter for the next string.");
            }

            return;
        }

        // AutoOnLock: advance once the lock has held, without needing a keypress.
        _lockHeldSince ??= DateTime.UtcNow;
        if (DateTime.UtcNow - _lockHeldSince.Value < AutoAdvanceHold)
        {
            return;
        }

        _lockEpisodeHandled = true;
        if (onLastString)
        {
            Announce($"{noteName} in tune. All strings done.");
            return;
        }

        Announce($"{noteName} in tune.");
        // Changing SelectedIndex raises SelectionChanged, so ApplyTarget resets the episode flags
        // for the next string.
        AdvanceToNextTarget();
    }

    /// <summary>
    /// Stops at the end of the list rather than wrapping around.
    /// </summary>
    private void AdvanceToNextTarget()
    {
        if (TargetList.SelectedIndex < TargetList.Items.Count - 1)
        {
            TargetList.SelectedIndex++;
        }
    }

    // Confirm after a lock holds: pressing Enter moves on to the next string.
    private void TargetList_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter is only taken when a confirmation is pending. Other keys, and Enter at other
        // times, pass through to the list.
        if (!_awaitingConfirm || e.Key != Key.Enter)
        {
            return;
        }

        _awaitingConfirm = false;
        AdvanceToNextTarget();
        // Marking the key handled stops it from reaching other handlers after the advance.
        e.Handled = true;
    }

    private void OpenReferenceTones_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        Announce("Reference tones are in Centsability Premium.");
    }

    private void SendFeedback_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Each query value is escaped separately, so spaces and parentheses in the OS text stay
        // valid in the URL.
        var url = $"{FeedbackBaseUrl}?product=guitar-tuner" +
                  $"&v={Uri.EscapeDataString(AppVersion())}" +
                  $"&edition={Uri.EscapeDataString(Features.EditionName.ToLowerInvariant())}" +
                  $"&os={Uri.EscapeDataString(OsDescription())}";
        // Shell launch can throw, for example when no handler is registered. The error goes to the
        // status line and is also announced.
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            StatusText.Text = $"Couldn't open the feedback page: {ex.Message}";
            Announce("Couldn't open the feedback page. Visit talretix.com/feedback in your browser.");
        }
    }

    private static string AppVersion() =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "unknown";

    private static string OsDescription()
    {
        var version = Environment.OSVersion.Version;
        // Build 22000 and above is labelled Windows 11. For example, build 22000 gives "Windows 11
        // (build 22000)", and any lower build is labelled Windows 10.
        var family = version.Build >= 22000 ? "Windows 11" : "Windows 10";
        return $"{family} (build {version.Build})";
    }

    private void OpenSettings_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var devices = _devices.GetInputDevices();
        // The dialog edits _settings in place and calls ApplySettings to push changes live.
        // ShowDialog blocks until it closes, and then the settings are saved.
        var settingsWindow = new SettingsWindow(_settings, devices, ApplySettings) { Owner = this };
        settingsWindow.ShowDialog();
        _storage.Save(_settings);
    }

    private void OpenHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Mic capture pauses while help is open, just like the Settings dialog.
        var wasListening = !_isPaused;
        StopInput();
        _feedback?.Silence();
        StatusText.Text = "Help open — live tuning paused.";

        new HelpWindow { Owner = this }.ShowDialog();

        if (wasListening)
        {
            StartDevice(_settings.InputDeviceId);
        }
        else
        {
            StatusText.Text = "Paused";
        }
    }

    /// <summary>
    /// Callback for the Settings dialog. It copies the edited values into the live engine, the
    /// feedback settings and the advance behaviour.
    /// </summary>
    private void ApplySettings()
    {
        ThemeManager.Apply(_settings.Theme);
        ThemeManager.ApplyFontSize(_settings.FontSize);

        if (_engine is not null)
        {
            _engine.ReferenceA4 = _settings.ReferenceA4;
            _engine.InTuneCents = _settings.InTuneCents;
            _engine.SignalThreshold = _settings.InputThreshold;
        }

        _advanceBehavior = _settings.GuidedAdvanceBehavior;

        var thresholdDb = Math.Round(ThresholdToDb(_settings.InputThreshold));
        // The slider is only moved when the rounded dB differs by more than half a step. This
        // avoids a redundant write, and suppression keeps the stored amplitude from being
        // re-rounded.
        if (Math.Abs(ThresholdSlider.Value - thresholdDb) > 0.5)
        {
            _suppressThresholdEvent = true;
            ThresholdSlider.Value = thresholdDb;
            ThresholdValueText.Text = $"{thresholdDb:0} dB";
            _suppressThresholdEvent = false;
        }

        ApplyFeedbackSettings();

        // Capture restarts only for a real device change and never while paused; a paused session
        // picks up the new device on resume.
        if (!_isPaused && _settings.InputDeviceId != _activeDeviceId)
        {
            StartDevice(_settings.InputDeviceId);
        }
    }

    private void ApplyFeedbackSettings()
    {
        if (_feedback is null)
        {
            return;
        }

        var feedback = _feedback.Settings;
        feedback.SpeechEnabled = _settings.SpeechEnabled;
        feedback.SpeechMode = _settings.SpeechMode;
        feedback.AnnouncementIntervalSeconds = _settings.AnnouncementInterval;
        feedback.AudioCuesEnabled = _settings.AudioCuesEnabled;
    }

    /// <summary>
    /// Maps slider dB to amplitude after clamping to -46..-18. For example, -40 dB gives 0.01, -18
    /// gives about 0.126 and -46 about 0.005.
    /// </summary>
    private static double DbToThreshold(double db) => Math.Pow(10, Math.Clamp(db, ThresholdMinDb, ThresholdMaxDb) / 20);

    private static double ThresholdToDb(double rms) =>
        rms <= 0 ? ThresholdMinDb : Math.Clamp(20 * Math.Log10(rms), ThresholdMinDb, ThresholdMaxDb);

    private void StartDevice(string? requestedId)
    {
        // The current device is always released first, so a failure below leaves nothing running
        // and _engine null.
        StopInput();
        var devices = _devices.GetInputDevices();
        if (devices.Count == 0)
        {
            StatusText.Text = "No audio input device found. Connect a microphone or interface and reopen.";
            return;
        }

        string targetId;
        // Uses the requested device only if it is still present. Otherwise it takes the system
        // default, and failing that the first device listed.
        if (requestedId is not null && devices.Any(device => device.Id == requestedId))
        {
            targetId = requestedId;
        }
        else
        {
            targetId = _devices.GetDefaultInputDeviceId() ?? devices[0].Id;
        }

        try
        {
            var input = new WasapiAudioInput(targetId);
            input.FrameAvailable += OnFrameAvailable;
            try
            {
                input.Start();
            }
            catch
            {
                // A failed start still holds what it opened, and nothing else will release it.
                input.FrameAvailable -= OnFrameAvailable;
                input.Dispose();
                throw;
            }

            // The engine is created only after Start succeeds, using the device's actual sample
            // rate. The initializer applies the saved reference, threshold and in-tune window.
            _engine = new TunerEngine(input.SampleRate, 440, requiredStableFrames: 3)
            {
                ReferenceA4 = _settings.ReferenceA4,
                SignalThreshold = _settings.InputThreshold,
                InTuneCents = _settings.InTuneCents
            };
            // Carries the guided target over to the new engine, since every restart replaces the
            // engine.
            if (_guidedMode && _currentTarget is { } target)
            {
                _engine.TargetMidi = target.Midi;
            }
            _input = input;
            _activeDeviceId = targetId;
            // Stores the device actually opened, so a fallback becomes the saved choice and
            // ApplySettings sees no change.
            _settings.InputDeviceId = targetId;
            StatusText.Text = "Listening… play a note.";
            KeepAwake.Enable();
        }
        catch (Exception ex) when (IsMicAccessDenied(ex))
        {
            // Blocked microphone access stops a tuner cold; say exactly where to fix it
            // rather than showing a raw COM error.
            StatusText.Text = "Microphone access is blocked. In Windows Settings → Privacy & " +
                              "security → Microphone, turn on \"Microphone access\" and " +
                              "\"Let desktop apps access your microphone\", then press Ctrl+Space to resume.";
            Announce(StatusText.Text);
        }
        catch (Exception ex)
        {
            // Any other start failure shows the exception message, and the window stays stopped.
            StatusText.Text = $"Could not start input: {ex.Message}";
        }
    }

    private void StopInput()
    {
        KeepAwake.Disable();
        if (_input is not null)
        {
            _input.FrameAvailable -= OnFrameAvailable;
            _input.Dispose();
            _input = null;
        }

        // Dropping the engine is what makes OnFrameAvailable and any queued render ignore frames
        // from the old device.
        _engine = null;
        _activeDeviceId = null;
    }

    private static bool IsMicAccessDenied(Exception ex) =>
        ex is UnauthorizedAccessException ||
        (ex is System.Runtime.InteropServices.COMException com &&
         unchecked((uint)com.HResult) == 0x80070005);

    private void ShowFirstRunMicGuidance()
    {
        MessageBox.Show(
            this,
            "Centsability listens to your instrument through a microphone or audio interface.\n\n" +
            "If Windows asks, allow microphone access. If the tuner never detects sound, open\n" +
            "Windows Settings → Privacy & security → Microphone and turn on both\n" +
            "\"Microphone access\" and \"Let desktop apps access your microphone\".\n\n" +
            "This message is shown only once.",
            "Microphone access",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void OnFrameAvailable(object? sender, AudioFrameEventArgs e)
    {
        // The engine is copied once so that processing and the later identity check use the same
        // instance, even if _engine is swapped meanwhile.
        var engine = _engine;
        if (engine is null)
        {
            return;
        }

        // Pitch processing runs in the event's own context; only the UI update is queued to the
        // dispatcher.
        var snapshot = engine.Process(e.Samples);
        // A render still queued when StopInput or a restart replaces the engine is dropped, so it
        // cannot overwrite the paused status or feed cues after Silence.
        Dispatcher.BeginInvoke(() =>
        {
            if (_engine == engine)
            {
                Render(snapshot);
            }
        });
    }

    private void Render(TunerSnapshot snapshot)
    {
        // Feedback sees every snapshot first, then the auto-advance logic, then the on-screen
        // text.
        _feedback?.Process(snapshot);
        HandleAutoAdvance(snapshot);
        if (snapshot.NoteName is null)
        {
            // With no detected note, guided mode keeps showing the target string's note instead of
            // a dash.
            NoteText.Text = _guidedMode && _currentTarget is { } target ? target.NoteName : "—";
            CentsText.Text = StatusForSilentState(snapshot.State);
            StatusText.Text = _guidedMode && _currentTarget is { } targetForStatus
                ? $"Target {targetForStatus.NoteName} — {CentsText.Text}"
                : CentsText.Text;
        }
        else
        {
            NoteText.Text = snapshot.NoteName;
            CentsText.Text = FeedbackController.DescribeOffset(snapshot);
            StatusText.Text = $"{snapshot.NoteName} — {CentsText.Text}";
        }
    }

    /// <summary>
    /// States not listed, including NoPitch, show "Listening…".
    /// </summary>
    private static string StatusForSilentState(TunerState state) => state switch
    {
        TunerState.Idle => "Play a note",
        TunerState.WeakSignal => "Too quiet — play louder or lower the threshold",
        TunerState.NoPitch => "Listening…",
        _ => "Listening…"
    };

    private void ThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Guards against the event being raised while the XAML is still loading, before
        // ThresholdValueText is assigned.
        if (ThresholdValueText is not null)
        {
            ThresholdValueText.Text = $"{e.NewValue:0} dB";
        }

        if (_suppressThresholdEvent)
        {
            return;
        }

        // A user drag converts the whole-dB value to an amplitude and applies it live. For
        // example, -30 dB stores about 0.0316.
        var rms = DbToThreshold(e.NewValue);
        _settings.InputThreshold = rms;
        if (_engine is not null)
        {
            _engine.SignalThreshold = rms;
        }
    }
}

public static class ScreenReaderAnnouncer
{
    /// <summary>
    /// All notifications share one activity id, so with ImportantMostRecent a newer message can
    /// replace a pending one.
    /// </summary>
    private const string ActivityId = "GuitarTunerLiveTuning";

    public static void Announce(UIElement source, string message)
    {
        // Empty or whitespace messages are skipped instead of raising a blank notification.
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        // Uses the element's existing automation peer, or creates one if none exists yet.
        var peer = UIElementAutomationPeer.FromElement(source) ?? UIElementAutomationPeer.CreatePeerForElement(source);
        peer?.RaiseNotificationEvent(
            AutomationNotificationKind.Other,
            AutomationNotificationProcessing.ImportantMostRecent,
            message,
            ActivityId);
    }
}

public sealed class SettingsStorageService
{
    private const string FileName = "settings.json";

    // The Free and Paid builds keep their settings in separate folders.
    private static readonly string AppDataRoot =
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    private static readonly string PaidDir = Path.Combine(AppDataRoot, "GuitarTunerDesktop");
    private static readonly string FreeDir = Path.Combine(AppDataRoot, "GuitarTunerFree");

    /// <summary>
    /// Settings are read from and written to the GuitarTunerFree folder under the roaming
    /// application data folder.
    /// </summary>
    private static readonly string SettingsDirectory = FreeDir;
    private static readonly string FilePath = Path.Combine(SettingsDirectory, FileName);

    /// <summary>
    /// Enums are written by name, so stored values do not depend on the numeric order of enum
    /// members.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// A missing or unreadable file yields defaults. Sanitize then runs on both loaded and default
    /// settings.
    /// </summary>
    public AppSettings Load()
    {
        var settings = LoadFrom(FilePath);
        settings ??= new AppSettings();
        Sanitize(settings);
        return settings;
    }

    /// <summary>
    /// Every write error is ignored, so a read-only or locked folder never interrupts closing or
    /// leaving a dialog.
    /// </summary>
    public void Save(AppSettings settings)
    {
        try
        {
            Directory.CreateDirectory(SettingsDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, Options));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns null both when the file is absent and when reading or parsing throws.
    /// </summary>
    private static AppSettings? LoadFrom(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), Options);
            }
        }
        catch
        {
            // Settings are best-effort; a corrupt file must not stop the app starting.
        }

        return null;
    }

    /// <summary>
    /// Runs on every load, so a file saved with guided mode on still starts in chromatic mode.
    /// </summary>
    private static void Sanitize(AppSettings settings)
    {
        // Guided mode has no profiles in the Free build, so it can't start enabled.
        settings.GuidedTuningMode = false;
    }
}
