/*
 * Keeps a password-protected SQLite vault of records (table Data) and a tree of categories (table
 * Groups), all through one open connection and one shared command object that most methods reuse.
 * Open passes the user's password through Crypto.Xor to build the connection password, looks up
 * the bin category by name and builds the in-memory tree in Categories; the methods that add,
 * rename, move or delete categories rebuild that tree afterwards. Records are read cursor-style:
 * BeginReadFromCategory or BeginRecordRead opens a reader, and GetNextFromCategory or
 * GetNextRecord advances it and fills CurrentRecord. Close disposes the connection, appends an
 * encrypted rescue block to the file and copies the file to a backup folder. Unless skipInfo is
 * set, Open strips that block again before connecting.
 */
namespace Alvolia.Manager
{
    #region [ using ]

using Setup;
using Util;
using CryptoTools = Util.CryptoTools;
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Data.SQLite;

    #endregion

    /// <summary>
    /// PwDriver help class
    /// </summary>
    public class DatabaseDriver 
    {
        #region [ Fields & Properties ]

        /// <summary>
        /// Current local application data folder.
        /// </summary>
        public static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// pwDriver database file name.
        /// </summary>
        public static string DatabaseFile { get { return Path.Combine(LocalAppData, LabelSetup.LabelNameNoSpace + "Manager\\" + LabelSetup.LabelNameNoSpace + "Manager.pwd"); } }

        /// <summary>
        /// Creates the backup folder on every call when it is missing, so that File.Create in
        /// MakeBackup finds its directory. The returned path is that folder plus the same file name
        /// that DatabaseFile uses.
        /// </summary>
        private static string GetBackupFile()
        {
            var datapath = Path.Combine(LocalAppData, LabelSetup.LabelNameNoSpace + "ManagerBackup");
            if (!Directory.Exists(datapath))
                Directory.CreateDirectory(datapath);
            return Path.Combine(LocalAppData, LabelSetup.LabelNameNoSpace + "ManagerBackup\\" + LabelSetup.LabelNameNoSpace + "Manager.pwd");
        }

        private string _password;
        private readonly string _binTooltip;
        private readonly string _binName;
        /// <summary>
        /// Shared by all instances. Xor turns the typed password into the string placed in the
        /// connection string. CreateDatabase, Open and ChangePassword all apply it the same way, so
        /// a file created with one password opens again with the same typed text.
        /// </summary>
        private static readonly CryptoTools.Crypto Crypto = new CryptoTools.Crypto(4018);
        /// <summary>
        /// Static, so constructing another driver replaces the list for every instance.
        /// CreateDatabase makes one table per entry, and entry 0 becomes the display name of
        /// category id 1.
        /// </summary>
        private static string[] _categorys;

        /// <summary>
        /// The password which is used when the database was last opened.
        /// </summary>
        public string Password { get { return _password; } }

        /// <summary>
        /// Close writes the rescue block and makes a backup only while this is non-empty, and then
        /// sets it to null.
        /// </summary>
        private string _activeDatabaseFile = string.Empty;

        /// <summary>
        /// The public field and the RescueEmail property share this storage. Open fills it from the
        /// rescue block, and the four-argument Open overwrites it.
        /// </summary>
        public string _email;
        public string RescueEmail { get { return _email; } set { _email = value; } }

        public string _question;
        public string Question { get { return _question; } set { _question = value; } }

        public string _answer;
        public string Answer { get { return _answer; } set { _answer = value; } }

        /// <summary>
        /// Id of the bin category in Groups, or 0 while none exists. Open finds it by name, and
        /// MoveCategoryToBin and MoveRecordToBin create it on demand.
        /// </summary>
        private int _deletedId;
        public int DeletedID { get { return _deletedId; } }

        #region read from database

        private Record _currentRecord;

        /// <summary>
        /// Null once the reader has been exhausted and closed, so a caller cannot see a stale
        /// record after a read loop ends.
        /// </summary>
        public Record CurrentRecord { get { return _currentGroupReader == null || _currentGroupReader.IsClosed ? null : _currentRecord; } }

        private List<Category> _categories;
        public List<Category> Categories { get { return _categories; } }

        #endregion

        private SQLiteConnection _database;
        /// <summary>
        /// Reused by most methods, each overwriting CommandText. While a reader opened from it is
        /// still being read, UpdateRecord and IsDeleted run their statements through separate
        /// commands instead.
        /// </summary>
        private SQLiteCommand _command;

        /// <summary>
        /// Check if the current database is open.
        /// </summary>
        public bool IsOpen
        {
            // Close sets the connection to null, and Open's catch calls Close, so this is false
            // again after a failed Open.
            get { return _database != null; }
        }

        /// <summary>
        /// The nine Data columns exposed to callers, in display order; ColumnCount returns 9.
        /// </summary>
        private static string[] _columns = new[] { "id", "title", "login", "email", "password", "url", "about", "createdate", "changedate" };
        public string[] Columns { get { return _columns; } }
        public int ColumnCount { get { return _columns.Length; } }

        #region SQlite Special

        private SQLiteDataReader _currentGroupReader;

        #endregion

        #endregion

        #region [ Initialization ]

        /// <summary>
        /// Creates a new pwDriver database driver instance.
        /// </summary>
        public DatabaseDriver(string[] categorys,string groupDeleted,string toolTipNodeDeleted)
        {
			// Stored in the static field, so the latest constructor call decides the list for all
			// drivers.
			_categorys = categorys;
			_binName = groupDeleted;
			_binTooltip = toolTipNodeDeleted;
        }

        #endregion

        #region [ Options ]

        /// <summary>
        /// Makes a new file at DatabaseFile, then builds Data, Groups and one table per name in the
        /// static category list. Any failure is logged and returns false, including a null list
        /// when no driver has been constructed yet. The finally block closes the connection in
        /// every case.
        /// </summary>
        public static bool CreateDatabase(string password)
        {
            SQLiteConnection database = null;
            try
            {
                var file = DatabaseFile;
                SQLiteConnection.CreateFile(file);

                //use encrypted password for future database accesses 
                password = Crypto.Xor(password);
                database = new SQLiteConnection(string.Format("Data Source={0};Version=3;Read Only=False;Password={1}", file, password));
                database.Open();

                // CreateDate and ChangeDate are INTEGER because records store DateTime.ToBinary
                // values, which the readers turn back with DateTime.FromBinary.
                var command = new SQLiteCommand("CREATE TABLE Data(ID INTEGER PRIMARY KEY,Title,Login,Email,Password,Url,About,CreateDate INTEGER,ChangeDate INTEGER,DataId,UserfieldId,PassfieldId)", database);
                command.ExecuteNonQuery();
                command.CommandText = "ALTER TABLE Data ADD COLUMN isCategory";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE TABLE 'Groups'(ID INTEGER PRIMARY KEY,Name,Email DEFAULT '',PassOk DEFAULT 0,ParentId,IsCategory,DataId)";
                command.ExecuteNonQuery();

                foreach (var category in _categorys)
                {
                    // Doubling single quotes keeps a name with an apostrophe inside the quoted
                    // table name, e.g. Bob's becomes 'Bob''s'.
                    command.CommandText = String.Format("CREATE TABLE '{0}'(ID INTEGER PRIMARY KEY,Name,Email,PassOk)", category.Replace("'", "''"));
                    command.ExecuteNonQuery();

                }

                command.Dispose();
                return true;
            }
            catch (Exception exp) { Logger.Write(exp.Message, exp.StackTrace); return false; }
            finally
            {
                if (database != null)
                    database.Close();
            }
        }

        /// <summary>
        /// With a database already open, the password is changed in place. Otherwise the database
        /// is opened with oldPassword, changed, and closed again; that Close writes the rescue
        /// block back and makes a backup. A wrong old password makes Open return false, and nothing
        /// changes and nothing is reported.
        /// </summary>
        public void ChangePassword(string newPassword, string oldPassword)
        {
            if (IsOpen)
            {
                this._database.ChangePassword(Crypto.Xor(newPassword));
                _password = newPassword;
            }
            else
            {
                if (this.Open(oldPassword, false))
                {
                    this._database.ChangePassword(Crypto.Xor(newPassword));
                    _password = newPassword;
                    this.Close(false, false);
                }
            }
        }

        /// <summary>
        /// Returns every Groups row as a flat list, without Parent or Children links. A NULL
        /// ParentId becomes 0, which means top level. Row id 1 takes entry 0 of the category list
        /// as its name, whatever is stored. Reader errors are logged and rethrown.
        /// </summary>
        public List<Category> GetCategoryList()
        {
            _command.CommandText = "SELECT id,Name,Email,PassOk,ParentId FROM 'Groups'";
            SQLiteDataReader reader = _command.ExecuteReader();
            List<Category> cl = new List<Category>();

            try
            {
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    string name = reader.GetString(1);
                    // Email has a default of '' in the Groups schema, so rows inserted without it
                    // still read as a string here.
                    string tooltip = reader.GetString(2); 
                    bool changeable = reader.GetBoolean(3);
                    int parentId = (reader.IsDBNull(4)) ? 0 : reader.GetInt32(4);

                    if (id == 1 && _categorys != null)
                        name = _categorys[0];

                    cl.Add(new Category(id, name, tooltip, changeable, parentId));
                }

                reader.Close();

            }
            catch (Exception exp) { Logger.Write(exp.Message, exp.StackTrace); throw; }

            return cl;
        }

        /// <summary>
        /// Clears and refills the existing list rather than replacing it, so a reference a caller
        /// already holds to Categories sees the new tree. Every rebuild makes fresh Category
        /// objects, so instances taken from an earlier tree are no longer part of it.
        /// </summary>
        private void UpdateCategoryTree()
        {
            if (_categories == null)
                this._categories = new List<Category>();
            else
                _categories.Clear();

            BuildCategoryTree(GetCategoryList(), 0);
        }

        /// <summary>
        /// Null becomes an empty string, so these parameters never write NULL. The record readers
        /// call GetString on the text columns, and that call does not accept NULL.
        /// </summary>
        private static void AddParameter(SQLiteCommand command, string name, string value)
        {
            command.Parameters.AddWithValue(name, value ?? string.Empty);
        }

        /// <summary>
        /// Checks only the roots, because _categories holds only top-level categories. A child
        /// named Work under Home returns false. The match is exact and case-sensitive.
        /// </summary>
        public bool HasCategory(string text)
        {
            foreach (var cat in _categories)
            {
                if (cat.Name == text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the name and tooltip, leaves ParentId as it is, then rebuilds the tree.
        /// </summary>
        public void UpdateCategory(int categoryId, string name, string tooltip)
        {
            try
            {
                this._command.CommandText = String.Format("UPDATE 'Groups' SET Name=@name,Email=@tooltip  WHERE id={0}", categoryId);
                this._command.Parameters.Clear();
                AddParameter(this._command, "@name", name);
                AddParameter(this._command, "@tooltip", tooltip);
                this._command.ExecuteNonQuery();
                UpdateCategoryTree();
            }
            catch (Exception exp) { Logger.Write(exp.Message, exp.StackTrace); throw; }
        }

        /// <summary>
        /// A parentId of 0 is stored as 0 rather than NULL; GetCategoryList also reads that as top
        /// level.
        /// </summary>
        public void UpdateCategory(int categoryId, string name, string tooltip, int parentId)
        {
            try
            {
                this._command.CommandText = string.Format("UPDATE 'Groups' SET Name=@name,Email=@tooltip,ParentId={0}  WHERE id={1}",
                    parentId, categoryId);
                this._command.Parameters.Clear();
                AddParameter(this._command, "@name", name);
                AddParameter(this._command, "@tooltip", tooltip);
                this._command.ExecuteNonQuery();
                UpdateCategoryTree();
            }
            catch (Exception exp) { Logger.Write(exp.Message, exp.StackTrace); throw; }
        }

        /// <summary>
        /// A parentId of 0 is stored as NULL and read back as 0, meaning top level.
        /// </summary>
        public void UpdateCategory(int categoryId, int parentId)
        {
            try
            {
                _command.CommandText = parentId != 0 ? string.Format("UPDATE 'Groups' SET ParentId={0} WHERE id={1}", parentId, categoryId) : String.Format("UPDATE 'Groups' SET ParentId=NULL WHERE id={0}", categoryId);
                _command.ExecuteNonQuery();

                this.UpdateCategoryTree();
            }
            catch (Exception exp) { Logger.Write(exp.Message, exp.StackTrace); throw; }
        }

        /// <summary>
        /// Handles one list index per call and recurses with i + 1 until i reaches Count, so the
        /// recursion depth equals the number of rows. Roots go into _categories. Any other category
        /// is attached to the first row whose Id equals its ParentId. A category whose parent id
        /// matches no row ends up nowhere in the tree. Example: rows (1, parent 0), (2, parent 1)
        /// and (3, parent 9) give one root, 1, with child 2; row 3 is absent.
        /// </summary>
        private void BuildCategoryTree(List<Category> categories, int i)
        {
            if (i == categories.Count)
                return;
			Category c = categories[i];
			
            if (c.ParentId == 0)
            {
                _categories.Add(c);
            }
            else
            {
                foreach (Category a in categories)
                {
                    if (c.ParentId == a.Id)
                    {
                        c.Parent = a;
                        a.Children.Add(c);
                        break;
                    }
                }
            }
            BuildCategoryTree(categories, i + 1);
        }

        /// <summary>
        /// Copies the whole file in 1 KB chunks over any earlier backup. This includes the rescue
        /// block that Close has just appended.
        /// </summary>
        private void MakeBackup()
        {
            if (File.Exists(DatabaseFile))
            {
                using (var fileSrc = File.OpenRead(DatabaseFile))
                using (var fileDest = File.Create(GetBackupFile()))
                {
                    var buffer = new byte[1024];
                    int read;
                    while ((read = fileSrc.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fileDest.Write(buffer, 0, read);
                    }
                    fileSrc.Close();
                    fileDest.Close();                    
                }
            }
        }

        /// <summary>
        /// Copies the backup over DatabaseFile. Returns true only when a backup existed and was
        /// copied.
        /// </summary>
        private bool RestoreBackup()
        {
            if (File.Exists(GetBackupFile()))
            {
                using (var fileSrc = File.OpenRead(GetBackupFile()))
                using (var fileDest = File.Create(DatabaseFile))
                {
                    var buffer = new byte[1024];
                    int read;
                    while ((read = fileSrc.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fileDest.Write(buffer, 0, read);
                    }
                    fileSrc.Close();
                    fileDest.Close();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any failure after the file check closes the connection and returns false. The exception
        /// is dropped rather than logged.
        /// </summary>
        public bool Open(string password, bool skipInfo = false)
        {
            var file = DatabaseFile;
            try
            {
                if (!File.Exists(file))
                {
                    // After a restore the file exists, so the retry cannot come back to this
                    // branch. The retry uses skipInfo false.
                    if (RestoreBackup())
                        return Open(password);
                    return false;
                }

                // Strips the rescue block from the file and fills the email, question and answer
                // fields. _password is overwritten below on success.
                if (!skipInfo)
                    ReadRescueData(out _password, out _email, out _question, out _answer, true);

                //close old file if collider
                if (IsOpen)
                    Close(true, false);

                //use encrypted password for future database accesses 
                password = Crypto.Xor(password);
                string connectionString = string.Format("Data Source={0};Version=3;Read Only=False;Password={1}", file, password);
                this._database = new SQLiteConnection(connectionString);
                this._database.Open();
                this._command = this._database.CreateCommand();
                this._command.CommandText = "SELECT id FROM 'Groups' WHERE Name=@name";
                AddParameter(this._command, "@name", _binName);
                var binId = this._command.ExecuteScalar();

                // Keeps the Xor'd form, not the text the caller passed in.
                this._password = password;
                _activeDatabaseFile = file;

                // When no row matches, ExecuteScalar returns null and Convert.ToInt32 turns it
                // into 0, the same as the DBNull branch. So 0 means there is no bin yet.
                this._deletedId = (binId != DBNull.Value) ? Convert.ToInt32(binId) : 0;
                UpdateCategoryTree();
                return true;
            }
            catch (Exception)
            {
                // Set even on failure. If the connection object was already created, for example
                // when the password is wrong, Close then still writes back the rescue block
                // removed above (unless skipInfo is set) and makes a backup.
                _activeDatabaseFile = file;
                Close(skipInfo, false);
                return false;
            }
        }

        /// <summary>
        /// isNew is passed on as skipInfo, so the rescue block is neither read nor stripped. The
        /// email argument replaces _email only when opening succeeds.
        /// </summary>
        public bool Open(string fileName, string password, string email,bool isNew = false)
        {
            var ret = Open(password,isNew);
            if (ret)
            {
                _email = email;
            }
            return ret;
        }

        /// <summary>
        /// Returns at once when nothing is open. The rescue block is appended and the file copied
        /// only after the connection and any open reader have been closed.
        /// </summary>
        public void Close(bool skipInfo = false, bool skipBackup = false)
        {
            if (this._database == null)
                return;

            if (this._command != null)
                this._command.Dispose();

            this._database.Close();
            this._database.Dispose();
            this._database = null;
            this._command = null;

            if (_currentGroupReader != null)
            {
                _currentGroupReader.Close();
                _currentGroupReader = null;
            }

            // Without an active file, both the rescue block and the backup are skipped.
            if (string.IsNullOrEmpty(_activeDatabaseFile))
                return;

            if (!skipInfo) WriteRescueData();
            _activeDatabaseFile = null;

            if (!skipBackup) MakeBackup();
            
        }

        /// <summary>
        /// Returns the new Groups row id, or -1 after logging a failure. A category given a parent
        /// also sets that parent's IsCategory to 0. last_insert_rowid still gives the inserted id
        /// after that UPDATE, because an update inserts no row. The tree is then rebuilt.
        /// </summary>
        public int AddCategory(string name, string tooltip, int parentId)
        {
            var categoryId = -1;
            try
            {
                this._command.Parameters.Clear();
                AddParameter(this._command, "@name", name);
                AddParameter(this._command, "@tooltip", tooltip);
                if (parentId == 0)
                {
                    this._command.CommandText = "INSERT INTO 'Groups'(Name,Email) VALUES(@name,@tooltip)";
                    this._command.ExecuteNonQuery();
                }
                else
                {
                    this._command.CommandText = string.Format("INSERT INTO 'Groups'(Name,Email,ParentId) VALUES(@name,@tooltip,{0})",
                                              parentId);
                    this._command.ExecuteNonQuery();
                    this._command.CommandText = String.Format("UPDATE 'Groups' SET IsCategory=0 WHERE id={0}", parentId);
                    this._command.ExecuteNonQuery();
                }
                this._command.CommandText = "SELECT last_insert_rowid()";
                categoryId = Convert.ToInt32(this._command.ExecuteScalar());

                this.UpdateCategoryTree();

            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); return -1; }
            return categoryId;
        }


        /// <summary>
        /// categoryId 0 leaves DataId NULL and stores isCategory as the text False; any other id
        /// becomes DataId with True. CreateDate and ChangeDate get the same ToBinary value.
        /// Failures are logged and swallowed, so the caller cannot tell the insert failed.
        /// GetLastRecord can fetch the new row right afterwards.
        /// </summary>
        public void AddRecord(int categoryId,string title, string login, string email, string password, string url, string about, string userElement, string passElement)
        {
            try
            {
                long now = DateTime.Now.ToBinary();

                if (categoryId == 0)
                {
                    var isCategory = false.ToString();
                    _command.CommandText = string.Format(
                        "INSERT INTO 'Data'(Title,Login,Email,Password,Url,About,CreateDate,ChangeDate,UserfieldId,PassfieldId,isCategory) VALUES(@title,@login,@email,@password,@url,@about,{0},{1},@userElement,@passElement,'{2}')",
                        now, now, isCategory);
                }
                else
                {
                    var isCategory = true.ToString();
                    _command.CommandText = string.Format(
                        "INSERT INTO 'Data'(Title,Login,Email,Password,Url,About,CreateDate,ChangeDate,DataId,UserfieldId,PassfieldId,isCategory) VALUES(@title,@login,@email,@password,@url,@about,{0},{1},{2},@userElement,@passElement,'{3}')",
                        now, now, categoryId, isCategory);
                }

                _command.Parameters.Clear();
                AddParameter(_command, "@title", title);
                AddParameter(_command, "@login", login);
                AddParameter(_command, "@email", email);
                AddParameter(_command, "@password", password);
                AddParameter(_command, "@url", url);
                AddParameter(_command, "@about", about);
                AddParameter(_command, "@userElement", userElement);
                AddParameter(_command, "@passElement", passElement);
                _command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); }

        }

        /// <summary>
        /// Removes only the Groups row and rebuilds the tree. Records pointing at it keep their
        /// DataId. Child categories keep a ParentId with no matching row, so BuildCategoryTree
        /// leaves them out of the tree.
        /// </summary>
        public void DeleteCategory(int categoryId)
        {
            try
            {
                this._command.CommandText = String.Format("DELETE FROM 'Groups' WHERE id={0}", categoryId);
                this._command.ExecuteNonQuery();
                
                // Deleting the bin itself resets the id, so the next move to the bin creates a new
                // one.
                if (categoryId == _deletedId) _deletedId = 0;

                this.UpdateCategoryTree();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); }
        }

        public void RemoveEmptyCategories()
        {
		}

        /// <summary>
        /// Removes the row for good, unlike MoveRecordToBin.
        /// </summary>
        public void DeleteRecord(int id)
        {
            try
            {
                this._command.CommandText = String.Format("DELETE FROM 'Data' WHERE id={0}", id);
                this._command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); }
        }

        /// <summary>
        /// Sets one column plus ChangeDate to now. The column name goes into the SQL text as given.
        /// While a group reader from the shared command is open, the update runs through a separate
        /// command on the same connection, and the shared command is left to the reader.
        /// </summary>
        public void UpdateRecord(int id, string column, string newValue)
        {
            try
            {
                if (this._currentGroupReader == null || this._currentGroupReader.IsClosed)
                {
                    this._command.CommandText = string.Format("UPDATE 'Data' SET {0}=@value,Changedate={1} WHERE id={2}", column, (DateTime.Now.ToBinary()), id);
                    this._command.Parameters.Clear();
                    AddParameter(this._command, "@value", newValue);
                    this._command.ExecuteNonQuery();
                }
                else
                {
                    using (var cmd = new SQLiteCommand(string.Format("UPDATE 'Data' SET {0}=@value,Changedate={1} WHERE id={2}", column, (DateTime.Now.ToBinary()), id), _database))
                    {
                        AddParameter(cmd, "@value", newValue);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); }
        }

        /// <summary>
        /// Rewrites the six editable fields and ChangeDate. CreateDate, DataId and the two field-id
        /// columns keep their values.
        /// </summary>
        public void UpdateRecord(int id,string newTitle,string newLogin,string newPassword,string newEmail,string newUrl,string newAbout)
        {
            try
            {
                _command.CommandText = string.Format("UPDATE 'Data' SET Title=@title,Login=@login,Password=@password,Email=@email,Url=@url,About=@about,Changedate={0} WHERE id={1}", (DateTime.Now.ToBinary()), id);
                _command.Parameters.Clear();
                AddParameter(_command, "@title", newTitle);
                AddParameter(_command, "@login", newLogin);
                AddParameter(_command, "@password", newPassword);
                AddParameter(_command, "@email", newEmail);
                AddParameter(_command, "@url", newUrl);
                AddParameter(_command, "@about", newAbout);
                _command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); }
        }

        /// <summary>
        /// 0 sets DataId to NULL, leaving the record without a category. The tree is not rebuilt,
        /// because only Data changes.
        /// </summary>
        public void MoveRecord(int dataId, int newCategoryId)
        {
            try
            {
                _command.CommandText = newCategoryId == 0 ? String.Format("UPDATE 'Data' SET DataId=null WHERE id={0}", dataId) : string.Format("UPDATE 'Data' SET DataId={0} WHERE id={1}", newCategoryId, dataId);
                _command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
        }

        /// <summary>
        /// newParentId is written as given, so 0 stays 0, which is read as top level. The tree is
        /// rebuilt afterwards.
        /// </summary>
        public void MoveCategory(int categoryId, int newParentId)
        {
            try
            {
                if (categoryId == 0)
                    _command.CommandText = String.Format("UPDATE 'Groups' SET ParentId=NULL WHERE id={0}", categoryId);
                else
                    _command.CommandText = string.Format("UPDATE 'Groups' SET ParentId={0} WHERE id={1}", newParentId, categoryId);

                _command.ExecuteNonQuery();

                UpdateCategoryTree();

            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
        }

        /// <summary>
        /// Empties Data and leaves every category in Groups untouched.
        /// </summary>
        public void DeleteAllRecords()
        {
            try
            {
                _command.CommandText = "DELETE FROM 'Data'";
                _command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }

        /// <summary>
        /// Deletes only records whose DataId is exactly this id, not those in subcategories, and
        /// then sets the category's IsCategory to 0.
        /// </summary>
        public void DeleteAllRecordsFromCategory(int categoryId)
        {
            try
            {
                _command.CommandText = String.Format("DELETE FROM 'Data' WHERE DataId={0}", categoryId);
                _command.ExecuteNonQuery();

                //Set Category empty
                _command.CommandText = String.Format("UPDATE 'Groups' SET isCategory=0 WHERE id={0}", categoryId);
                _command.ExecuteNonQuery();
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }

        /// <summary>
        /// Reuses the bin when one is known. Otherwise it inserts a top-level Groups row with the
        /// bin name and tooltip and records its id. Example: with _deletedId 0, an insert that gets
        /// row 7 sets _deletedId to 7 and the category's ParentId to 7. MoveCategory's rebuild puts
        /// the new bin into the tree as well.
        /// </summary>
        public void MoveCategoryToBin(int categoryId)
        {
            try
            {
                if (_deletedId != 0)
                {
                    MoveCategory(categoryId, _deletedId);
                }
                else
                {
                    //Create new category and set it to _deletedId
                    _command.CommandText = "INSERT INTO 'Groups'(Name,Email) VALUES(@name,@tooltip)";
                    _command.Parameters.Clear();
                    AddParameter(_command, "@name", _binName);
                    AddParameter(_command, "@tooltip", _binTooltip);
                    _command.ExecuteNonQuery();
                    _command.CommandText = "SELECT last_insert_rowid()";
                    var rowId = _command.ExecuteScalar();
                    _deletedId = Convert.ToInt32(rowId);
                    MoveCategory(categoryId, _deletedId);
                }

            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }

        /// <summary>
        /// Same flow as MoveCategoryToBin, but a new bin gets no tooltip, so Email falls back to
        /// its '' default. Nothing rebuilds the tree here, so a newly created bin only appears in
        /// Categories after the next rebuild.
        /// </summary>
        public void MoveRecordToBin(int dataId)
        {
            try
            {
                if (_deletedId != 0)
                {
                    MoveRecord(dataId, _deletedId);
                }
                else
                {
                    //Create new category and set it to _deletedId
                    _command.CommandText = "INSERT INTO 'Groups'(Name) VALUES(@name)";
                    _command.Parameters.Clear();
                    AddParameter(_command, "@name", _binName);
                    _command.ExecuteNonQuery();
                    _command.CommandText = "SELECT last_insert_rowid()";
                    var rowId = _command.ExecuteScalar();
                    _deletedId = Convert.ToInt32(rowId);
                    MoveRecord(dataId, _deletedId);
                }

            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }

        /// <summary>
        /// 0 reads every record. Any other id reads only records whose DataId matches, not those in
        /// subcategories. The column order matters to the readers: index 9 is dataid, and 10 and 11
        /// are the field ids.
        /// </summary>
        public void BeginReadFromCategory(int categoryId)
         {
             if (categoryId == 0)
                 _command.CommandText = "select Data.id,Title,login,email,password,url,about,createdate,changedate,dataid,UserfieldId,PassfieldId from Data";
             else
                 _command.CommandText = String.Format("select Data.id,Title,login,email,password,url,about,createdate,changedate,dataid,UserfieldId,PassfieldId from Data where DataId={0}", categoryId);

            try
            {
                _currentGroupReader = _command.ExecuteReader();   //load data from database to reader with the rule
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
        }

         /// <summary>
         /// Reads every record. Returns quietly when no database is open, because _command is then
         /// null.
         /// </summary>
         public void BeginRecordRead()
         {
             try
             {
                 if (_command == null)
                     return;

                 _command.CommandText = "select Data.id,Title,login,email,password,url,about,createdate,changedate,dataid,UserfieldId,PassfieldId from Data";
                 _currentGroupReader = _command.ExecuteReader();   //load data from database to reader with the rule
             }
             catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
        }
        
        /// <summary>
        /// A category counts as deleted when it is the bin, or when following the DataId column of
        /// its Groups row leads to the bin. Example: bin 7 and category 5 with DataId 7 make
        /// IsDeleted(5) query 7, which returns true. A DBNull DataId makes Convert throw, and that
        /// case gives false. The query uses its own command, so an open group reader is left alone.
        /// </summary>
        public bool IsDeleted(int categoryId)
        {
            if (categoryId == 0)
                return false;

            if (_deletedId == 0)
                return false;

            if (categoryId == _deletedId)
                return true;

            object dataID;
            using (var cmd = new SQLiteCommand(string.Format("SELECT DataId FROM 'Groups' WHERE id={0}",categoryId), _database))
                dataID = cmd.ExecuteScalar();
            try
            {
                return IsDeleted(Convert.ToInt32(dataID));
            }
            catch { return false; }
        }

        /// <summary>
        /// Records in a deleted category are skipped by calling itself again, so a run of binned
        /// records adds one stack level per record. At the end of the rows the reader is closed and
        /// released, and false is returned.
        /// </summary>
        public bool GetNextRecord()
        {
            if (_currentGroupReader == null || _currentGroupReader.IsClosed)
                return false;
            try
            {
                if (!_currentGroupReader.Read())
                {
                    _currentGroupReader.Close();
                    _currentGroupReader = null;
                    return false;
                }
                var dataId = _currentGroupReader.IsDBNull(9) ? 0 : _currentGroupReader.GetInt32(9);
                if (IsDeleted(dataId))
                {
                    return GetNextRecord();
                }
                else
                {
                    // DataId is read as 0 when NULL. The text columns are read with GetString.
                    _currentRecord = new Record(_currentGroupReader.GetInt32(0), _currentGroupReader.GetString(1), _currentGroupReader.GetString(2), _currentGroupReader.GetString(3), _currentGroupReader.GetString(4), _currentGroupReader.GetString(5), _currentGroupReader.GetString(6), DateTime.FromBinary(_currentGroupReader.GetInt64(7)), DateTime.FromBinary(_currentGroupReader.GetInt64(8)), dataId, _currentGroupReader.GetString(10), _currentGroupReader.GetString(11));
                }
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
            return true;
        }

        /// <summary>
        /// Does no bin filtering. A Begin call must come first: with no reader, the null reference
        /// is logged and rethrown.
        /// </summary>
        public bool GetNextFromCategory()
        {
            try
            {
                if (!_currentGroupReader.Read())
                {
                    _currentGroupReader.Close();
                    _currentGroupReader = null;
                    return false;
                }
                _currentRecord = new Record(_currentGroupReader.GetInt32(0), _currentGroupReader.GetString(1), _currentGroupReader.GetString(2), _currentGroupReader.GetString(3), _currentGroupReader.GetString(4), _currentGroupReader.GetString(5), _currentGroupReader.GetString(6), DateTime.FromBinary(_currentGroupReader.GetInt64(7)), DateTime.FromBinary(_currentGroupReader.GetInt64(8)), _currentGroupReader.IsDBNull(9) ? 0 : _currentGroupReader.GetInt32(9), _currentGroupReader.GetString(10), _currentGroupReader.GetString(11));
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
            return true;
        }

        /// <summary>
        /// Returns null when no Data row has this id. The reader is disposed before returning.
        /// </summary>
        public Record GetRecord(int id)
        {
            Record ret = null;

            try
            {
                _command.CommandText = string.Format(
                    "SELECT id,Title,login,email,password,url,about,createdate,changedate,dataid,UserfieldId,PassfieldId FROM Data WHERE ID={0}",
                    id);
                using (var reader = _command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        ret = new Record(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetString(6), DateTime.FromBinary(reader.GetInt64(7)), DateTime.FromBinary(reader.GetInt64(8)), reader.IsDBNull(9) ? 0 : reader.GetInt32(9), reader.GetString(10), reader.GetString(11));
                    }
                }
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
            return ret;
        }

        /// <summary>
        /// Searches each root's subtree in turn and stops at the first hit. Returns null for an id
        /// that is not in the tree, such as 0 or a category whose parent is missing.
        /// </summary>
        public Category GetCategory(int id)
        {
            Category ret = null;
            foreach (var c in _categories)
            {
                SearchCategory(id, c, ref ret);
                if (ret != null)
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Checks each child's id before recursing into that child, and leaves result unchanged
        /// when nothing matches.
        /// </summary>
        private void SearchCategory(int id, Category search, ref Category result)
        {
            if (search == null)
                return;

            if (search.Id == id)
            {
                result = search;
                return;
            }
            foreach (var cat in search.Children)
            {
                if (cat.Id == id)
                {
                    result = cat;
                    return;
                }
                SearchCategory(id, cat, ref result);
            }
        }

        /// <summary>
        /// last_insert_rowid is the row id of this connection's latest insert, whichever table it
        /// went into. If that was a Groups insert, the same number is looked up in Data, and no
        /// match gives null.
        /// </summary>
        public Record GetLastRecord()
        {
            Record ret = null;
            try
            {
                _command.CommandText =
                    ("SELECT id,Title,login,email,password,url,about,createdate,changedate,dataid,UserfieldId,PassfieldId FROM Data WHERE ID=last_insert_rowid()");
                using (var reader = _command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        ret = new Record(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetString(6), DateTime.FromBinary(reader.GetInt64(7)), DateTime.FromBinary(reader.GetInt64(8)), reader.IsDBNull(9) ? 0 : reader.GetInt32(9), reader.GetString(10), reader.GetString(11));
                    }
                }
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}

            return ret;
        }

        /// <summary>
        /// Adds the category's own count to each child's full count. Example: category 2 holds 3
        /// records and its child 4 holds 2, so the result is 5.
        /// </summary>
        public int GetRecordCount(Category category, bool includeSubcategories)
        {
            var ret = CountRecords(category.Id);
            //get child records too
            if (includeSubcategories)
            {
                foreach (var child in category.Children)
                {
                    ret += this.GetRecordCount(child, true);
                }
            }
            return ret;
        }

        /// <summary>
        /// 0 together with subcategories gives the total number of records. An id that is not in
        /// the tree makes GetCategory return null and the other overload throw. 0 without
        /// subcategories also counts every record.
        /// </summary>
        public int GetRecordCount(int categoryId, bool includeSubcategories = false)
        {
            if (categoryId == 0 & includeSubcategories)
                return GetTotalRecordCount();
            if (includeSubcategories)
                return GetRecordCount(GetCategory(categoryId), true);
            return CountRecords(categoryId);
        }

        /// <summary>
        /// 0 counts every row in Data, not only records without a category.
        /// </summary>
        private int CountRecords(int categoryId)
        {
            try
            {
                _command.CommandText = categoryId == 0 ? "SELECT COUNT(Data.id) FROM Data" : string.Format("SELECT COUNT(id) FROM Data WHERE dataid={0}", categoryId);
                var table = _command.ExecuteScalar();
                return table != DBNull.Value ? Convert.ToInt32(table) : 0;
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }
        
        public int GetTotalRecordCount()
        {
            try
            {
                _command.CommandText = ("SELECT COUNT(Data.id) FROM Data");
                var table = _command.ExecuteScalar();
                return table != DBNull.Value ? Convert.ToInt32(table) : 0;
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw;}
        }

        /// <summary>
        /// Counts Data records, with the same query as CountRecords.
        /// </summary>
        public int GetCategoryCount(int categoryId)
        {
            try
            {
                _command.CommandText = categoryId == 0 ? "SELECT COUNT(Data.id) FROM Data" : string.Format("SELECT COUNT(id) FROM Data WHERE dataid={0}", categoryId);
                var table = _command.ExecuteScalar();
                return table != DBNull.Value ? Convert.ToInt32(table) : 0;
            }
            catch (Exception ex) { Logger.Write(ex.Message, ex.StackTrace); throw; }
        }

        #endregion

        #region [ Mail Notification ]

        /// <summary>
        /// Add information to database file (which doesn't increase database size) to be able to send destroyed or forgotten passwords by mail
        /// </summary>
        private void WriteRescueData()
        {
            // Writes nothing unless all four values are non-empty.
            if (_password == null || _email == null || _password.Length == 0 || _email.Length == 0 || _question == null || _answer == null || _question.Length == 0 || _answer.Length == 0)
                return;

            // The four AES-encrypted values are joined with '|', so ReadRescueData can split them
            // apart again.
            var data = CryptoTools.Crypto.EncryptStringAes(_password) + "|" + CryptoTools.Crypto.EncryptStringAes(_email) + "|" + CryptoTools.Crypto.EncryptStringAes(_question) + "|" + CryptoTools.Crypto.EncryptStringAes(_answer);
            var byteArray = Encoding.UTF8.GetBytes(data);
            // The block is appended after the database bytes and followed by its 4-byte length, so
            // the reader finds it from the end. Example: a 200-byte block grows the file by 204
            // bytes, and the last 4 bytes hold 200.
            using (var fs = new FileStream(_activeDatabaseFile, FileMode.Append, FileAccess.Write))
            {
                fs.Write(byteArray, 0, byteArray.Length);
                fs.Write(BitConverter.GetBytes(byteArray.Length), 0, sizeof(int));
            }
        }

        /// <summary>
        /// Read Information from passWD database
        /// </summary>
        /// <param name="password"></param>
        /// <param name="email"></param>
        /// <param name="question"></param>
        /// <param name="answer"></param>
        /// <param name="removeInfo"></param>
        /// <returns>number of characters in file</returns>
        public static int ReadRescueData(out string password, out string email, out string question, out string answer, bool removeInfo = true)
        {
            // Returns the block length plus 4 when a block is found, and 0 when the length word is
            // not positive, when fewer than two parts are found, or on any exception.
            string[] strData;
            password = email = question = answer = null;
            int infoLength;
            try
            {
                using (var fs = new FileStream(DatabaseFile, FileMode.Open, FileAccess.ReadWrite))
                {
                    fs.Seek(-sizeof(int), SeekOrigin.End);
                    var lengthBytes = new byte[sizeof(int)];
                    fs.Read(lengthBytes, 0, sizeof(int));
                    infoLength = BitConverter.ToInt32(lengthBytes, 0);
                    if (infoLength <= 0)
                        return 0;

                    fs.Seek(-infoLength - sizeof(int), SeekOrigin.End);
                    var byteArray = new byte[infoLength];
                    fs.Read(byteArray, 0, infoLength);
                    var data = Encoding.UTF8.GetString(byteArray);
                    strData = data.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (strData.Length < 2)
                        return 0;
                    // Truncating before decryption returns the file to its size before
                    // WriteRescueData. With removeInfo false the file is left as it is.
                    if (removeInfo)
                        fs.SetLength(fs.Length - (infoLength + sizeof(int)));
                }
                password = CryptoTools.Crypto.DecryptStringAes(strData[0]);
                email = CryptoTools.Crypto.DecryptStringAes(strData[1]);
                question = CryptoTools.Crypto.DecryptStringAes(strData[2]);
                answer = CryptoTools.Crypto.DecryptStringAes(strData[3]);
                return infoLength + sizeof(int);
            }
            catch (Exception)
            {
                return 0;
            }
        }

     

        #endregion

        #region [ JSON ]

        /// <summary>
        /// serializes the data to encrypted json
        /// </summary>
        /// <returns></returns>
        public string DataToJson()
        {
            // Returns an empty string when no database is open, or after logging any failure.
            if (!this.IsOpen)
            {
                return String.Empty;
            }

            try
            {

                var allRecordItems = new List<Record>();

                // Reads every Groups row category by category. Records with a NULL DataId belong
                // to none of them and are not collected.
                var cs = GetCategoryList();

                foreach (var category in cs)
                {
                    this.BeginReadFromCategory(category.Id);
                    // GetNextFromCategory closes the reader when the rows run out, so the next
                    // BeginReadFromCategory starts from a closed state. CurrentRecord is valid
                    // only inside this loop.
                    while (this.GetNextFromCategory())
                    {
                        allRecordItems.Add(CurrentRecord);
                    }
                }

                // The record list is serialized and then AES-encrypted in the CryptoJS format. The
                // result goes into the hl field of the container, next to the fixed hk string.
                var enc = CryptoTools.Crypto.EncryptStringAES_CryptoJS_Formated(Serializer.SerializeObject(allRecordItems));

                return Serializer.SerializeObject(new ExportContainer
                {
                    hk = "gnaw7_8yizmo_243_nine",
                    hl = enc
                });
            }
            catch (Exception ex)
            {
                Logger.Write("DataToJson", 1195, ex.Message, ex.StackTrace);
                return String.Empty;
            }
        }

        /// <summary>
        /// The two fields become the members of the exported JSON: hk holds the fixed string and hl
        /// the ciphertext.
        /// </summary>
        internal sealed class ExportContainer
        {
            public string hk;
            public string hl;
        }

        #endregion
    }
}
