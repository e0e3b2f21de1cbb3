/*
 * Keeps named SQL queries per user and database in memory and persists them to an XML file.
 * SQLQueryHistory is one record; SQLQueryHistoryList loads the whole file in its constructor,
 * answers lookups under a read lock and changes the list under a write lock. A change only marks
 * the list dirty and starts a timer, and the file is rewritten when the timer fires or on Dispose,
 * so several edits in a short span cost one write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Timers;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using System.Web.Configuration;

namespace SYRALIX.App_Code
{
    [Serializable]
    public class SQLQueryHistory
    {
        public String UserName;
        public String Database;
        public String Name;
        public String SqlQuery;
    }

	[Serializable()]
	public class SQLQueryHistoryList : IDisposable
	{
        /// <summary>
        /// AddHistory and RemoveHistory treat user, database and name together as the key and act
        /// on the first match only.
        /// </summary>
        protected List<SQLQueryHistory> list = new List<SQLQueryHistory>();
        protected string filePath;

        protected bool bNeedSave = false;
        System.Timers.Timer aTimer = new System.Timers.Timer();
        /// <summary>
        /// The lock is static, so all instances share it even though each has its own list, and
        /// their file writes never overlap.
        /// </summary>
        static readonly ReaderWriterLockSlim slimLock = new ReaderWriterLockSlim();
        public SQLQueryHistoryList()
        {
            aTimer.Elapsed += OnSaveEvent;
            // 30000 ms: the first change starts a 30-second wait; later changes find the timer
            // enabled and do not restart it, so one save covers them all.
            aTimer.Interval = 30000;
            aTimer.Enabled = false;

            string sh = System.Web.Configuration.WebConfigurationManager.AppSettings["SQLHistoryPath"];
            if (string.IsNullOrEmpty(sh))
                sh = "~/App_data/SqlQueryHistory.xml";
            // A rooted setting is used as is; a relative one, like the default, goes through
            // Server.MapPath, which needs HttpContext.Current, so construction must happen during
            // a request.
            if (Path.IsPathRooted(sh) == true)
                filePath = sh;
            else
                filePath = HttpContext.Current.ApplicationInstance.Server.MapPath(sh);

            XmlSerializer serializer = new XmlSerializer(typeof(List<SQLQueryHistory>));
            // Any read or parse failure, such as a missing file, is ignored and leaves the list
            // empty.
            try
            {
                using (var readStream = new StreamReader(filePath))
                {
                    list.Clear();
                    list = (List<SQLQueryHistory>)serializer.Deserialize(readStream);
                }
            }
            catch (Exception)
            {
            }
        }

        protected void Save()
        {
            if (bNeedSave == false)
                return;
            slimLock.EnterWriteLock();
            try
            {
                // The flag is cleared under the lock before writing, so a change made after the
                // lock is released sets it again and schedules another save.
                bNeedSave = false;
                using (var writeStream = new StreamWriter(filePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<SQLQueryHistory>));
                    serializer.Serialize(writeStream, list);
                }
            }
            finally
            {
                slimLock.ExitWriteLock();
            }
        }
        private void OnSaveEvent(Object source, ElapsedEventArgs e)
        {
            // Disabling the timer makes it fire once per batch of changes; the next change enables
            // it again.
            aTimer.Enabled = false;

            Save();
        }

        public void Dispose()
        {
            // Writes pending changes at once instead of waiting for the timer.
            aTimer.Enabled = false;

            Save();
        }

        public AjaxControlToolkit.CascadingDropDownNameValue[] GetHistoryArray(string user, string database)
        {
            AjaxControlToolkit.CascadingDropDownNameValue[] array;
            slimLock.EnterReadLock();
            try
			{
                // Matching is exact and case-sensitive; each hit becomes a pair with the query
                // name as text and the SQL as value.
                array = (from h in list
                           where h.UserName == user && h.Database == database //The predicate to select the items that will occur in the result
                           select new AjaxControlToolkit.CascadingDropDownNameValue(h.Name, h.SqlQuery)  //The result of query will be an array of Data
               ).ToArray();
			}
			finally
			{
                slimLock.ExitReadLock();
			}
            return (array);
        }

        public void AddHistory(string user, string database, string name, string query)
        {
            bool bSave = false;
            slimLock.EnterWriteLock();
            try
            {
                var index = list.FindIndex(x => x.UserName == user && x.Database == database && x.Name == name);
                if (index >= 0)
                {
                    // An existing entry counts as changed only when its query differs, so saving
                    // identical text schedules no write.
                    if (list[index].SqlQuery != query)
                    {
                        list[index].SqlQuery = query;
                        bSave = true;
                    }
                }
                else
                {
                    list.Add(new SQLQueryHistory { UserName = user, Database = database, Name = name, SqlQuery = query });
                    bSave = true;
                }
            }
			finally
			{
                slimLock.ExitWriteLock();
			}

            // The flag and timer are set after the lock is released; the file write then happens
            // on the timer's thread.
            if (bSave == true)
            {
                bNeedSave = true;
                if (aTimer.Enabled == false)
                    aTimer.Enabled = true;
            }
        }

        public void RemoveHistory(string user, string database, string name)
        {
            bool bSave = false;
            slimLock.EnterWriteLock();
            try
            {
                var index = list.FindIndex(x => x.UserName == user && x.Database == database && x.Name == name);
                if (index >= 0)
                {
                    list.RemoveAt(index);
                    bSave = true;
                }
            }
            finally
            {
                slimLock.ExitWriteLock();
            }

            if (bSave == true)
            {
                bNeedSave = true;
                if (aTimer.Enabled == false)
                    aTimer.Enabled = true;
            }
        }
	}
}
