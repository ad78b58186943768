/*
 * Static entry point to machine-wide preferences. It lazily builds one Preferences table over a
 * file in the common application data folder. When file storage is configured, it creates that
 * file on first use and opens its access to all users. It keeps a shared Proxy object inside that
 * table under a fixed GLOBAL key. Save writes this table and then the per-user table of
 * SettingsUsr; the path overloads either copy the file out, or replace it and reload.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32.Security;

namespace Bratetia.Preferences

{
  public class Settings
  {
    #region definition Store
    /// <summary>
    /// Controls key normalization in Preferences.StdKey: APP keys get the executable path as a
    /// prefix, while GLOBAL keys are shared.
    /// </summary>
    public enum Scope : byte
    {
      APP = 0,
      GLOBAL
    }
    #endregion

    #region local variables
    static string preferencesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DinaNet");
    static string preferencesFile = "";
    /// <summary>
    /// Reading PreferencesTable here builds the table during type initialization, so preferencesDir
    /// must be declared and set before this field.
    /// </summary>
    static DocState preferencesState=new DocState(PreferencesTable);
    static string pwd = "<preferences-password>";
    internal static bool isDirtyPwd = false;
    static string proxyGUID = "{C58CC4DA-97DF-4bbf-A0DC-AE3FBFF1632E}";
    static Preferences preferencesTable;
    #endregion

    #region Proxy
    /// <summary>
    /// The getter creates and stores a default Proxy on first access, so it never returns null. The
    /// new object stays only in memory until Save.
    /// </summary>
    public static Proxy Proxy
    {
        get
        {
            Proxy p = (Proxy)PreferencesTable[Settings.Scope.GLOBAL, proxyGUID];
            if (p == null)
            {
                p = new Proxy();
                PreferencesTable[Settings.Scope.GLOBAL, proxyGUID] = p;
            }
            return p;
        }

        set
        {
            PreferencesTable[Settings.Scope.GLOBAL, proxyGUID] = value;
        }
    }
    #endregion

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

    #region Initializer
    static Settings()
    {
        checkDirectory();
        preferencesFile = Path.Combine(preferencesDir,"GlobalPreferencesFile.dtt2");
    }

    static void checkDirectory()
    {
        preferencesFile = Path.Combine(preferencesDir, "GlobalPreferencesFile.dtt2");
    }

    /// <summary>
    /// The file is created only when it is missing and file storage is enabled. The table is
    /// rebuilt on every call, which drops any cached values that were not saved.
    /// </summary>
    static void InitTable()
    {
        if (!File.Exists(preferencesFile) && PreferencesConfig.UseFileForGlobalPreferences)
        {
            Common.CreatePreferencesFile(preferencesDir, "GlobalPreferencesFile.dtt2");
            allowAccessToAllUsers(preferencesFile);
        }
        preferencesTable = new Preferences(preferencesFile, PreferencesConfig.UseFileForGlobalPreferences);
    }
    #endregion

    #region Methods

    public static bool IsDirty()
    {
        return false;
    }

    public static void AcceptChanges()
    {
    }

    public static void Save()
    {
        preferencesTable.SaveTodisk();
        SettingsUsr.Save();
    }

    /// <summary>
    /// Saves first so the copied file holds the current values, then overwrites any existing file
    /// at path.
    /// </summary>
    public static void Save(string path)
    {
        Save();
        File.Copy(Path.Combine(preferencesDir, "GlobalPreferencesFile.dtt2"), path, true);
    }
    public static void Save(Stream stm)
    {
    }

    /// <summary>
    /// Overwrites the machine file with the one at path, then rebuilds the table so later reads
    /// come from the new file.
    /// </summary>
    public static void OpenPreferencesFile(string path)
    {
        File.Copy(path, Path.Combine(preferencesDir,"GlobalPreferencesFile.dtt2"), true);
        InitTable();
    }

    #endregion

    #region Sids
    /// <summary>
    /// Adds an allow-all ACE for the World SID to the file's DACL, so every account can read and
    /// write the shared file.
    /// </summary>
    internal static void allowAccessToAllUsers(string filename)
    {
        SecurityDescriptor sd = SecurityDescriptor.GetFileSecurity(filename, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
        Dacl dacl = sd.Dacl;
        AceAccessAllowed ace = new AceAccessAllowed(Sids.World, AccessType.GENERIC_ALL);  
        dacl.AddAce(ace);
        sd.SetDacl(dacl);
        sd.SetFileSecurity(filename, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
    }
    #endregion
  }
}
