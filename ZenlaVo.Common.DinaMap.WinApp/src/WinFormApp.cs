namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.Types.AppSupport;

	/// <summary>
	/// The desktop program's description, read from this assembly's attributes; Name is also the
	/// folder of the user's preferences.
	/// </summary>
	public class WinFormApp : IApp
	{
		public WinFormApp()
		{
			var data = new AssemblyInfoData(typeof(WinFormApp).Assembly);
			Name = data.Product;
			Title = data.Title;
			Description = data.Description;
			Copyright = data.Copyright;
			Company = data.Company;
			Version = data.Version;
			BinPath = Application.StartupPath;
			AppType = AppType.WinForms;
			UserRole = AppUserRole.Unlimited;
			Platform = Environment.Is64BitProcess ? "x64" : "x86";
			// The program's icon is the one its splash screen carries.
			Icon = new System.ComponentModel.ComponentResourceManager(typeof(FormSplash)).GetObject("$this.Icon");
		}

		public String Name { get; set; }
		public String Description { get; set; }
		public String Title { get; set; }
		public String Copyright { get; set; }
		public String Company { get; set; }
		public String BinPath { get; set; }
		public AppType AppType { get; set; }
		public Version Version { get; set; }
		public Object Icon { get; set; }
		public AppUserRole UserRole { get; set; }
		public String Platform { get; set; }
	}
}
