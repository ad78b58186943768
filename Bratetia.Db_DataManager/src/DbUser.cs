/*
 * Tracks a user's roles against the roles it had when built, so callers can edit UserRoles and
 * then ask which roles were removed, which were added and whether anything changed.
 */
using System;
using System.Collections.Generic;

namespace Bratetia.Db_DataManager
{
    public class DbUser
    {
        public DbUser()
        {

        }
        public DbUser(string UserName, List<string> UserRoles)
        {
            userName = UserName;
            userRoles = UserRoles;
            // The snapshot is a separate list, while userRoles keeps the caller's own list, so
            // later edits to that list or to UserRoles count as changes.
            string[] strArray = new string[userRoles.Count];
            userRoles.CopyTo(strArray);

            initialUserRoles = new List<string>(strArray);
        }
        private string userName="";
        private List<string> userRoles = null;
        private List<string> initialUserRoles;
        public string UserName { get{return userName;} set{userName=value;} }
        public List<string> UserRoles { get{return userRoles;} set{userRoles=value;} }
        public List<string> InitialUserRoles { get { return initialUserRoles; } }

        public override string ToString()
        {
            return userName.ToString() ;
        }

        /// <summary>
        /// Returns snapshot roles no longer present; with initial {a, b} and current {b, c} this
        /// yields {a}, and GetAddedRoles yields {c}.
        /// </summary>
        public String[] GetLosesRoles()
        {
            List<String> strs=new List<string>();
            foreach (String str in InitialUserRoles)
            {
                if (!userRoles.Contains(str))
                    strs.Add(str);
            }
            return strs.ToArray();
        }
        public String[] GetAddedRoles()
        {
            List<String> strs = new List<string>();
            foreach (String str in UserRoles)
            {
                if (!initialUserRoles.Contains(str))
                    strs.Add(str);
            }
            return strs.ToArray();
        }
        public bool RolesChanges()
        {
            Boolean flag = false;
            
            // Different counts always mean a change; with equal counts, one current role missing
            // from the snapshot is enough, matched by exact, case-sensitive comparison.
            if (initialUserRoles.Count != userRoles.Count)
            {
                flag = true;
            }
            else
            {
                foreach (String str in userRoles)
                {
                    if (!initialUserRoles.Contains(str))
                    {
                        flag = true;
                        break;
                    }
                }
            }
            
            return flag;
        }
    }
}
