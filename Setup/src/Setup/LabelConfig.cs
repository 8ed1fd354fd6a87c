/*
 * The back-office settings of this label: links, banners, update flags, popups and the trial. The
 * string setters parse the reply's text fields; a text that does not parse gives the type's default.
 */
namespace Setup
{
    public class LabelConfig
    {
        public string Buylink { get; set; }
        public string Aboutus { get; set; }
        public string Support { get; set; }
        public string Linkafterinstall { get; set; }
        public string Linkafteruninstall { get; set; }
        public string Buyrenew { get; set; }
        public string Bannerhometrial { get; set; }
        public string Bannerhomelinktrial { get; set; }
        public string Bannerhomepremium { get; set; }
        public string Bannerhomelinkpremium { get; set; }
        public string Bannerfix { get; set; }
        public string Bannerlinkfix { get; set; }
        public int SplashTime { get; set; }
        public bool ShowSplash { get; set; }
        public bool ForceUpdate { get; set; }
        public bool PushUpdate { get; set; }
        public string PhoneNum { get; set; }
        public string ForcePopupGuid { get; set; }
        public string ForcePopupImage { get; set; }
        public string ForcePopupLink { get; set; }
        public int PushPopupTime { get; set; }
        public int WillExpireInDays { get; set; }
        public bool NeedsRenewal { get; set; }
        public bool TrialEnabled { get; set; }
        public int TrialWillLastDays { get; set; }
        public int TrialDelay { get; set; }

        public void SplashTimeStr(string value)
        {
            SplashTime = ToInt(value);
        }

        public void ShowSplashStr(string value)
        {
            ShowSplash = ToBool(value);
        }

        public void PushPopupTimeStr(string value)
        {
            PushPopupTime = ToInt(value);
        }

        /// <summary>
        /// "1" and "true" in any case are true; anything else is false.
        /// </summary>
        public bool ToBool(string value)
        {
            bool b;
            return value != null && (value.Trim() == "1" || (bool.TryParse(value.Trim(), out b) && b));
        }

        public int ToInt(string value)
        {
            int i;
            return int.TryParse(value, out i) ? i : 0;
        }
    }
}
