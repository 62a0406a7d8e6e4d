/*
 * Lists the active capture endpoints as id and name pairs sorted by name, and reports the id of
 * the default multimedia capture endpoint, or null when there is none. Each method creates and
 * disposes its own enumerator.
 */
using NAudio.CoreAudioApi;

namespace GuitarTunerDesktop.Audio;

public readonly record struct AudioInputDeviceInfo(string Id, string FriendlyName)
{
    public override string ToString() => FriendlyName;
}

public sealed class CaptureDeviceService
{
    public IReadOnlyList<AudioInputDeviceInfo> GetInputDevices()
    {
        using var enumerator = new MMDeviceEnumerator();
        var devices = new List<AudioInputDeviceInfo>();

        foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
        {
            // Each device is disposed as soon as its id and name are copied into the value record.
            using var _ = device;
            devices.Add(new AudioInputDeviceInfo(device.ID, device.FriendlyName));
        }

        // Sorting ignores case under the current culture.
        return devices
            .OrderBy(d => d.FriendlyName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    public string? GetDefaultInputDeviceId()
    {
        using var enumerator = new MMDeviceEnumerator();
        // With no default capture device the method returns null instead of asking for the
        // endpoint.
        if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia))
        {
            return null;
        }

        using var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
        return device.ID;
    }
}
