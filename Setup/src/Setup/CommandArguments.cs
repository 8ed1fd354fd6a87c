/*
 * Reads installer switches from the argument array into public fields. Delays take a "+"-separated
 * minute count, and "/v=" turns "+a=1-b=2" into the query "?a=1&b=2". ArgumentsExists reports
 * whether any switch was seen. Parsing runs once, in the constructor.
 */
using System;

namespace Setup
{
    /// <summary>
    /// Parameters will not be saved to the registry.
    /// </summary>
    public class CommandArguments
    {
        private readonly string[] args;
        public bool DelayPage;
        public int DelayPageMinutes;
        public bool DelaySoftware;
        public int DelaySoftwareMinutes;
        public string Vars;
        public bool CancelInstallPage;
        public bool CancelUninstallPage;

        public CommandArguments(string[] args)
        {
            this.args = args;
            ParseArguments();
        }

        public bool ArgumentsExists
        {
            get { return DelayPage || DelaySoftware || CancelInstallPage || CancelUninstallPage || Vars != null; }
        }

        /// <summary>
        /// Any exception, such as a null array, is caught and gives false. Fields set before that
        /// point stay set.
        /// </summary>
        private bool ParseArguments()
        {
            try
            {
                foreach (var arg in args)
                {
                    // Each argument is matched by substring, first match wins, and later
                    // duplicates overwrite earlier values.
                    if (arg.Contains("/password="))
                    {
                        var i = ParseInt(arg);
                        // A negative value and a parse failure (-1) are both ignored. Zero still
                        // turns the delay on.
                        if (i >= 0)
                        {
                            DelayPage = true;
                            DelayPageMinutes = i;
                        }
                    }
                    else if (arg.Contains("/dl="))
                    {
                        var i = ParseInt(arg);
                        if (i >= 0)
                        {
                            DelaySoftware = true;
                            DelaySoftwareMinutes = i;
                        }
                    }
                    else if (arg.Contains("/v="))
                    {
                        var split = arg.Split('+');
                        // A malformed "/v=" stops parsing at once, so switches that come after it
                        // are never read.
                        if (split.Length != 2) return false;
                        var tmpVars = split[1].Replace("\"", string.Empty);
                        // Dashes become '&' and a leading '?' is added, matching what
                        // Backoffice.FormatLink expects. "/v=+a=1-b=2" gives "?a=1&b=2".
                        Vars = string.Format("?{0}", tmpVars.Replace('-', '&'));
                    }
                    else if (arg.Contains("/noinstallpass"))
                    {
                        CancelInstallPage = true;
                    }
                    else if (arg.Contains("/nouninstallpass"))
                    {
                        CancelUninstallPage = true;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Example: "/dl=+\"30\"" splits into "/dl=" and "\"30\"", the quotes are stripped, and the
        /// result is 30. Any other part count gives -1.
        /// </summary>
        private int ParseInt(string arg)
        {
            var split = arg.Split('+');
            if (split.Length != 2) return -1;
            int i;
            if (!int.TryParse(split[1].Replace("\"", string.Empty), out i)) return -1;
            return i;
        }
    }
}
