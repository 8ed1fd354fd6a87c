/*
 * Stand-in for Windows' WMI (System.Management), which Mono does not implement. Only the members
 * that Setup.FingerPrint calls: ManagementClass(string), GetInstances() and ManagementObject[string].
 * It answers the classes and properties that FingerPrint reads from this machine's /proc/cpuinfo,
 * /sys/class/dmi/id and /sys/block, and null for what it does not know.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObject[] GetInstances()
        {
            switch (path)
            {
                case "Win32_Processor":
                    return new[] { Processor() };
                case "Win32_BIOS":
                    return new[] { new ManagementObject(new Dictionary<string, object>
                    {
                        { "Manufacturer", Dmi("bios_vendor") },
                        { "SMBIOSBIOSVersion", Dmi("bios_version") },
                        { "SerialNumber", Dmi("product_serial") },
                        { "ReleaseDate", Dmi("bios_date") }
                    }) };
                case "Win32_BaseBoard":
                    return new[] { new ManagementObject(new Dictionary<string, object>
                    {
                        { "Manufacturer", Dmi("board_vendor") },
                        { "SerialNumber", Dmi("board_serial") }
                    }) };
                case "Win32_DiskDrive":
                    return Disks();
                default:
                    // An unknown class gives no instances here, while real WMI throws a
                    // ManagementException for an invalid class.
                    return new ManagementObject[0];
            }
        }

        private static ManagementObject Processor()
        {
            var values = new Dictionary<string, object>();
            if (File.Exists("/proc/cpuinfo"))
            {
                foreach (var line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length != 2) continue;
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();
                    double mhz;
                    // Only the first processor's lines count, and MaxClockSpeed takes its current
                    // cpu MHz, which may be below the maximum that WMI reports.
                    if (key == "model name" && !values.ContainsKey("Name")) values["Name"] = value;
                    else if (key == "vendor_id" && !values.ContainsKey("Manufacturer")) values["Manufacturer"] = value;
                    else if (key == "cpu MHz" && !values.ContainsKey("MaxClockSpeed")
                             && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out mhz))
                        values["MaxClockSpeed"] = (uint)mhz;
                }
            }
            return new ManagementObject(values);
        }

        /// <summary>
        /// One instance for each block device backed by hardware (loop and RAM devices have no
        /// device folder).
        /// </summary>
        private static ManagementObject[] Disks()
        {
            if (!Directory.Exists("/sys/block")) return new ManagementObject[0];
            return Directory.GetDirectories("/sys/block").OrderBy(d => d, StringComparer.Ordinal)
                .Where(d => Directory.Exists(Path.Combine(d, "device")))
                .Select(d => new ManagementObject(new Dictionary<string, object>
                {
                    { "Model", ReadText(Path.Combine(d, "device/model")) },
                    { "Manufacturer", ReadText(Path.Combine(d, "device/vendor")) }
                })).ToArray();
        }

        private static string Dmi(string name)
        {
            return ReadText(Path.Combine("/sys/class/dmi/id", name));
        }

        private static string ReadText(string file)
        {
            try
            {
                var text = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                return string.IsNullOrEmpty(text) ? null : text;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class ManagementObject
    {
        private readonly IDictionary<string, object> properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A property that is not stored gives null here, while the real indexer throws a
                // ManagementException for an unknown name.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
