/*
 * Remembers a form's position, size and window state under a key in HKEY_CURRENT_USER and restores
 * them when the form loads. Assigning Parent hooks the form's Load, Move, Resize and FormClosing
 * events and opens or creates the key named by GetRegistryFormPath. Move and Resize keep the
 * bounds seen while the window is Normal, so closing a maximized form still stores its restored
 * bounds. Load reads the values back and closing writes them. Both then walk the form's control
 * tree and call ReadSettings or WriteSettings on each IControlSettingsWriter's
 * ControlSettingsWriter. At design time the designer assigns Parent to the first component in the
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using Microsoft.Win32;
using System.Drawing;

namespace ZenlaVo.Common.WinControls
{
   /*
    Tady se musí rozlišit dvě situace:
    pokud je okno skryto, ale dál žije (Hide), pak se při tom také uloží jeho souřadnice
    Pokud to je normální reálné zavření (close), sou souřadnice korektní

    Vyřešení je podobne jako v CompSettingsWriter2, tedy ty souřadnice se zapíšou k každé změně.
    Tudíž v události formCLosing už tuto akci není třeba udělat, obsahuje pravé souřadnice
    */
   [Designer(typeof(FormSettingsWriterDesigner))]
   public class FormSettingsWriter : Component
   {
      Form form;
      /// <summary>
      /// Stays null when the path is null or empty or key creation threw; ReadSettings and
      /// WriteSettings then return at once.
      /// </summary>
      RegistryKey regKey;
      /// <summary>
      /// Left and Top stay 0 until a Move arrives in Normal state; Width and Height are seeded from
      /// the form when Parent is set.
      /// </summary>
      int normalLeft;
      int normalTop;
      int normalWidth;
      int normalHeight;
      /// <summary>
      /// Refreshed only in FormMove, so it holds the state seen at the last move.
      /// </summary>
      FormWindowState windowState;
      public FormSettingsWriter()
      {
      }
      /// <summary>
      /// Adding to the container ties this component's disposal to the container's, which unhooks
      /// the form's events.
      /// </summary>
      public FormSettingsWriter(IContainer container) : this()
      {
         if (container != null)
            container.Add(this);
      }
      protected override void Dispose(bool disposing)
      {
         if (disposing)
            ReleaseParent();
         base.Dispose(disposing);
      }
      /// <summary>
      /// Hidden from the property grid; the designer fills it in when the component is dropped on a
      /// form.
      /// </summary>
      [Browsable(false)]
      public Form Parent
      {
         get { return form; }
         set
         {
            // Unhooking first means that reassigning Parent never leaves handlers on the previous
            // form.
            ReleaseParent();
            form = value;
            if (form != null)
            {
               // ulož si souřadnice
               form.FormClosing += FormClosing;
               form.Resize += FormResize;
               form.Move += FormMove;
               form.Load += FormLoad;
               normalWidth = form.Width;
               normalHeight = form.Height;

               // Any exception from building the path or creating the key leaves regKey null,
               // which silently turns persistence off.
               try
               {
                  string path = GetRegistryFormPath(form);
                  if (!String.IsNullOrEmpty(path))
                     regKey = Registry.CurrentUser.CreateSubKey(path);
               }
               catch
               {
                  regKey = null;
               }
            }
         }
      }
      // uklizeč
      void ReleaseParent()
      {
         if (form != null)
         {
            form.FormClosing -= FormClosing;
            form.Resize -= FormResize;
            form.Move -= FormMove;
            form.Load -= FormLoad;
            form = null;
            regKey = null;
         }
      }

      void FormResize(object sender, EventArgs e)
      {
         // Size changes while maximized or minimized are ignored, so the stored size stays the one
         // the form returns to on restore.
         if (form.WindowState == FormWindowState.Normal)
         {
            normalWidth = form.Width;
            normalHeight = form.Height;
         }
      }
      void FormMove(object sender, EventArgs e)
      {
         if (form.WindowState == FormWindowState.Normal)
         {
            normalLeft = form.Left;
            normalTop = form.Top;
         }
         // The state is recorded on every move, including moves into Maximized or Minimized.
         windowState = form.WindowState;
      }
      void FormLoad(object sender, EventArgs e)
      {
         ReadSettings();
      }
      void FormClosing(object sender, FormClosingEventArgs e)
      {
         WriteSettings();
      }
      void ReadSettings()
      {
         if (regKey == null) return; // není kam !!

         // The form's current values are the defaults, so the first run, with no stored values,
         // keeps the designer's layout.
         int left = (int)regKey.GetValue("Left", form.Left);
         int top = (int)regKey.GetValue("Top", form.Top);
         Point pt = new Point(left, top);
         // The saved top-left corner is accepted only if it lies in some screen's working area.
         // For example, a point of (3000, 100) saved on a monitor that is no longer attached falls
         // back to DesktopLocation.
         bool ok = Screen.AllScreens.Any(s => s.WorkingArea.Contains(pt));
         form.Location = ok ? pt : form.DesktopLocation;

         // tohle by mělo proběhnout až po nstavení souřadnic
         if (ParentIsSizable())
         {
            // Size and state are restored only for sizable borders; fixed-border forms keep their
            // designed size.
            int width = (int)regKey.GetValue("Width", form.Width);
            int height = (int)regKey.GetValue("Height", form.Height);
            FormWindowState state = (FormWindowState)regKey.GetValue("WindowState", (int)form.WindowState);
            form.Size = new Size(width, height);
            // Size is set before the state, so a form restored as Maximized goes back to the saved
            // normal size when un-maximized.
            form.WindowState = state;
         }

         ReadAllSettings(form);
      }
      void WriteSettings()
      {
         if (regKey == null) return; // není kam !!

         // The tracked normal bounds are written, not the current ones, so a maximized form stores
         // its pre-maximize position.
         regKey.SetValue("Left", normalLeft);
         regKey.SetValue("Top", normalTop);
         if (ParentIsSizable())
         {
            regKey.SetValue("Width", normalWidth);
            regKey.SetValue("Height", normalHeight);

            // A minimized state is stored as Normal, so the form never reopens minimized. The
            // field itself is changed as well.
            if (windowState == FormWindowState.Minimized)
               windowState = FormWindowState.Normal;
            regKey.SetValue("WindowState", (int)windowState);
         }

         WriteAllSettings(form);
      }
      bool ParentIsSizable()
      {
         return form.FormBorderStyle == FormBorderStyle.Sizable ||
            form.FormBorderStyle == FormBorderStyle.SizableToolWindow;
      }
      /// <summary>
      /// For controls that are detached and reattached at runtime: removal writes the subtree's
      /// settings and reattachment reads them back. The handler stays subscribed.
      /// </summary>
      public void MarkAsVolatile(Control ctl)
      {
         ctl.ParentChanged += CtlParentChanged;
      }
      static void CtlParentChanged(object sender, EventArgs e)
      {
         Control ctl = (Control)sender;
         if (ctl.Parent != null)
            ReadAllSettings(ctl);
         else
            WriteAllSettings(ctl);
      }
      static public void ReadAllSettings(Control ctl)
      {
         PerformDeepAction(ctl, delegate(ControlSettingsWriter settings)
            {
               settings.ReadSettings();
            }
         );
      }
      static public void WriteAllSettings(Control ctl)
      {
         PerformDeepAction(ctl, delegate(ControlSettingsWriter settings)
            {
               settings.WriteSettings();
            }
         );
      }

      /// <summary>
      /// Depth-first, each control before its children. Controls with no Settings object are
      /// skipped, but their children are still visited.
      /// </summary>
      static void PerformDeepAction(Control ctl, Action<ControlSettingsWriter> action)
      {
         if (ctl is IControlSettingsWriter)
         {
            ControlSettingsWriter settings = (ctl as IControlSettingsWriter).Settings;
            if (settings != null)
               action(settings);
         }
         if (ctl.HasChildren)
         {
            foreach (Control ctl1 in ctl.Controls)
               PerformDeepAction(ctl1, action);
         }
      }

      /// <summary>
      /// Returns null when the control is not on a form. Otherwise the key is rooted at
      /// Software\ZenlaVo\, followed by the form assembly's name and the chain of control names.
      /// </summary>
      static public string GetRegistryFormPath(Control control)
      {
         // jméno asembly a typu
         Form frm = control.FindForm();
         if (frm == null)
            return null;

         // Named ancestors are joined by backslashes and unnamed ones skipped. Example: assembly
         // App.Tools, form Main, panel split1, grid list gives
         // Software\ZenlaVo\App\Tools\Main\split1\list.
         string form = control.Name;
         for (Control ctl = control.Parent; ctl != null; ctl = ctl.Parent)
         {
            if (ctl.Name != string.Empty) form = ctl.Name + "\\" + form;
         }
         string assembly = frm.GetType().Assembly.GetName().Name.Replace('.', '\\');
         return @"Software\ZenlaVo\" + assembly + "\\" + form;
      }
   }

   /// <summary>
   /// When the component is first dropped in the designer, it attaches itself to the form being
   /// designed.
   /// </summary>
   class FormSettingsWriterDesigner : ComponentDesigner
   {
      public override void InitializeNewComponent(IDictionary defaultValues)
      {
         base.InitializeNewComponent(defaultValues);
         FormSettingsWriter form = (FormSettingsWriter)Component;
         // Parent je hlavní formulář, což je první zdědedná komponenta
         form.Parent = (Form)Component.Site.Container.Components[0];
      }
   }

}
