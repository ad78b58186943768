/*
 * Resolves a user name and password for a credential store id. It looks first in an in-process
 * cache, then in the saved user preferences, and finally asks the user through a modal form.
 * Cached entries live in a static Hashtable keyed by store id for the lifetime of the process.
 * Saved entries live in SettingsUsr.PreferencesTable under GLOBAL keys prefixed "USER:", "PWD:"
 * and "NoMostrarFormularioUserPwd:". When AllowBypassPasswordForm is set and the user earlier
 * opted out of the form, non-empty saved credentials are returned without showing any dialog.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Bratetia.Preferences
{
	public class PasswordManager
	{
		public PasswordManager()
		{
		}

		/// <summary>
		/// Throws ApplicationException when the user cancels the form. Throws Exception when
		/// nothing is cached for idStore and the process is hosted, because no dialog can be shown
		/// then.
		/// </summary>
		public static PasswordData GetPasswordData(string txtPrompt, string txtServerData, string idStore)
		{
			PasswordData pd = new PasswordData();

			// Si el usuario ha marcado opción de no-mostrar el formulario, obtenemos los datos
			//  desde la configuración de usuario almacenada y no mostramos formulario ninguno.
			bool noMostrarFormularioUserPwd = false;
			if (AllowBypassPasswordForm)
			{
				noMostrarFormularioUserPwd = true.Equals(SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "NoMostrarFormularioUserPwd:" + idStore]);
				if (noMostrarFormularioUserPwd == true)
				{
					// The "SETNoForm" marker is stored together with the id entry below. A marker
					// with no id entry is treated as a cleared session: the saved values are
					// blanked, so the check after this fails and control goes on to the form.
					if (hashUbicacionClave.ContainsKey("SETNoForm" + idStore) && (hashUbicacionClave.ContainsKey(idStore) == false))
					{
						SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "USER:" + idStore] = "";
						SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "PWD:" + idStore] = "";
					}
					pd.User = (string)SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "USER:" + idStore];
					pd.Password = (string)SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "PWD:" + idStore];
					// The bypass succeeds only when both saved values are non-empty. Otherwise
					// control continues to the cache-and-form path below.
					if ( (pd.User != null) && (pd.User != string.Empty)
						&& (pd.Password != null) && (pd.Password != string.Empty) )
					{
						StorePasswordAtHash("SETNoForm" + idStore, pd);
						StorePasswordAtHash(idStore, pd);
						return pd;
					}
				}
			}
			
			// Primero asumimos que los datos estan almacenados
			if (DameClaveHash(idStore) == null)
			{
				// Saved values are read here only to prefill the form. In the hosted case the
				// throw discards them.
				pd.User = (string) SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "USER:" + idStore];
				pd.Password = (string) SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "PWD:" + idStore];
				if (Common.IsHosted())
				{
					throw new Exception("No se encontraron credenciales almacenadas y no se puede mostrar el diálogo de petición al ser un entorno hospedado");
				}
				FormPasswordManager fp = new FormPasswordManager();
				fp.Owner = AppInfo.MainForm;

				fp.MostrarOpcionNoVolverAMostrarFormulario = AllowBypassPasswordForm;

				fp.SetUserData(txtPrompt, txtServerData, pd.User, pd.Password);
				DialogResult dlgRes = fp.ShowDialog();
				if (dlgRes == DialogResult.OK)
				{
					fp.Hide();
					Application.DoEvents();
					pd.User = fp.OptUser;
					pd.Password = fp.OptPassword;
					// With the store option ticked, both values are saved. Otherwise, if the typed
					// user equals the saved one, the user is kept and the saved password is
					// blanked.
					if (fp.OptStorePassword)
					{
						GuardarDatos(idStore, pd.User, pd.Password);
					}
					else if( (string) SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "USER:" + idStore] == pd.User)
					{
						GuardarDatos(idStore, pd.User, "");
					}
					// The opt-out choice is written after every accepted dialog. Saving the user
					// preferences immediately also persists the GuardarDatos changes above.
					SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, "NoMostrarFormularioUserPwd:" + idStore] = fp.UsuarioNoQuiereVolverAVerFormulario;
					SettingsUsr.Save();
				}
				else
				{
					throw new ApplicationException("Sesión cancelada por el usuario");
				}
			}
			else
			{
				// Cache hit: the form is never shown for this id.
				pd.User = DameClaveHash(idStore).User;
				pd.Password = DameClaveHash(idStore).Password;
			}
			return pd; 
		}

		/// <summary>
		/// Process-wide PasswordData cache keyed by store id. It also holds "SETNoForm"-prefixed
		/// markers for ids that were served through the bypass.
		/// </summary>
		static Hashtable hashUbicacionClave = new Hashtable();

		/// <summary>
		/// Returns the cached PasswordData for idStore, or null when there is none.
		/// </summary>
		internal static PasswordData DameClaveHash(string idStore)
		{
			if (hashUbicacionClave.ContainsKey(idStore))
			{
				return (PasswordData) hashUbicacionClave[idStore];
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Adds only when the id is absent; an existing entry is kept and pd is ignored. Replacing
		/// credentials therefore needs ClearPasswordAtHash first.
		/// </summary>
		public static void StorePasswordAtHash( string idStore, PasswordData pd )
		{
			if (!hashUbicacionClave.ContainsKey( idStore ))
			    hashUbicacionClave.Add( idStore, pd );
		}
		/// <summary>
		/// Removes only the id entry and leaves its "SETNoForm" marker, which GetPasswordData reads
		/// as a cleared bypass session.
		/// </summary>
		public static void ClearPasswordAtHash(string idStore)
		{
			if (hashUbicacionClave.ContainsKey(idStore))
				hashUbicacionClave.Remove(idStore);
		}

		///<summary>Crea el parámetro AllowBypassPasswordForm 
		///que activa y desactiva la presentación del FormPasswordManager.
		///</summary>
		public static bool AllowBypassPasswordForm = false;


		/// <summary>
		/// Writes each value only when it differs from the stored one, so unchanged values do not
		/// mark their entries dirty. Nothing reaches disk until a Save.
		/// </summary>
		private static void GuardarDatos(string idStore, string usuario, string clave)
		{
			if ((string)SettingsUsr.PreferencesTable [Settings.Scope.GLOBAL, "USER:" + idStore] != usuario)
			{
				SettingsUsr.PreferencesTable [Settings.Scope.GLOBAL, "USER:" + idStore] = usuario;
			}
			if ((string)SettingsUsr.PreferencesTable [Settings.Scope.GLOBAL, "PWD:" + idStore] != clave)
			{
				SettingsUsr.PreferencesTable [Settings.Scope.GLOBAL, "PWD:" + idStore] = clave;
			}
		}
	}
}
