/*
 * In-memory cache of preference values keyed by a normalized scope-and-key string, optionally
 * backed by a SQLite file through PreferencesBase. A read checks the Hashtable first; on a miss
 * with file backing, it loads from the file and caches the value as clean. A write only updates
 * the cache and flags the entry dirty. SaveTodisk later opens the file, writes every dirty entry,
 * with its expiry gap when one is set, and closes the file. All Hashtable access happens under a
 * lock on the table.
 */
using System;
using Bratetia.Preferences.Sqlite;
using System.Collections;
using System.Windows.Forms;

namespace Bratetia.Preferences
    
{
    public class Preferences
    {
        Hashtable hash;
        bool useFile;
        PreferencesBase dbfile;
        public string file = "";

        /// <summary>
        /// Instances are built by Settings and SettingsUsr. With useFile false, no file object
        /// exists and values live only in memory for the process.
        /// </summary>
        internal Preferences(string mdbFile, bool useFile)
        {
            if (hash == null)
            {
                hash = new Hashtable();
                this.useFile = useFile;

                file = mdbFile;

                if (useFile)
                {
                    dbfile = new PreferencesSQLite(mdbFile);
                }
            }
        }

        /// <summary>
        /// A plain write passes a zero TimeSpan, which leaves any expiry already set on the entry
        /// unchanged.
        /// </summary>
        public object this[Settings.Scope scope, string key]
        {
            get
            {
                return GetObject(scope, key);
            }
            set
            {
                SetObject(scope, key, value, new System.TimeSpan(0));
            }
        }
        /// <summary>
        /// The expiry gap affects only writes; the getter ignores it.
        /// </summary>
        public object this[Settings.Scope scope, string key, TimeSpan ExpireGap]
        {
            get
            {
                return GetObject(scope, key);
            }
            set
            {
                SetObject(scope, key, value, ExpireGap);
            }
        }

        /// <summary>
        /// An existing entry is reused so its expiry survives. A positive expire replaces the
        /// expiry, while zero or a negative value keeps it. Writing null stores a dirty entry that
        /// holds null.
        /// </summary>
        private void SetObject(Settings.Scope scope, string key, object value, TimeSpan expire)
        {

            string skey = StdKey(scope, key);

            PreferencesObject p;
            lock (hash)
            {
                if (hash[skey] == null)
                {
                    p = new PreferencesObject(value, true);
                }
                else
                {
                    p = (PreferencesObject)hash[skey];
                    p.Obj = value;
                }

                if (expire.Ticks > 0)
                {
                    p.Expire = expire;
                }

                p.Dirty = true;
                hash[skey] = p;
            }
        }
        private object GetObject(Settings.Scope scope, string key)
        {
            string skey = StdKey(scope, key);

            lock (hash)
            {
                // A key removed through Remove is present with a null value, so it returns null
                // without reading the file. A key that is truly absent reads the file on every
                // call, because a null result from the file is not cached.
                if (hash[skey] == null)
                {
                    if (useFile)
                    {
                        object val = dbfile[skey];
                        if (val != null)
                        {
                            // Values loaded from the file are cached as not dirty, so SaveTodisk
                            // does not write them back.
                            PreferencesObject op = new PreferencesObject(val, false);
                            hash[skey] = op;
                        }
                        return val;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return ((PreferencesObject)hash[skey]).Obj;
                }
            }
        }

        /// <summary>
        /// Keys are upper-cased and stripped of leading dots. APP scope adds the upper-cased
        /// executable path as a prefix, so APP values are kept separate per executable. Example:
        /// APP with ".Color" in C:\App\a.exe gives "C:\APP\A.EXE:COLOR", while GLOBAL gives
        /// "COLOR".
        /// </summary>
        private string StdKey(Settings.Scope scope, string key)
        {
            string skey = key.ToUpper().TrimStart(new char[] { '.' });

            if (scope == Settings.Scope.APP)
            {
                skey = Application.ExecutablePath.ToUpper().Trim() + ":" + skey;
            }
            return skey;
        }

        /// <summary>
        /// Removal stores a dirty null entry instead of deleting the key, so the next SaveTodisk
        /// writes null to the file for that key.
        /// </summary>
        public void Remove(Settings.Scope scope, string key)
        {
            string skey = StdKey(scope, key);
            lock (hash)
            {
                hash[skey] = new PreferencesObject(null, true);
            }
        }

        /// <summary>
        /// Does nothing unless the table is file-backed. Clean entries are skipped, so each change
        /// is written once and then marked clean.
        /// </summary>
        internal void SaveTodisk()
        {

            if (useFile && dbfile != null)
            {
                lock (hash)
                {
                    dbfile.Open();

                    foreach (string skey in hash.Keys)
                    {
                        PreferencesObject p = (PreferencesObject)hash[skey];

                        if (p.Dirty)
                        {
                            if (p.Expire.Ticks > 0)
                            {
                                dbfile[skey, p.Expire, true] = p.Obj;
                            }
                            else
                            {
                                dbfile[skey, true] = p.Obj;
                            }
                            p.Dirty = false;
                        }
                    }
                    dbfile.Close();
                }
            }
        }
    }
}
