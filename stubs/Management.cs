// Stand-in for WMI's ManagementObject (System.Management), which Mono does not implement: a disk's VolumeSerialNumber is the root filesystem's id.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public ManagementObject(string path) { }

        public object this[string propertyName] => properties[propertyName];

        // The stand-in holds nothing to release.
        public void Dispose() { }

        // The serial number is the low 32 bits of what `stat -f -c %i /` prints, as eight upper-case hex digits.
        public void Get()
        {
            var stat = Process.Start(new ProcessStartInfo("stat", "-f -c %i /") { UseShellExecute = false, RedirectStandardOutput = true });
            var fileSystemId = stat.StandardOutput.ReadToEnd().Trim();
            stat.WaitForExit();
            if (stat.ExitCode != 0) throw new InvalidOperationException($"stat exited with {stat.ExitCode}");
            properties["VolumeSerialNumber"] = (ulong.Parse(fileSystemId, NumberStyles.HexNumber) & 0xFFFFFFFF).ToString("X8");
        }
    }
}
