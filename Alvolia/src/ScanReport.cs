/*
 * Keeps the per-category item counts and the time of the last scan in an AES-encrypted text file.
 * The constructor starts each count at -1, meaning not scanned, and the date at DateTime.MinValue,
 * then Load overwrites whatever fields the file supplies. Save takes fresh counts from a
 * PrivacyEngine, stamps the current time and rewrites the file. The Sum properties show a count or
 * Helper.NoInfo, and TotalSum treats unscanned categories as 0.
 */
using System;
using System.IO;
using Setup;
using Util;
using Util.CryptoTools;

namespace Alvolia
{
	public class ScanReport
	{
		/// <summary>
		/// -1 marks a category with no data. The getters treat any negative value the same way.
		/// </summary>
		private int userPassCount;
		private int profileCount;
		private int browserCount;
		private int imHistCount;
		private int cookieCount;
		private int localFilesCount;
		/// <summary>
		/// Stored as DateTime.ToBinary so it survives the text file as a long and FromBinary
		/// restores the Kind too.
		/// </summary>
		private long lastScanDate;
		private string reportPath;
		private Exception lastError;
		public ScanReport() : this(Helper.DocumentsFolder + "\\DATALIGHTReports.rpt")
		{
		}
		public ScanReport(string path)
		{
			this.userPassCount = -1;
			this.profileCount = -1;
			this.browserCount = -1;
			this.imHistCount = -1;
			this.cookieCount = -1;
			this.localFilesCount = -1;
			this.lastScanDate = DateTime.MinValue.ToBinary();
			this.reportPath = path;
			// A missing or undecryptable file is only logged, which leaves the defaults set above.
			this.Load(path);
		}
		public string SumUserPass
		{
			get
			{
				if (this.userPassCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.userPassCount);
			}
		}
		public string SumProfile
		{
			get
			{
				if (this.profileCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.profileCount);
			}
		}
		public string SumBrowser
		{
			get
			{
				if (this.browserCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.browserCount);
			}
		}
		public string SumImHist
		{
			get
			{
				if (this.imHistCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.imHistCount);
			}
		}
		public string SumCookies
		{
			get
			{
				if (this.cookieCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.cookieCount);
			}
		}
		public string SumLocalFiles
		{
			get
			{
				if (this.localFilesCount <= -1)
				{
					return Helper.NoInfo;
				}
				return Convert.ToString(this.localFilesCount);
			}
		}
		public DateTime LastScanDate
		{
			get
			{
				return DateTime.FromBinary(this.lastScanDate);
			}
		}
		/// <summary>
		/// Example: userPass 3, browser -1, cookies 5 and the other three at 0 give "8". NoInfo is
		/// returned only when all six counts are exactly -1.
		/// </summary>
		public string TotalSum
		{
			get
			{
				if (this.NothingScanned)
				{
					return Helper.NoInfo;
				}
				int userPass = 0;
				int browser = 0;
				int profile = 0;
				int imHist = 0;
				int cookies = 0;
				int localFiles = 0;
				if (this.userPassCount > 0)
				{
					userPass = this.userPassCount;
				}
				if (this.browserCount > 0)
				{
					browser = this.browserCount;
				}
				if (this.profileCount > 0)
				{
					profile = this.profileCount;
				}
				if (this.imHistCount > 0)
				{
					imHist = this.imHistCount;
				}
				if (this.cookieCount > 0)
				{
					cookies = this.cookieCount;
				}
				if (this.localFilesCount > 0)
				{
					localFiles = this.localFilesCount;
				}
				return Convert.ToString(userPass + browser + profile + imHist + cookies + localFiles);
			}
		}
		public bool NothingScanned
		{
			get
			{
				// A single category scanned with 0 items already makes this false.
				return this.userPassCount == -1 && this.browserCount == -1 && this.profileCount == -1 && this.imHistCount == -1 && this.cookieCount == -1 && this.localFilesCount == -1;
			}
		}
		/// <summary>
		/// True when the scanned categories found nothing. As in TotalSum, unscanned (-1) categories
		/// count as 0, and a report with nothing scanned has found nothing either way: false.
		/// </summary>
		public bool NothingFound
		{
			get
			{
				return this.TotalSum == "0";
			}
		}
		/// <summary>
		/// On failure LastError holds the exception and false is returned. Counts already assigned
		/// stay updated in memory even though the file was not written.
		/// </summary>
		public bool Save(PrivacyEngine engine)
		{
			try
			{
				this.userPassCount = engine.GetTotalItemCountIfScanned(engine.UserPassScanners);
				this.browserCount = engine.GetTotalItemCountIfScanned(engine.BrowserHistoryScanners);
				this.profileCount = engine.GetTotalItemCountIfScanned(engine.ProfileScanners);
				this.imHistCount = engine.GetTotalItemCountIfScanned(engine.ImHistScanners);
				this.cookieCount = engine.GetTotalItemCountIfScanned(engine.CookieScanners);
				this.localFilesCount = engine.GetTotalItemCountIfScanned(engine.LocalScanners);
				this.lastScanDate = DateTime.Now.ToBinary();
				this.WriteFile(this.reportPath);
				return true;
			}
			catch (Exception ex)
			{
				this.lastError = ex;
			}
			return false;
		}
		public Exception LastError
		{
			get
			{
				return this.lastError;
			}
		}
		/// <summary>
		/// Expects seven ';'-separated fields in the order userPass, browser, profile, imHist,
		/// cookie, localFiles, date. Each missing or non-numeric field falls back on its own; for
		/// example "4;x;2" gives userPass 4, browser -1, profile 2, the rest -1 and the date
		/// MinValue.
		/// </summary>
		private void Load(string path)
		{
			try
			{
				string[] array = Crypto.DecryptStringAes(File.ReadAllText(path)).Split(new char[]
				{
					';'
				});
				if (array.Length < 1 || !int.TryParse(array[0], out this.userPassCount))
				{
					this.userPassCount = -1;
				}
				if (array.Length < 2 || !int.TryParse(array[1], out this.browserCount))
				{
					this.browserCount = -1;
				}
				if (array.Length < 3 || !int.TryParse(array[2], out this.profileCount))
				{
					this.profileCount = -1;
				}
				if (array.Length < 4 || !int.TryParse(array[3], out this.imHistCount))
				{
					this.imHistCount = -1;
				}
				if (array.Length < 5 || !int.TryParse(array[4], out this.cookieCount))
				{
					this.cookieCount = -1;
				}
				if (array.Length < 6 || !int.TryParse(array[5], out this.localFilesCount))
				{
					this.localFilesCount = -1;
				}
				if (array.Length < 7 || !long.TryParse(array[6], out this.lastScanDate))
				{
					this.lastScanDate = DateTime.MinValue.ToBinary();
				}
			}
			catch (Exception ex)
			{
				Logger.Write(ex.Message, "ScanReport.Load");
			}
		}
		/// <summary>
		/// Writes the fields in the same order Load reads them and replaces any existing file.
		/// </summary>
		private void WriteFile(string path)
		{
			string s = Crypto.EncryptStringAes(string.Format("{0};{1};{2};{3};{4};{5};{6}", new object[]
			{
				this.userPassCount,
				this.browserCount,
				this.profileCount,
				this.imHistCount,
				this.cookieCount,
				this.localFilesCount,
				this.lastScanDate
			}));
			File.WriteAllText(path, s);
		}
	}
}
