/*
 * Object model of the application's user interface layout, read from and written to an XML file.
 * Gui is the root and holds the app behavior, default command, image and cursor folders, a main
 * menu of menus, toolbars and free controls. Menus and toolbars hold items, and each item can nest
 * further items. Commands are stored as type names. Constructors create every list empty, so a
 * file that omits an element still deserializes to usable empty collections.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using ZenlaVo.Common.DinaMap.Commands;
	using ZenlaVo.Common.Xml;
	
	public class Gui
	{
		public GuiAppBehavior AppBehavior { get; set; }

		[XmlElement("DefaultCommand")]
		public String DefaultCommandClass { get; set; }

		public String ImageFolder { get; set; }

		public String CursorFolder { get; set; }

		public GuiMainMenu MainMenu { get; set; }

		[XmlElement("Toolbar")]
		public List<GuiToolbar> Toolbars { get; set; }

		public List<GuiControl> Controls { get; set; }

		public Gui()
		{
			// ApoGes is the behavior kept when the file gives none.
			this.AppBehavior = GuiAppBehavior.ApoGes;
			this.MainMenu = new GuiMainMenu();
			this.Toolbars = new List<GuiToolbar>();
			this.Controls = new List<GuiControl>();
		}

		public void SetDefaultCommand(Type type)
		{
			// The assembly-qualified name lets Type.GetType resolve the command type later, even
			// from another assembly.
			DefaultCommandClass = type.AssemblyQualifiedName;
		}

		public void Serialize(String file)
		{
			var xmlSerializer = new XmlSerialization();
			xmlSerializer.SerializeToFile(this, file);
		}

		public static Gui Deserialize(String file)
		{
			var xmlSerializer = new XmlSerialization();
			return xmlSerializer.DeserializeFromFile<Gui>(file);
		}
	}

	[XmlType("Item")]
	public class GuiItem
	{
		public GuiItem()
		{
			this.Visible = true;
			this.Buttons = new List<GuiItem>();
		}

		[XmlAttribute]
		public String Name { get; set; }

		[XmlAttribute]
		public String Text { get; set; }

		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean Visible { get; set; }

		[XmlElement("Command")]
		public String CommandClass { get; set; }

		public String Tooltip { get; set; }

		[XmlElement("Shortcut")]
		public String ShortcutStr { get; set; }

		[XmlAttribute("Image")]
		public String ImageFile { get; set; }

		[XmlAttribute("Cursor")]
		public String CursorFile { get; set; }

		[XmlAttribute("DropDownType")]
		public DropDownType DropDownType { get; set; }

		[XmlAttribute("ItemType")]
		public String ItemType { get; set; }

		[XmlAttribute("GroupName")]
		public String GroupName { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public Int32 Width { get; set; }

		[XmlAttribute]
		public String Tag { get; set; }

		[XmlElement("Cursor")]
		public GuiCursor Cursor { get; set; }		
		
		/// <summary>
		/// Nested items use the same Item element name, so submenus and dropdown contents can nest
		/// to any depth.
		/// </summary>
		[XmlElement("Item")]
		public List<GuiItem> Buttons { get; set; }
	}

	[XmlType("MainMenu")]
	public class GuiMainMenu
	{
		[XmlElement("Item")]
		public List<GuiMenu> Items { get; set; }

		public GuiMainMenu()
		{
			this.Items = new List<GuiMenu>();
		}
	}

	public class GuiMenu
	{
		[XmlAttribute]
		public String Name { get; set; }

		[XmlAttribute]
		public String Text { get; set; }

		[XmlElement("Item")]
		public List<GuiItem> Items { get; set; }

		/// <summary>
		/// Counts the items whose Visible is true; an empty menu gives 0.
		/// </summary>
		public int NumItemsVisible()
		{
			int result = 0;
			foreach (GuiItem item in this.Items)
				if (item.Visible == true) result++;

			return result;
		}

		public GuiMenu()
		{
			this.Items = new List<GuiItem>();
		}
	}

	[XmlType("Toolbar")]
	public class GuiToolbar : GuiControl
	{
		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean Visible { get; set; }

		[XmlElement("Item")]
		public List<GuiItem> Items { get; set; }

		public GuiToolbar()
		{
			this.Visible = true;
			this.Items = new List<GuiItem>();
		}
	}
}
