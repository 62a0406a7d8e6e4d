// Stand-in for Windows audio endpoints off Windows: a folder of WAV files plays the machine's devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NAudio.CoreAudioApi;

public enum DataFlow
{
    Capture = 1,
}

public enum DeviceState
{
    Active = 1,
}

public enum Role
{
    Multimedia = 1,
}

/// <summary>
/// A capture endpoint: one WAV file, named by its full path.
/// </summary>
public sealed class MMDevice : IDisposable
{
    internal MMDevice(string path) => ID = path;

    public string ID { get; }
    public string FriendlyName => Path.GetFileNameWithoutExtension(ID);

    public void Dispose()
    {
    }
}

public sealed class MMDeviceEnumerator : IDisposable
{
    public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask) =>
        CaptureFiles().Select(path => new MMDevice(path));

    public bool HasDefaultAudioEndpoint(DataFlow dataFlow, Role role) => CaptureFiles().Any();

    /// <summary>
    /// The default capture endpoint is the first file by name.
    /// </summary>
    public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) =>
        new(CaptureFiles().OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase).First());

    public MMDevice GetDevice(string id) => new(id);

    public void Dispose()
    {
    }

    private static string[] CaptureFiles() =>
        Directory.Exists(AudioEndpoints.Folder)
            ? Directory.GetFiles(AudioEndpoints.Folder, "*.wav")
            : [];
}
