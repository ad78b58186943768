/*
 * Holds the parts of an Access connection string, either a UDL file or an MDB file with an
 * optional password, and converts between the project's "Key=Value;" text form and an OLE DB
 * connection string. File paths are stored relative to the document's project path and are made
 * absolute again only when the OLE DB string is built.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Data.DataSourceProviders
{ 
	public class AccessConnectionStringBuilder
	{
		private readonly Document document;

		private string udlFile;
		private string mdbFile;
		private string password;

		public string ConnectionString
		{
			get
			{
				// A UDL file takes precedence: when one is set, the MDB file and password are left
				// out of the result.
				if (!string.IsNullOrEmpty(udlFile))
					return "UdlFile=" + udlFile;
				
				string str = "MdbFile=" + MdbFile;
				if (!string.IsNullOrEmpty(Password))
					str += ";Password=" + Password;

				return str;
			}
			set
			{
				udlFile = "";
				mdbFile = "";
				password = "";

				if (string.IsNullOrEmpty(value))
					return;

				// When UdlFile is present, MdbFile and Password keep the empty values from the
				// reset above; when it is absent, TryGetValue leaves udlFile null, which the
				// null-or-empty checks treat as unset.
				Dictionary<string, string> dicConnectionString = Util.StringToDic(value, ';', '=');
				if (!dicConnectionString.TryGetValue("UdlFile", out udlFile))
				{ 
					if (!dicConnectionString.TryGetValue("MdbFile", out mdbFile))
						mdbFile = "";
					if (!dicConnectionString.TryGetValue("Password", out password))
						password = "";
				}

				if (!string.IsNullOrEmpty(udlFile))
					udlFile = Helpers.RelativePath(document.ProjectPathName, udlFile);
				if (!string.IsNullOrEmpty(mdbFile))
					mdbFile = Helpers.RelativePath(document.ProjectPathName, mdbFile);
			}
		}

		internal string OleDbConnectionString
		{
			get
			{
				if (!string.IsNullOrEmpty(udlFile))
					return "File Name=" + Helpers.AbsolutePath(document.ProjectPathName, udlFile);

				string str = "Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=False;Data Source=" + Helpers.AbsolutePath(document.ProjectPathName, mdbFile);
				if (!string.IsNullOrEmpty(password))
					str += ";Jet OLEDB:Database Password=" + password;

				return str;
			}
		}

		
		public string UdlFile
		{
			get { return udlFile; }
			set { udlFile = value; }
		}

		public string MdbFile
		{
			get { return mdbFile; }
			set { mdbFile = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		
		public AccessConnectionStringBuilder(Document document, string connectionString)
		{
			this.document = document;
			// Document must be assigned first because the setter resolves any non-empty path
			// against its project path.
			ConnectionString = connectionString;
		}
	}
}
