/*
 * Builds a machine id from a fixed prefix and four hardware strings read from WMI. Each hardware
 * string is cached as a value under the product's uninstall key in HKLM. A lookup first reads the
 * cached value and always starts a background thread that queries WMI again and rewrites it. If
 * the cached value is empty, the lookup waits for that thread and reads again, up to four times,
 * and then returns an "Unknown..." placeholder.
 */
using System.Management;
using Microsoft.Win32;
using System.Threading;
using System;
using Util;

namespace Setup
{
    /// <summary>
    /// Provides methods to identify computer based on hardware parameters.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>
        /// Constant prefix placed first in every machine id.
        /// </summary>
        private static string uid = "RSTY-lsma-opqwrst";

        /// <summary>
        /// Provide a key, that identifies the computer.
        /// </summary>
        public static string MachineId
        {
            get
            {
                // Field order is prefix, CPU, BIOS, disk, board. Changing it changes every id the
                // server has already seen. Any exception gives an empty id instead.
                try
                {
                    //get the machineId
                    return string.Format("{0}|{1}|{2}|{3}|{4}", uid, CpuId(), BiosId(), DiskId(), BaseId());
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads one WMI property from the first instance only. A missing instance, a null property
        /// or a WMI error leaves string.Empty.
        /// </summary>
        private static string Identifier(string wmiClass, string wmiProperty)
        {
            var result = string.Empty;
            var mc = new ManagementClass(wmiClass);
            try
            {
                foreach (var o in mc.GetInstances())
                {
                    var mo = (ManagementObject)o;
                    if (result == string.Empty)
                    {
                        // Only get the first one
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                }
            }
            catch { }
            return result;
        }

        public static string CpuId()
        {
            return Identifier(HardwareKind.Cpu, 0);
        }

        public static string BiosId()
        {
            //BIOS Identifier
            return Identifier(HardwareKind.Bios, 0);
        }

        public static string BaseId()
        {
            //Motherboard (model)
            return Identifier(HardwareKind.Base, 0);
        }

        public static string DiskId()
        {
            //Main disk hard drive
            return Identifier(HardwareKind.Disk, 0);
        }

        /// <summary>
        /// Trace with an empty cache: tries 0, 1, 2 and 3 each read the registry, wait for a WMI
        /// refresh and recurse. The call with retryCount 4 returns, for example, "UnknownCpu".
        /// </summary>
        private static string Identifier(HardwareKind type, int retryCount)
        {
            if (retryCount > 3)
            {
                switch (type)
                {
                    case HardwareKind.Cpu:
                        return "UnknownCpu";
                    case HardwareKind.Bios:
                        return "UnknownBios";
                    case HardwareKind.Base:
                        return "UnknownBase";
                    case HardwareKind.Disk:
                        return "UnknownDisk";
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }
            }

            var result = GetString(type);

            // Started even when the cached value is found, so every lookup refreshes the cache for
            // next time without waiting for it.
            var thread = new Thread(() => GetRetryString(type));
            thread.Start();

            if (string.IsNullOrEmpty(result))
            {
                // Waiting here lets the next read see the value this thread just wrote, if the
                // registry write worked.
                thread.Join();
                return Identifier(type, ++retryCount);
            }

            return result;
        }

        /// <summary>
        /// Write failures, such as missing rights on HKLM, are swallowed, and the lookup then
        /// retries until it falls back to the placeholder.
        /// </summary>
        private static void GetRetryString(HardwareKind type)
        {
            try
            {
                var hkeyLocalMachine = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}\",
                    LabelSetup.LabelNameNoSpace);
                switch (type)
                {
                    case HardwareKind.Cpu:
                        Registry.SetValue(hkeyLocalMachine, "cpu", Cpu());
                        break;
                    case HardwareKind.Bios:
                        Registry.SetValue(hkeyLocalMachine, "shortstring", Shortstring());
                        break;
                    case HardwareKind.Base:
                        Registry.SetValue(hkeyLocalMachine, "var", Var());
                        break;
                    case HardwareKind.Disk:
                        Registry.SetValue(hkeyLocalMachine, "version", Version());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }

            }
            catch { }
        }

        /// <summary>
        /// Value names per kind: "cpu", "shortstring" for BIOS, "var" for board and "version" for
        /// disk. GetRetryString must write the same names.
        /// </summary>
        private static string GetString(HardwareKind type)
        {
            try
            {
                var hkeyLocalMachine = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}\",
                    LabelSetup.LabelNameNoSpace);
                object obj;
                switch (type)
                {
                    case HardwareKind.Cpu:
                        obj = Registry.GetValue(hkeyLocalMachine, "cpu", null);
                        break;
                    case HardwareKind.Bios:
                        obj = Registry.GetValue(hkeyLocalMachine, "shortstring", null);
                        break;
                    case HardwareKind.Base:
                        obj = Registry.GetValue(hkeyLocalMachine, "var", null);
                        break;
                    case HardwareKind.Disk:
                        obj = Registry.GetValue(hkeyLocalMachine, "version", null);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }
                // Null when the key or value is missing, which the caller treats the same as
                // empty.
                return obj?.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the first non-empty of UniqueId and ProcessorId. Otherwise it uses Name, or
        /// Manufacturer when Name is empty, with MaxClockSpeed appended. For example, "Intel" and
        /// "3000" give "Intel3000".
        /// </summary>
        private static string Cpu()
        {
            var result = Identifier("Win32_Processor", "UniqueId");
            if (result == string.Empty)
            {
                //Uses first CPU identifier available in order of preference
                //Don't get all identifiers, as very time consuming
                result = Identifier("Win32_Processor", "ProcessorId");
                if (result == string.Empty)
                {
                    result = Identifier("Win32_Processor", "Name");
                    if (result == string.Empty)
                    {
                        result = Identifier("Win32_Processor", "Manufacturer");
                    }
                    result += Identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return result;
        }

        /// <summary>
        /// Joins six BIOS properties in a fixed order. Empty properties add nothing, so the result
        /// is empty only when all six are empty.
        /// </summary>
        private static string Shortstring()
        {
            //BIOS Identifier
            return Identifier("Win32_BIOS", "Manufacturer") + Identifier("Win32_BIOS", "SMBIOSBIOSVersion") +
                Identifier("Win32_BIOS", "IdentificationCode") + Identifier("Win32_BIOS", "SerialNumber") +
                Identifier("Win32_BIOS", "ReleaseDate") + Identifier("Win32_BIOS", "Version");
        }

        private static string Version()
        {
            //Main physical hard drive ID
            return Identifier("Win32_DiskDrive", "Model")
                + Identifier("Win32_DiskDrive", "Manufacturer")
                + Identifier("Win32_DiskDrive", "Signature")
                + Identifier("Win32_DiskDrive", "TotalHeads");
        }

        private static string Var()
        {
            //Motherboard ID
            return Identifier("Win32_BaseBoard", "Model")
                + Identifier("Win32_BaseBoard", "Manufacturer")
                + Identifier("Win32_BaseBoard", "Name")
                + Identifier("Win32_BaseBoard", "SerialNumber");
        }

        /// <summary>
        /// The explicit values give each kind a fixed number.
        /// </summary>
        private enum HardwareKind
        {
            Cpu = 0,
            Bios = 1,
            Base = 2,
            Disk = 3
        }
    }
}
