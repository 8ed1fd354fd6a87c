/*
 * Registry scanner for the Run dialog history: it lists the values under Explorer\RunMRU except
 * MRUList, while the base Delete removes them all, and it serializes to RUNMRU.SER in the
 * documents folder.
 */
using Setup;

namespace Alvolia
{
	public class RunHistScanner : RegistryScanner
	{
		public RunHistScanner()
		{
			Keys = new System.Collections.Generic.List<string>
			{
				"Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RunMRU"
			};
			ExcludedList.Add("MRUList");
		}
		public static string GetSerializeName
		{
			get
			{
				return Scanner.SerializeName(Helper.DocumentsFolder, "RUNMRU.SER");
			}
		}
		public override string SerializeFileName { get { return GetSerializeName; } }
		public override string ToString()
		{
			return "Registry Run History";
		}
	}
}
