using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Exposes the settings writer that belongs to a control.
   /// </summary>
   public interface IControlSettingsWriter
   {
      ControlSettingsWriter Settings { get; }
   }

   /// <summary>
   /// Base for per-control settings; subclasses override the key-taking overloads and receive the
   /// key for the control's registry path.
   /// </summary>
   public abstract class ControlSettingsWriter
   {
      private readonly Control control;
      /// <summary>
      /// Cached key under the current user's registry hive. PrepareRegKey opens it, and
      /// DeleteSettings closes it and sets it to null.
      /// </summary>
      RegistryKey regKey;
      bool ignoreSettings;

      protected ControlSettingsWriter(Control control)
      {
         this.control = control;
      }
      /// <summary>
      /// Hooks for subclasses, called with the opened key. The defaults read and write nothing.
      /// </summary>
      protected virtual void ReadSettings(RegistryKey key)
      {
      }
      protected virtual void WriteSettings(RegistryKey key)
      {
      }

      public Control Control
      {
         get { return control; }
      }
      /// <summary>
      /// When true, ReadSettings and WriteSettings return at once without opening a key.
      /// DeleteSettings does not check it.
      /// </summary>
      public bool IgnoreSettings
      {
         get { return ignoreSettings; }
         set { ignoreSettings = value; }
      }

      /// <summary>
      /// Opens the key lazily and passes it to the overload only when a key could be opened.
      /// </summary>
      public void ReadSettings()
      {
         if (ignoreSettings) return;
         if (PrepareRegKey())
            ReadSettings(regKey);
      }
      public void WriteSettings()
      {
         if (ignoreSettings) return;
         if (PrepareRegKey())
            WriteSettings(regKey);
      }
      /// <summary>
      /// Closes the cached key first, so a later read or write creates the subkey again. Nothing is
      /// deleted when the path is null or empty, and any exception is swallowed.
      /// </summary>
      public void DeleteSettings()
      {
         try
         {
            if (regKey != null)
            {
               regKey.Close();
               regKey = null;
            }
            string path = FormSettingsWriter.GetRegistryFormPath(control);
            if (!string.IsNullOrEmpty(path))
               Registry.CurrentUser.DeleteSubKey(path, false);
         }
         catch (Exception)
         {
         }
      }

      bool PrepareRegKey()
      {
         // The key is opened once and cached; while it stays null the open is retried on every
         // call.
         if (regKey == null)
         {
            try
            {
               string path = FormSettingsWriter.GetRegistryFormPath(control);
               // When the path is null, regKey stays null and the caller skips its hook.
               if (path != null)
                  regKey = Registry.CurrentUser.CreateSubKey(path);
            }
            catch
            {
               regKey = null;
            }
         }
         return regKey != null;
      }
   }
}
