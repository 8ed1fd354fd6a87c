/*
 * Builds a pipe-separated request body from a fixed number, a custom key, the UI language, the
 * caller's key, the version string and the machine fingerprint, and POSTs it to the back-office
 * URL. The reply is a "|||"-separated list whose position decides which LabelConfig field each
 * value fills. RemoteConfig runs the main request either on the caller's thread or on a worker
 * thread that updates the same LabelConfig later. TrialSaveConfigParams sends the trial body and
 * fills only the trial fields. It reuses that object, so RemoteConfig must run first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Util;

namespace Setup
{
    public class Backoffice
    {
        /// <summary>
        /// Shared config object. RemoteConfig creates it, GetConfigParams and TrialSaveConfigParams
        /// write into it, and in the threaded path the caller already holds it while the worker
        /// thread is still changing it.
        /// </summary>
        private LabelConfig labelConfig;
        private string configUrl;
        private string postData;
        private string trialPostData;

        /// <summary>
        /// Both request bodies are fixed here, so a language or fingerprint change needs a new
        /// Backoffice instance.
        /// </summary>
        public Backoffice(object key)
        {
            var language = Helper.MyCultureInfo();
            SetConfigUrl(string.Format(LabelSetup.BackofficeLink));
            var custom1Key = LabelSetup.GetCustom1Key();
            // Example body: "4018|<custom1 or its type's default>|<culture, or DefaultCultureInfo
            // when MyCultureInfo returns null>|<key>|<version>|<MachineId>". MachineId itself
            // contains '|' separators, so it adds five more fields at the end.
            SetPostData(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 4018, custom1Key.GetValueOrDefault(), language ?? LabelSetup.DefaultCultureInfo, key, Helper.VersionString, FingerPrint.MachineId));
            SetTrialPostData(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 4018, custom1Key.GetValueOrDefault(), language ?? LabelSetup.DefaultCultureInfo, key, Helper.VersionString, FingerPrint.MachineId));
        }

        /// <summary>
        /// Downloads the config from a backoffice and sets it to LabelData.labelConfig
        /// </summary>
        public LabelConfig RemoteConfig(Action<LabelConfig, Backoffice> callback = null)
        {
            // Always starts from a fresh object, so values from an earlier call are dropped unless
            // ReadConfigParams or the response supplies them again.
            labelConfig = new LabelConfig();

            if (callback == null)
            {
                // Without a callback the request runs synchronously, and the returned object is
                // already filled from the response.
                GetConfigParams(null);
            }
            // Initialize the remote config
            else
            {

                // With a callback the locally saved values are loaded first and returned at once.
                // The worker thread then overwrites fields on this same object and calls the
                // callback from that thread.
                Helper.ReadConfigParams(ref labelConfig);
                var thread = new System.Threading.Thread(GetConfigParams);
                thread.Start(callback);
            }

            return labelConfig;
        }

        private void GetConfigParams(object callback)
        {
            // If both attempts fail, the parameterless overload supplies an empty string, so url1
            // is never null here and the split cannot throw.
            var url1 = GetConfigParams(false, false) ?? GetConfigParams();
            var split = url1.Split(new[] { "|||" }, StringSplitOptions.None);
            // Set before the empty check, so a failed request leaves 1000 unless position 28 of a
            // reply replaces it.
            labelConfig.WillExpireInDays = 1000;
            // On an empty reply nothing is saved. The callback still runs so the caller is never
            // left waiting.
            if (string.IsNullOrEmpty(url1))
            {
                labelConfig.NeedsRenewal = false;
                ((Action<LabelConfig, Backoffice>)callback)?.Invoke(labelConfig, this);
                return;
            }

            var cmdLine = Helper.ReadCommandLineArguments();

            // Order is important
            for (var i = 0; i < split.Length; i++)
            {
                // The position in the reply chooses the field. Positions 6 to 11, 14 and anything
                // above 28 are ignored. Fields the reply is too short to reach keep the value
                // ReadConfigParams loaded, or their default.
                var value = split[i];
                if (i == 0)
                {
                    // Links 0 to 5 get the command-line query string appended. For example,
                    // "a|||b" sets Buylink to "a" plus the arguments and Aboutus to "b" plus the
                    // arguments, and leaves the other links untouched.
                    labelConfig.Buylink = !string.IsNullOrEmpty(value) ? FormatLink(cmdLine, value) : value;
                }

                else if (i == 1)
                {
                    labelConfig.Aboutus = !string.IsNullOrEmpty(value) ? FormatLink(cmdLine, value) : value;
                }

                else if (i == 2)
                {
                    labelConfig.Support = !string.IsNullOrEmpty(value) ? FormatLink(cmdLine, value) : value;
                }

                else if (i == 3)
                {
                    labelConfig.Linkafterinstall = !string.IsNullOrEmpty(value)
                        ? FormatLink(cmdLine, value)
                        : value;
                }

                else if (i == 4)
                {
                    labelConfig.Linkafteruninstall = !string.IsNullOrEmpty(value)
                        ? FormatLink(cmdLine, value)
                        : value;
                }

                else if (i == 5)
                {
                    labelConfig.Buyrenew = !string.IsNullOrEmpty(value) ? FormatLink(cmdLine, value) : value;
                }

                //Trial stuff own values

                else if (i == 17)
                {
                    // Banner values at positions 17 to 22 are stored as received, without
                    // command-line arguments.
                    labelConfig.Bannerhometrial = value;
                }
                else if (i == 18)
                {
                    labelConfig.Bannerhomelinktrial = value;
                }
                else if (i == 19)
                {
                    labelConfig.Bannerhomepremium = value;
                }
                else if (i == 20)
                {
                    labelConfig.Bannerhomelinkpremium = value;
                }
                else if (i == 21)
                {
                    labelConfig.Bannerfix = value;
                }
                else if (i == 22)
                {
                    labelConfig.Bannerlinkfix = value;
                }

                else if (i == 12)
                {
                    // Splash and popup times at 12, 13 and 27 are parsed by LabelConfig's own
                    // string setters. Flags at 15 and 16 and the day count at 28 go through ToBool
                    // and ToInt.
                    labelConfig.SplashTimeStr(value);
                }
                else if (i == 13)
                {
                    labelConfig.ShowSplashStr(value);
                }

                else if (i == 15)
                {
                    labelConfig.ForceUpdate = labelConfig.ToBool(value);
                }
                else if (i == 16)
                {
                    labelConfig.PushUpdate = labelConfig.ToBool(value);
                }

                else if (i == 23)
                {
                    labelConfig.PhoneNum = value;
                }

                else if (i == 24)
                {
                    labelConfig.ForcePopupGuid = value;
                }
                else if (i == 25)
                {
                    labelConfig.ForcePopupImage = value;
                }
                else if (i == 26)
                {
                    labelConfig.ForcePopupLink = value;
                }

                else if (i == 27)
                {
                    labelConfig.PushPopupTimeStr(value);
                }

                else if (i == 28)
                {
                    labelConfig.WillExpireInDays = labelConfig.ToInt(value);
                }
            }

            // A missing or empty phone number is stored as string.Empty, never null, before
            // saving.
            if (string.IsNullOrEmpty(labelConfig.PhoneNum))
            {
                labelConfig.PhoneNum = string.Empty;
            }
            // Only a non-empty reply reaches this save, so a failed request never overwrites the
            // saved config.
            Helper.SaveConfigParams(labelConfig);

            ((Action<LabelConfig, Backoffice>)callback)?.Invoke(labelConfig, this);
        }

        /// <summary>
        /// The callback must be an Action&lt;LabelConfig&gt; or null; any other delegate type fails
        /// the cast. labelConfig must already exist from RemoteConfig.
        /// </summary>
        public void TrialSaveConfigParams(object callback)
        {
            var url1 = GetConfigParams(false, true);
            // Null means both attempts failed. The trial then defaults to enabled, 7 days and no
            // delay.
            if (url1 == null)
            {
                labelConfig.TrialEnabled = true;
                labelConfig.TrialWillLastDays = 7;
                labelConfig.TrialDelay = 0;
                ((Action<LabelConfig>)callback)?.Invoke(labelConfig);
                return;
            }
            var split = url1.Split(new[] { "|||" }, StringSplitOptions.None);
            // A reply with more than 7 fields returns here without changing anything and without
            // calling the callback.
            if (split.Length > 7) return;
            for (var i = 0; i < split.Length; i++)
            {
                var value = split[i];
                if (i == 0)
                {
                    labelConfig.TrialEnabled = !string.IsNullOrEmpty(value) && labelConfig.ToBool(value);
                }
                else if (i == 1)
                {
                    // An empty value gives 0. A non-numeric value makes int.Parse throw out of
                    // this method.
                    labelConfig.TrialWillLastDays = !string.IsNullOrEmpty(value) ? int.Parse(value) : 0;
                }
                else if (i == 2)
                {
                    labelConfig.TrialDelay = !string.IsNullOrEmpty(value) ? int.Parse(value) : 0;
                }
            }

            ((Action<LabelConfig>)callback)?.Invoke(labelConfig);
        }

        /// <summary>
        /// Appends args, a query string that begins with its own separator character, to link. For
        /// example, with args "?a=1", link "x" gives "x?a=1", link "x?" gives "x?a=1", and link
        /// "x?p=2" gives "x?p=2&amp;a=1".
        /// </summary>
        public static string FormatLink(string args, string link)
        {
            if (string.IsNullOrEmpty(args))
            {
                return link;
            }

            if (link.EndsWith("?"))
            {
                // Drops the first character of args because the link already ends with '?'.
                return string.Format("{0}{1}", link, args.Remove(0, 1));
            }

            // When the link already has a query, every '?' in args becomes '&', including any
            // inside argument values.
            return link.Contains("?") ? string.Format("{0}{1}", link, args.Replace('?', '&')) : string.Format("{0}{1}", link, args);
        }

        /// <summary>
        /// Fallback reply for when both network attempts fail; GetConfigParams(object) treats it as
        /// an empty reply.
        /// </summary>
        private string GetConfigParams()
        {
            return string.Empty;
        }

        private string GetConfigParams(bool retry, bool trialRequest)
        {
            var req = WebRequest.Create(GetConfigUrl());
            // The trial flag chooses which body is sent. Both go to the same URL.
            var postData = Encoding.UTF8.GetBytes(trialRequest ? GetTrialPostData() : GetPostData());
            req.Method = "POST";
            // 10 seconds per attempt, and the call can retry once, so one caller can wait about 20
            // seconds in total.
            req.Timeout = 10000;
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = postData.Length;
            try
            {
                var sendStream = req.GetRequestStream();
                sendStream.Write(postData, 0, postData.Length);
                using (var response = req.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var sr = new StreamReader(responseStream))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Backoffice", 282, ex.Message);
                // One retry with the same body. A second failure is logged again and returns null.
                if (!retry)
                {
                    return GetConfigParams(true, trialRequest);
                }
            }
            return null;
        }

        private string GetConfigUrl()
        {
            return configUrl;
        }

        private void SetConfigUrl(string value)
        {
            configUrl = value;
        }

        private string GetPostData()
        {
            return postData;
        }

        private void SetPostData(string value)
        {
            postData = value;
        }

        private string GetTrialPostData()
        {
            return trialPostData;
        }

        private void SetTrialPostData(string value)
        {
            trialPostData = value;
        }


    }
}
