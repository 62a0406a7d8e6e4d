using System;
using System.Runtime.InteropServices;
using System.Windows;
using GuitarTunerDesktop.Core;
using GuitarTunerDesktop.Feedback;

namespace GuitarTunerDesktop.App;

/// <summary>
/// Keeps the system and display awake while enabled.
/// Repeated Enable or Disable calls are ignored, so pairing Enable/Disable is balanced.
/// </summary>
internal static class KeepAwake
{
    [Flags]
    private enum ExecutionState : uint
    {
        Continuous = 0x80000000,
        SystemRequired = 0x00000001,
        DisplayRequired = 0x00000002
    }

    [DllImport("kernel32.dll")]
    private static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

    private static bool _active;
    /// <summary>
    /// The _active guard makes repeated Enable calls a no-op, so one Disable always ends the
    /// request.
    /// </summary>
    public static void Enable()
    {
        if (_active) return;
        // Continuous keeps the flags in force until changed; SystemRequired blocks sleep and
        // DisplayRequired keeps the screen on.
        SetThreadExecutionState(ExecutionState.Continuous | ExecutionState.SystemRequired | ExecutionState.DisplayRequired);
        _active = true;
    }
    public static void Disable()
    {
        if (!_active) return;
        // Continuous alone clears the earlier requirements and lets the system idle normally
        // again.
        SetThreadExecutionState(ExecutionState.Continuous);
        _active = false;
    }
}

public partial class App : System.Windows.Application
{
}
