/*
 * Lets the user edit a shared AppSettings object live. The constructor fills every control from
 * the settings while _loading is set. After that, each control's change handler writes its value
 * straight back into the same object and calls the onChanged callback, so the caller can reapply
 * settings at once. Combo choices are matched to enum members by each item's string Tag, which
 * must equal the member's name. The four feedback radios encode the two flags SpeechEnabled and
 * AudioCuesEnabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GuitarTunerDesktop.Audio;
using GuitarTunerDesktop.Feedback;
using SpeechMode = GuitarTunerDesktop.Feedback.SpeechMode;

namespace GuitarTunerDesktop.App;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// Held by reference and changed in place; the window keeps no copy, so there is nothing to
    /// revert when it closes.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// Called after each user-driven change, including one whose tag failed to parse and so changed
    /// nothing.
    /// </summary>
    private readonly Action _onChanged;
    /// <summary>
    /// True while controls are being filled, so handlers skip writing back the values they were
    /// just given.
    /// </summary>
    private bool _loading;

    public SettingsWindow(AppSettings settings,
                          IReadOnlyList<AudioInputDeviceInfo> devices,
                          Action onChanged)
    {
        _settings = settings;
        _onChanged = onChanged;

        // Set before InitializeComponent because initial values from markup and from
        // LoadFromSettings can raise the change handlers, which would otherwise overwrite settings
        // and call _onChanged during construction.
        _loading = true;
        InitializeComponent();
        // The advance controls are hidden, yet LoadFromSettings still selects their value.
        AdvanceLabel.Visibility = Visibility.Collapsed;
        AdvanceCombo.Visibility = Visibility.Collapsed;
        // ItemsSource must be set before LoadFromSettings so that a device index can be selected.
        DeviceCombo.ItemsSource = devices;
        LoadFromSettings(devices);
        _loading = false;

        // Move keyboard focus onto the selected tab once the window has loaded.
        Loaded += OnSettingsLoaded;
    }

    private void OnSettingsLoaded(object sender, RoutedEventArgs e)
    {
        // Queued at Input priority, below Loaded and Render, so it runs after pending layout work
        // has had a chance to generate the tab item containers.
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Input,
            () =>
            {
                var tabItem = SettingsTabs.ItemContainerGenerator.ContainerFromIndex(
                    SettingsTabs.SelectedIndex) as TabItem;
                // ContainerFromIndex returns null when the container does not exist yet; focus is
                // then left where it is.
                if (tabItem != null)
                {
                    tabItem.Focus();
                    System.Windows.Input.Keyboard.Focus(tabItem);
                }
            });
    }

    private void LoadFromSettings(IReadOnlyList<AudioInputDeviceInfo> devices)
    {
        SelectByTag(ThemeCombo, _settings.Theme.ToString());
        FontSizeSlider.Value = _settings.FontSize;
        SelectFeedbackMode(_settings.SpeechEnabled, _settings.AudioCuesEnabled);
        SelectByTag(SpeechModeCombo, _settings.SpeechMode.ToString());
        IntervalSlider.Value = _settings.AnnouncementInterval;
        ToleranceSlider.Value = _settings.InTuneCents;
        ReferenceSlider.Value = _settings.ReferenceA4;
        SelectByTag(AdvanceCombo, _settings.GuidedAdvanceBehavior.ToString());

        // Example: with devices A, B, C and a saved id equal to B's, index ends as 1. With no
        // match it stays 0, so the first device is shown while the saved id stays unchanged
        // because _loading is still true. There is no break, so if ids repeat the last match wins.
        int index = 0;
        for (int i = 0; i < devices.Count; i++)
        {
            if (devices[i].Id == _settings.InputDeviceId)
            {
                index = i;
            }
        }
        // Skipped for an empty list, which leaves the combo with no selection.
        if (devices.Count > 0)
        {
            DeviceCombo.SelectedIndex = index;
        }
    }

    /// <summary>
    /// Maps the two flags to one radio: both true checks Both, and neither true checks None.
    /// </summary>
    private void SelectFeedbackMode(bool speech, bool cues)
    {
        if (speech && cues)
        {
            FeedbackBothRadio.IsChecked = true;
        }
        else if (speech)
        {
            FeedbackSpeechRadio.IsChecked = true;
        }
        else if (cues)
        {
            FeedbackCuesRadio.IsChecked = true;
        }
        else
        {
            FeedbackNoneRadio.IsChecked = true;
        }
    }

    /// <summary>
    /// If no item's Tag matches, the current selection is kept. Every item must be a ComboBoxItem
    /// whose Tag is a string or null, or the casts throw.
    /// </summary>
    private static void SelectByTag(ComboBox combo, string tag)
    {
        foreach (ComboBoxItem item in combo.Items)
        {
            if ((string)item.Tag == tag)
            {
                combo.SelectedItem = item;
                return;
            }
        }
    }

    private static string TagOf(ComboBox combo)
    {
        // Returns an empty string when nothing is selected or the tag is not a string. The
        // callers' Enum.TryParse then fails and the setting is left unchanged.
        return (combo.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty;
    }

    private void ThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading)
        {
            return;
        }
        if (Enum.TryParse(TagOf(ThemeCombo), out AppTheme theme))
        {
            _settings.Theme = theme;
        }
        _onChanged();
    }

    private void FontSizeSlider_ValueChanged(object sender,
                                             RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading)
        {
            return;
        }
        _settings.FontSize = e.NewValue;
        _onChanged();
    }

    // Keyboard focus moving onto a radio should select it.
    private void FeedbackGroup_GotKeyboardFocus(object sender,
                                                KeyboardFocusChangedEventArgs e)
    {
        // The IsChecked test stops an already checked radio from being set again.
        if (e.NewFocus is RadioButton rb && rb.IsChecked != true)
        {
            rb.IsChecked = true;
        }
    }

    private void FeedbackMode_Changed(object sender, RoutedEventArgs e)
    {
        // Runs before the _loading check so the tab order also matches the radio checked during
        // load.
        UpdateFeedbackTabStops();
        if (_loading)
        {
            return;
        }
        // Both is the only radio that sets both flags; None leaves both false.
        _settings.SpeechEnabled = FeedbackBothRadio.IsChecked == true
                                  || FeedbackSpeechRadio.IsChecked == true;
        _settings.AudioCuesEnabled = FeedbackBothRadio.IsChecked == true
                                     || FeedbackCuesRadio.IsChecked == true;
        _onChanged();
    }

    // The checked radio comes first in the tab order.
    private void UpdateFeedbackTabStops()
    {
        // Normally exactly one radio holds 0, so Tab enters the group on the checked one.
        FeedbackBothRadio.TabIndex = FeedbackBothRadio.IsChecked == true ? 0 : 1;
        FeedbackSpeechRadio.TabIndex = FeedbackSpeechRadio.IsChecked == true ? 0 : 1;
        FeedbackCuesRadio.TabIndex = FeedbackCuesRadio.IsChecked == true ? 0 : 1;
        FeedbackNoneRadio.TabIndex = FeedbackNoneRadio.IsChecked == true ? 0 : 1;
    }

    private void SpeechModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading)
        {
            return;
        }
        if (Enum.TryParse(TagOf(SpeechModeCombo), out SpeechMode mode))
        {
            _settings.SpeechMode = mode;
        }
        _onChanged();
    }

    private void IntervalSlider_ValueChanged(object sender,
                                             RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading)
        {
            return;
        }
        _settings.AnnouncementInterval = e.NewValue;
        _onChanged();
    }

    private void ToleranceSlider_ValueChanged(object sender,
                                              RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading)
        {
            return;
        }
        _settings.InTuneCents = e.NewValue;
        _onChanged();
    }

    private void ReferenceSlider_ValueChanged(object sender,
                                              RoutedPropertyChangedEventArgs<double> e)
    {
        if (_loading)
        {
            return;
        }
        _settings.ReferenceA4 = e.NewValue;
        _onChanged();
    }

    private void ReferencePreset_Click(object sender, RoutedEventArgs e)
    {
        // Tag holds the preset frequency as text and is parsed with the current culture; a tag
        // that fails to parse is ignored. Setting the slider raises its ValueChanged event rather
        // than writing _settings here, so a preset follows the same path as dragging.
        if (sender is Button button
            && double.TryParse(button.Tag as string, out double value))
        {
            ReferenceSlider.Value = value;
        }
    }

    private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading)
        {
            return;
        }
        // Items come from the devices list given to the constructor, so this test normally passes.
        // A null selection leaves the saved id alone but still notifies.
        if (DeviceCombo.SelectedItem is AudioInputDeviceInfo device)
        {
            _settings.InputDeviceId = device.Id;
        }
        _onChanged();
    }

    private void AdvanceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading)
        {
            return;
        }
        if (Enum.TryParse(TagOf(AdvanceCombo), out AdvanceBehavior behavior))
        {
            _settings.GuidedAdvanceBehavior = behavior;
        }
        _onChanged();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        // Settings were already written as each control changed, so closing needs no save step.
        Close();
    }
}
