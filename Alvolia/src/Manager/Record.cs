/*
 * Holds one stored login as a value that is fixed once built. The constructor takes every field in
 * a single call, and the private setters stop code outside the class from changing any of them
 * afterwards.
 */
using System;

namespace Alvolia.Manager
{
    /// <summary>
    /// One login of the vault, in the column order of DatabaseDriver's SELECTs.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// Each parameter is copied unchanged into the property of the same meaning. Nothing is
        /// checked, so null strings and any dates pass straight through.
        /// </summary>
        public Record(int id, string title, string login, string email, string password, string url, string about,
            DateTime createDate, DateTime changeDate, int dataId, string userfieldId, string passfieldId)
        {
            Id = id;
            Title = title;
            Login = login;
            Email = email;
            Password = password;
            Url = url;
            About = about;
            CreateDate = createDate;
            ChangeDate = changeDate;
            DataId = dataId;
            UserfieldId = userfieldId;
            PassfieldId = passfieldId;
        }

        public int Id { get; private set; }
        public string Title { get; private set; }
        public string Login { get; private set; }
        public string Email { get; private set; }
        public string Password { get; private set; }
        public string Url { get; private set; }
        public string About { get; private set; }
        /// <summary>
        /// Both dates are set only by the constructor, so nothing here ties ChangeDate to being
        /// later than CreateDate.
        /// </summary>
        public DateTime CreateDate { get; private set; }
        public DateTime ChangeDate { get; private set; }
        public int DataId { get; private set; }
        public string UserfieldId { get; private set; }
        public string PassfieldId { get; private set; }
    }
}
