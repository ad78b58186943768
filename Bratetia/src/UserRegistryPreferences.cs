/*
 * Reads and writes per-user settings in the current user's registry hive. Binary values go to the
 * application key, which is opened or created on every access. The named string settings go to a
 * subkey that CreateRegistryKey must open first; until then MenuAppKey is null and those
 * properties throw. The password is stored encrypted with DPAPI for the current user.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Bratetia
{
	/// <summary>
	/// Clase estática que guarda las preferencias de usuario en el sistema.
	/// Lo utilizaremos para guardar el usuario y password del último acceso para
	/// poder acceder directamente cuando se repita.
	/// </summary>
	public static class UserRegistryPreferences
	{		
		internal static string CATEGORY = @"Software\DinaNet\" + Utils.AppName;
		internal const string KEY_USER = "Usuario";
		internal const string KEY_CONFIG = "Config";
		internal const string KEY_PWD = "Password";
		internal const string KEY_SERVER = "Servidor";
		internal const string KEY_DATABASE = "Database";
		internal const string KEY_WIN_AUTH = "WindowsAuthentication";
		
		private static RegistryKey appKey
		{
			get
			{
				return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CATEGORY, true) ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CATEGORY);
			}
		}
		
		private static RegistryKey menuAppKey;
		public static RegistryKey MenuAppKey
		{
			get { return menuAppKey; }
		}
		
		public static void CreateRegistryKey(string value)
		{
			// Opens the subkey writable and creates it when it is missing; all later property
			// calls use this one handle.
			menuAppKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(String.Format(@"{0}\{1}", CATEGORY, value), true) ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(String.Format(@"{0}\{1}", CATEGORY, value));
		}

		public static string User
		{
			// Returns null when the value is absent, and the cast throws if a non-string value is
			// stored there.
			get { return (string)MenuAppKey.GetValue(KEY_USER); }
			set { MenuAppKey.SetValue(KEY_USER, value); }
		}

		public static string Password
		{
			get 
			{ 
				object ret = MenuAppKey.GetValue(KEY_PWD);
				string password;
				// A binary value is decrypted and a string value is returned as stored, while a
				// missing value or a failed decryption gives an empty string.
				byte[] protectedPassword = ret as byte[];
				if (protectedPassword != null)
				{
					try
					{
						password = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedPassword, null, DataProtectionScope.CurrentUser));
					}
					catch (CryptographicException)
					{
						password = String.Empty;
					}
				}
				else
				{
					password = ret == null ? String.Empty : (string)ret;
				}
				
				return password;
			}
			set
			{
				// Encrypts the UTF-8 bytes so only the same Windows user can decrypt them; a null
				// value throws.
				byte[] protectedPassword = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
				MenuAppKey.SetValue(KEY_PWD, protectedPassword, RegistryValueKind.Binary);
			}
		}
		public static string Servidor
		{
			get { return (string)MenuAppKey.GetValue(KEY_SERVER); }
			set { MenuAppKey.SetValue(KEY_SERVER, value); }
		}
		public static string Database
		{
			get { return (string)MenuAppKey.GetValue(KEY_DATABASE); }
			set { MenuAppKey.SetValue(KEY_DATABASE, value); }
		}
		public static string Config
		{
			get { return (string)MenuAppKey.GetValue(KEY_CONFIG); }
			set { MenuAppKey.SetValue(KEY_CONFIG, value); }
		}		
		
		public static byte WindowsAuthentication
		{
			get 
			{ 
				if(MenuAppKey.GetValue(KEY_WIN_AUTH) != null)
				{
					// SetValue stores a byte as its decimal text because only Int32 maps to a
					// DWORD, so the getter parses that string back.
					return byte.Parse((string)MenuAppKey.GetValue(KEY_WIN_AUTH));;
				}
				else
				{
					return 0;
				}
			}
			set { MenuAppKey.SetValue(KEY_WIN_AUTH, value); }
		}
		
		public static byte[] Pack(object o) 
		{
			MemoryStream stm = new MemoryStream();
			Utils.WriteObject(o, stm);
			stm.Close();
			// ToArray still works after Close on a MemoryStream.
			return stm.ToArray();	
		}

		public static void SetRegistryBinaryValue(string key, object value)
		{
			appKey.SetValue(key, value, RegistryValueKind.Binary);
		}

		public static object GetRegistryBinaryValue(string key)
		{
			return appKey.GetValue(key);
		}

	}
}
