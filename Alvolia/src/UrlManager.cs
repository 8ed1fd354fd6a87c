/*
 * Persists a list of URL entries to URL.DAT in the documents folder, one line per entry, holding
 * the AES-encrypted address and its Checked flag separated by a semicolon. Save and Load both
 * retry on IOException with a 200 ms pause between attempts and give up with a log entry after the
 * eleventh failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Setup;
using Util;
using Util.CryptoTools;
using Util.Browser;

namespace Alvolia
{
    public static class UrlManager
    {
        public static void Save(List<URL> urls)
        {
            string pathUrls = Path.Combine(Helper.DocumentsFolder, "URL.DAT");
            // Retry budget: count goes 10, 9, … 0 on the first eleven failures, and the eleventh
            // takes it to -1, which ends the loop. That allows about 2.2 seconds of waiting in
            // total.
            int count = 10;
            while (true)
            {
                try
                {


                    if (urls.Count == 0)
                    {
                        // An empty list still truncates the file, so Load then returns no entries.
                        File.WriteAllText(pathUrls, string.Empty);
                        break;
                    }
                    StringBuilder sb = new StringBuilder();
                    foreach (URL url in urls)
                    {
                        // Each line holds the encrypted address, a semicolon and the flag, written
                        // as True or False.
                        sb.AppendFormat("{0};{1}", Crypto.EncryptStringAes(url.Url), url.Checked);
                        sb.AppendLine();
                    }
                    File.WriteAllText(pathUrls, sb.ToString());

                }
                catch (IOException e)
                {
                    Thread.Sleep(200);
                    if (--count < 0)
                    {
                        Logger.Write("[UrlManager.Save]", e.ToString());
                        break;
                    }
                    continue;
                }
                // Reached only after a successful write; exceptions other than IOException are not
                // caught and leave the method.
                break;
            }
        }

        public static List<URL> Load()
        {
            var urls = new List<URL>();
            string pathUrls = Path.Combine(Helper.DocumentsFolder, "URL.DAT");
            // A missing file yields an empty list without any retry.
            if (!File.Exists(pathUrls)) return urls;
            int count = 10;
            while (true)
            {
                try
                {

                    using (StreamReader reader = File.OpenText(pathUrls))
                    {
                        string s;
                        while ((s = reader.ReadLine()) != null)
                        {
                            URL url = new URL();
                            var values = s.Split(';');
                            // The first line without a semicolon ends reading, so any lines after
                            // it are ignored.
                            if (values.Length < 2) break;
                            // Addresses are lowercased after decryption, so entries that differ
                            // only in case count as duplicates; the first one read is kept, along
                            // with its Checked value.
                            url.Url = Crypto.DecryptStringAes(values[0]).ToLower();
                            // Convert.ToBoolean accepts only True or False, ignoring case; any
                            // other text throws FormatException, which is not caught here.
                            url.Checked = Convert.ToBoolean(values[1]);

                            bool exists = false;
                            foreach (URL u in urls)
                            {
                                if (url.Url == u.Url)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists) urls.Add(url);
                        }
                    }

                }
                catch (IOException e)
                {
                    // The list is not reset before a retry; entries read before the failure stay
                    // in it, and the duplicate check stops them being added twice.
                    Thread.Sleep(200);
                    if (--count < 0)
                    {
                        Logger.Write("[UrlManager.Load]", e.ToString());
                        break;
                    }
                    continue;
                }
                break;
            }
            return urls;
        }
    }
}
