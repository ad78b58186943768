/*
 * Static entry point to per-user preferences, mirroring Settings. It keeps one lazily created
 * Preferences table over a user file, which sits in local application data or, when
 * Common.GetWebDirectory returns a value, in that directory. StdUsr derives a user-specific
 * string. SetUserPwd lets the user choose a password and sets Settings.isDirtyPwd when it changes.
 * Save writes only this table; Settings.Save also calls it.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;
using Bratetia.Cryptography;

namespace Bratetia.Preferences

{
  public class SettingsUsr
  {
    #region definition Store
    public enum Scope : byte
    {
      APP = 0,
      GLOBAL
    }
    #endregion

    #region local variables
    static string preferencesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DinaNet");
    static string preferencesFile = Path.Combine(preferencesDir, "DinaNetUserPreferences2006.dtt2");
    /// <summary>
    /// Reading PreferencesTable here builds the table during type initialization, using the
    /// directory and file fields declared above.
    /// </summary>
    static DocState preferencesState = new DocState(PreferencesTable);
    static string pwd = StdUsr;
    static Preferences preferencesTable;
    #endregion

    #region Initializers
    static SettingsUsr()
    {
        // Calling a member of Settings makes its static initialization run before this constructor
        // continues.
        Settings.IsDirty();
        checkDirectory();
    }

    /// <summary>
    /// On Windows versions with major version 5 or higher and a PATH variable, the string comes
    /// from DPAPI user-key encryption and is cut to 20 characters. Otherwise it is 20 characters
    /// with codes from 32 to 254, drawn from a Random seeded with the hash of the local application
    /// data path.
    /// </summary>
    internal static string StdUsr
    {
      get
      {
        string key = "";
        System.OperatingSystem osInfo = System.Environment.OSVersion;

        if (osInfo.Version.Major >= 5 && Environment.GetEnvironmentVariable("PATH") != null)
        {
          key = DPAPI.Encrypt(DPAPI.KeyType.UserKey, "<dpapi-seed>", "<dpapi-entropy>");
          
          if(key.Length >= 20)
          {
            key = key.Substring(0, 20);
          }
        }
        else
        {
          int i = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).GetHashCode();
          Random rnd = new Random(i);
          for(int j=0; j<20;j++)
          {
            key += Convert.ToChar(32 + rnd.Next(223));
          }
        }

        return key;
      }
    }
    #endregion

    /// <summary>
    /// A non-empty web directory overrides the local folder; the file name is the same in both
    /// cases.
    /// </summary>
    static void checkDirectory()
    {
        string webDirectory = Common.GetWebDirectory();
        if (!string.IsNullOrEmpty(webDirectory))
        {
            preferencesDir = webDirectory;
        }
        preferencesFile = Path.Combine(preferencesDir, "DinaNetUserPreferences2006.dtt2");
    }

    #region Properties
    public static Preferences PreferencesTable
    {
        get
        {
            if (preferencesTable == null)
            {
                checkDirectory();
                InitTable();
            }
            return preferencesTable;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// A null password from the form falls back to StdUsr. The dirty flag is set only when the
    /// value actually changes and is never cleared here.
    /// </summary>
    public static void SetUserPwd()
    {
        using (FrmSetDinaNetPwd frm = new FrmSetDinaNetPwd())
        {
            if (frm.ShowDialog() == DialogResult.OK)
            {
                string fpwd = frm.Pwd;
                if (fpwd == null)
                {
                    fpwd = StdUsr;
                }
                if (pwd != fpwd)
                {
                    Settings.isDirtyPwd = true;
                }
                pwd = fpwd;
            }
        }
    }

    /// <summary>
    /// Creates the file only when it is missing and file storage is enabled. Unlike Settings, no
    /// access rule is added.
    /// </summary>
    private static void InitTable()
    {
        if (!File.Exists(preferencesFile) && PreferencesConfig.UseFileForUserPreferences)
        {
            Common.CreatePreferencesFile(preferencesDir, "DinaNetUserPreferences2006.dtt2");
        }
        preferencesTable = new Preferences(preferencesFile, PreferencesConfig.UseFileForUserPreferences);
    }

    internal static bool IsDirty()
    {
            return false;
    }

    internal static void AcceptChanges()
    {
    }

    /// <summary>
    /// Writes only the dirty entries of the user table.
    /// </summary>
    public static void Save()
    {
        preferencesTable.SaveTodisk();
    }
    internal static void Save(Stream stm)
    {
    }
    #endregion
  }
}
