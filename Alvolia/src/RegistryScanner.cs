/*
 * Base for scanners that list and delete values under subkeys of HKEY_CURRENT_USER. A subclass
 * fills Keys, and optionally ExcludedList, in its constructor. Analyse records each non-excluded
 * value as "<key name>\<value name>" in Records and counts it in No. Delete removes every value
 * under the same keys, excluded names included, returns how many it removed, and resets No and
 * Records.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Setup;
using Util;

namespace Alvolia
{
	[Serializable]
	public abstract class RegistryScanner : Scanner
	{
		public List<LocalRecords> Records = new List<LocalRecords>();
		public readonly string BaseRegKey = string.Empty;
		public readonly string SubRegKey = string.Empty;
		/// <summary>
		/// Subkey paths relative to HKEY_CURRENT_USER. A subclass must set it before Analyse or
		/// Delete, since both enumerate it directly.
		/// </summary>
		protected List<string> Keys;
		public int No;
		private readonly List<LocalRecords> _rezultati;
		protected RegistryScanner()
		{
			// Overrides the base default of 20 so ShouldSkipEvent never skips: any count modulo 1
			// is 0.
			EventOnEvery = 1L;
		}
		public override bool Analyse()
		{
			base.Analyse();
			Records.Clear();
			No = 0;
			foreach (string name in Keys)
			{
				// Opened read-only. A subkey that does not exist comes back null and is skipped.
				using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(name))
				{
					if (registryKey != null)
					{
						string[] valueNames = registryKey.GetValueNames();
						foreach (string valueName in valueNames)
						{
							if (!ExcludedList.Contains(valueName))
							{
								No++;
								// RegistryKey formats as its full name, so a value x under RunMRU
								// becomes "HKEY_CURRENT_USER\Software\...\RunMRU\x".
								string data = string.Format("{0}\\{1}", registryKey, valueName);
								LocalRecords item = new LocalRecords(ToString(), data);
								Records.Add(item);
								// On cancellation Records keeps everything up to and including
								// this value.
								if (!OnItemCollected(No))
								{
									return false;
								}
							}
						}
					}
				}
			}
			Helper.WriteLog(string.Format("{0}: {1}", this, No));
			return true;
		}
		public override int Delete()
		{
			int deleted = 0;
			try
			{
				foreach (string name in Keys)
				{
					// Opened writable so that DeleteValue is permitted.
					using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(name, true))
					{
						if (registryKey != null)
						{
							string[] valueNames = registryKey.GetValueNames();
							foreach (string valueName in valueNames)
							{
								// A failure on one value is logged and the loop moves on. A
								// failure opening a key reaches the outer catch and skips all
								// remaining keys.
								try
								{
									registryKey.DeleteValue(valueName);
									deleted++;
								}
								catch (Exception ex)
								{
									Logger.Write("RunHistScanner: ", ex.Message);
								}
							}
						}
					}
				}
			}
			catch (Exception ex2)
			{
				Logger.Write("RunHistScanner.Delete: ", ex2.Message);
			}
			No = 0;
			Records.Clear();
			return deleted;
		}
		public override int Count { get { return No; } }
		public override void Clear()
		{
			base.Clear();
			No = 0;
		}
		public override string ToString()
		{
			return string.Copy(RegKeyPath);
		}
		/// <summary>
		/// Joins BaseRegKey and SubRegKey with a backslash when both are set, and returns
		/// BaseRegKey alone when only it is set. SubRegKey by itself is ignored and gives an empty
		/// string.
		/// </summary>
		private string RegKeyPath
		{
			get
			{
				if (!string.IsNullOrEmpty(BaseRegKey) && !string.IsNullOrEmpty(SubRegKey))
				{
					return string.Format("{0}\\{1}", BaseRegKey, SubRegKey);
				}
				if (!string.IsNullOrEmpty(BaseRegKey))
				{
					return BaseRegKey;
				}
				return string.Empty;
			}
		}
		public override List<LocalRecords> Rezultati { get { return Records; } }
	}
}
