/*
 * Holds one cached preference value with two extras: a dirty flag telling Preferences.SaveTodisk
 * whether the value must be written, and an expiry gap that stays zero unless set.
 */
using System;
using Bratetia.Db_DataManager;
using System.Windows.Forms;

namespace Bratetia.Preferences
    
{
    class PreferencesObject
    {
        private System.TimeSpan expire = new System.TimeSpan(0);
        object obj;
        bool dirty;
        internal object Obj
        {
            get
            {
                return obj;
            }
            set
            {
                obj = value;
            }
        }
        internal bool Dirty
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
            }
        }
        internal System.TimeSpan Expire
        {
            get
            {
                return expire;
            }
            set
            {
                expire = value;
            }
        }
        /// <summary>
        /// Entries created from writes pass dirty true; entries loaded from the file pass false.
        /// </summary>
        public PreferencesObject(object obj, bool dirty)
        {
            this.obj = obj;
            this.dirty = dirty;
        }

        public PreferencesObject(Settings.Scope scope, object obj, bool dirty)
        {
            this.obj = obj;
            this.dirty = dirty;
        }

        /// <summary>
        /// The only constructor that sets the expiry. The others leave it at zero, which
        /// Preferences treats as no expiry.
        /// </summary>
        public PreferencesObject(object obj, bool dirty, TimeSpan expire)
        {
            this.obj = obj;
            this.dirty = dirty;
            this.expire = expire;
        }
    }
}
