// Stand-in for the DeviceId.Windows package, which is not served here. Holds only the members
// that ProductDeviceIdReportThread calls: OnWindows runs its action only on Windows, and
// AddWindowsDeviceId adds the Windows device id read from the registry as a component.
using Microsoft.Win32;

namespace DeviceId;

public static class WindowsDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            windowsBuilder(new WindowsDeviceIdBuilder(builder));
        }

        return builder;
    }
}

public class WindowsDeviceIdBuilder
{
    private readonly DeviceIdBuilder _baseBuilder;

    public WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
    {
        _baseBuilder = baseBuilder;
    }

    public WindowsDeviceIdBuilder AddWindowsDeviceId()
    {
        _baseBuilder.AddComponent("WindowsDeviceId", new RegistryValueDeviceIdComponent(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\SQMClient", "MachineId"));
        return this;
    }
}

public class RegistryValueDeviceIdComponent : IDeviceIdComponent
{
    private readonly string _keyName;
    private readonly string _valueName;

    public RegistryValueDeviceIdComponent(string keyName, string valueName)
    {
        _keyName = keyName;
        _valueName = valueName;
    }

    public string GetValue()
    {
        return Registry.GetValue(_keyName, _valueName, null)?.ToString() ?? string.Empty;
    }
}
