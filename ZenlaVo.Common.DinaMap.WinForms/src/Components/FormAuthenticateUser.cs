/*
 * A modal Windows Forms dialog that edits the connection data of a DatabaseUserAuthenticationData
 * and keeps reusable named connections. Authenticate copies the incoming values into the controls,
 * sets which fields are shown, and reloads the saved connections for the current database type
 * from the config file. It then shows the dialog and copies the edited values back only when the
 * dialog ends with OK. The accept handler checks the required fields and, if a name is given,
 * stores or overwrites that named entry with an encrypted password before closing. Choosing a
 * saved name in the combo box refills the fields and decrypts the password.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	/// <summary>
	/// Modal dialog that fills the IDatabaseUserAuthentication data and keeps named connections per
	/// database type in a file under the user's application data folder.
	/// </summary>
	public class FormAuthenticateUser : Form, ZenlaVo.Common.Types.Providers.IDatabaseUserAuthentication
	{
		/// <summary>
		/// File name only; the constructor joins it to the per-product application data folder to
		/// build pathServer.
		/// </summary>
		const string ListServer = "BBDDUserAuthentication.config";

		/// <summary>
		/// Full path of the saved-connections file, read in InitializeConnections and written when
		/// a named connection is accepted.
		/// </summary>
		private readonly string pathServer;
		/// <summary>
		/// In-memory saved connections, keyed by database type and reloaded from pathServer each
		/// time the dialog is prepared.
		/// </summary>
		private readonly ZenlaVo.Common.Types.Providers.DatabaseUserAuthenticationSaves saves;
		/// <summary>
		/// Selects which list in saves is shown and updated; it is only assigned in Authenticate.
		/// </summary>
		private ZenlaVo.Common.Types.Providers.BBDDTypes bbddTypes;

		/// <summary>
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.Button buttonAccept;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPassword;
		private Label labelServer;
		private TextBox textBoxServer;
		private Label labelDatabase;
		private TextBox textBoxDataBase;
		private CheckBox checkBoxIntegratedSecurity;
		private Label labelPort;
		private TextBox textBoxPort;
		private ComboBox comboBoxName;
		private Label labelName;
		private Label labelMen;
		private CheckBox checkBoxReadOnly;

		/// <summary>
		/// Translate runs after InitializeComponent because it needs the controls to exist. The
		/// support defaults set here are overwritten by every Authenticate call.
		/// </summary>
		public FormAuthenticateUser()
		{
			InitializeComponent();
			ZenlaVo.Common.Types.Helpers.Translate(this);

			SupportIntegratedSecurity = true;
			SupportPort = false;

			var serializationFactory = ZenlaVo.Common.Types.IoC.Resolve<ZenlaVo.Common.Types.Interfaces.IXmlSerializationFactory>();
			saves = new ZenlaVo.Common.Types.Providers.DatabaseUserAuthenticationSaves(serializationFactory);

			// The folder is named after the product, so each application keeps its own list.
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName);
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			pathServer = Path.Combine(folder, ListServer);
		}

		/// <summary>
		/// Focus goes to the first empty field in the order server, database, user; when all three
		/// are filled, it goes to the password.
		/// </summary>
		protected void InitializeConnections()
		{
			comboBoxName.Items.Clear();
			comboBoxName.Text = string.Empty;
			// OpenOrCreate leaves an empty file on first use instead of failing when nothing has
			// been saved yet.
			using (var file = File.Open(pathServer, FileMode.OpenOrCreate))
			{
				saves.ReadDatabaseUserAuthenticationSaves(file);
			}
			// A database type with nothing saved has no key, so it adds no names.
			if (saves.Saves.ContainsKey(bbddTypes))
			{
				foreach (var des in saves.Saves[bbddTypes])
				{
					comboBoxName.AutoCompleteCustomSource.Add(des.Name);
					comboBoxName.Items.Add(des.Name);
				}
			}
			if (textBoxServer.Text == string.Empty)
			{
				textBoxServer.Focus();
			}
			else if (textBoxDataBase.Text == string.Empty)
			{
				textBoxDataBase.Focus();
			}
			else if (textBoxUser.Text == string.Empty)
			{
				textBoxUser.Focus();
			}
			else
			{
				textBoxPassword.Focus();
			}
		}

		#region IDatabaseUserAuthentication Members

		/// <summary>
		/// Returns true only when the user accepts. In that case the edited values, already trimmed
		/// by the property getters, are written back into userAuthentication.
		/// </summary>
		public bool Authenticate(ZenlaVo.Common.Types.Providers.DatabaseUserAuthenticationData userAuthentication)
		{
            this.Text = "Conexión a Base de Datos " + userAuthentication.BBDDType;
			SupportServer = userAuthentication.SupportServer;
			SupportDatabase = userAuthentication.SupportDatabase;			
			SupportIntegratedSecurity = userAuthentication.SupportIntegratedSecurity;
			SupportPort = userAuthentication.SupportPort;
			// bbddTypes must be set before InitializeConnections, which lists only the saved
			// connections of this type.
			bbddTypes = userAuthentication.BBDDType;
			// Null inputs become empty strings because the text setters call Trim.
			Server = userAuthentication.Server ?? string.Empty;
			Port = userAuthentication.Port;
			Database = userAuthentication.Database ?? string.Empty;
			IntegratedSecurity = userAuthentication.IntegratedSecurity;
			ReadOnly = userAuthentication.ReadOnly;
			User = userAuthentication.User ?? string.Empty;
			Password = userAuthentication.Password ?? string.Empty;

			InitializeConnections();
			// On cancel, userAuthentication is left as it was received.
			if (ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			userAuthentication.SupportServer = SupportServer;
			userAuthentication.SupportDatabase = SupportDatabase;
			userAuthentication.Server = Server;
			userAuthentication.Port = Port;
			userAuthentication.Database = Database;
			userAuthentication.IntegratedSecurity = IntegratedSecurity;
			userAuthentication.ReadOnly = ReadOnly;
			userAuthentication.User = User;
			userAuthentication.Password = Password;
			return true;
		}

		/// <summary>
		/// Each Support property hides or shows a label and its text box together, and the getter
		/// reads the label's Visible value.
		/// </summary>
		public bool SupportPort
		{
			get
			{
				return labelPort.Visible;
			}
			set
			{
				labelPort.Visible = value;
				textBoxPort.Visible = value;
			}
		}

		public bool SupportServer
		{
			get
			{
				return labelServer.Visible;
			}
			set
			{
				labelServer.Visible = value;
				textBoxServer.Visible = value;
			}
		}

		public bool SupportDatabase
		{
			get
			{
				return labelDatabase.Visible;
			}
			set
			{
				labelDatabase.Visible = value;
				textBoxDataBase.Visible = value;
			}
		}

		/// <summary>
		/// Unlike the other Support flags, this one enables or disables the check box instead of
		/// hiding it, so the option stays visible but cannot be changed.
		/// </summary>
		public bool SupportIntegratedSecurity
		{
			get
			{
				return checkBoxIntegratedSecurity.Enabled;
			}
			set
			{
				checkBoxIntegratedSecurity.Enabled = value;
			}
		}

		public string Server
		{
			get
			{
				return textBoxServer.Text.Trim();
			}
			set
			{
				textBoxServer.Text = value.Trim();
			}
		}

		/// <summary>
		/// Together with the setter, a positive port survives a round trip, while 0 stands for an
		/// empty box.
		/// </summary>
		public int Port
		{
			get
			{
				var trimmedPort = textBoxPort.Text.Trim();
				// Empty or non-numeric text reads as 0; for example " 5432 " gives 5432 and "abc"
				// gives 0.
				if (string.IsNullOrEmpty(trimmedPort)) return 0;

				int result;
				return int.TryParse(trimmedPort, out result) ? result : 0;
			}
			set
			{
				// Zero or negative ports clear the text box, so 0 means "no port" in
				// both directions.
				if (value > 0)
				{
					textBoxPort.Text = value.ToString();
				}
				else
				{
					textBoxPort.Text = string.Empty;
				}
			}
		}

		public string Database
		{
			get
			{
				return textBoxDataBase.Text.Trim();
			}
			set
			{
				textBoxDataBase.Text = value.Trim();
			}
		}

		public bool IntegratedSecurity
		{
			get
			{
				return checkBoxIntegratedSecurity.Checked;
			}
			set
			{
				checkBoxIntegratedSecurity.Checked = value;
			}
		}
		
		public bool ReadOnly
		{
			get 
			{ 
				return checkBoxReadOnly.Checked; 
			}
			set 
			{ 
				checkBoxReadOnly.Checked = value;
			}
		}

		public string User
		{
			get
			{
				return textBoxUser.Text.Trim();
			}
			set
			{
				textBoxUser.Text = value.Trim();
			}
		}

		/// <summary>
		/// Leading and trailing spaces in the password are dropped on both read and write.
		/// </summary>
		public string Password
		{
			get
			{
				return textBoxPassword.Text.Trim();
			}
			set
			{
				textBoxPassword.Text = value.Trim();
			}
		}

		#endregion

		/// <summary>
		/// Runs for the Accept button and, because it is the form's AcceptButton, also when Enter
		/// is pressed. Validation only checks the fields that are shown.
		/// </summary>
		private void buttonAccept_Click(object sender, System.EventArgs e)
		{
			// Returning without setting DialogResult keeps the dialog open for the user to finish
			// the fields.
			if (SupportServer && Server == string.Empty) return;
			if (SupportDatabase && Database == string.Empty) return;
			if (!IntegratedSecurity)
			{
				// User and password are both required unless Windows integrated security is
				// checked.
				if (User == string.Empty || Password == string.Empty) return;
			}

			var name = comboBoxName.Text;
			// A blank name skips saving; a name already saved for this database type has its
			// values overwritten.
			if (!string.IsNullOrWhiteSpace(name) )
			{
				if (!saves.Saves.ContainsKey(bbddTypes))
				{
					saves.Saves.Add(bbddTypes,new System.Collections.Generic.List<ZenlaVo.Common.Types.Providers.DatabaseUserElem>());
				}
				// The name match is exact and case-sensitive, so "Prod" and "prod" are saved as
				// separate entries.
				var userElem=saves.Saves[bbddTypes].Find(p => p.Name == name);
				// The password is stored encrypted and decrypted again when the name is chosen in
				// the combo box.
				var listValues = new ZenlaVo.Common.Types.Providers.DatabaseUserValues(Server, Port, Database, User, ZenlaVo.Common.Types.Cryptography.Passwords.Encrypt(Password), IntegratedSecurity, ReadOnly);
				if (userElem != null)
				{
					userElem.ListValues = listValues;
				}
				else
				{
					userElem = new ZenlaVo.Common.Types.Providers.DatabaseUserElem() { Name = name, ListValues = listValues };
					saves.Saves[bbddTypes].Add(userElem);
				}
				// The whole set of saved connections for every database type is written back to
				// the file, not only the changed entry.
				saves.WriteDatabaseUserAuthenticationSaves(pathServer);
			}

			// Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Under integrated security the credentials are neither editable nor validated.
		/// </summary>
		private void checkBoxIntegratedSecurity_CheckedChanged(object sender, EventArgs e)
		{
			// Without credentials enabled, the user and password fields keep whatever text they
			// hold; the accept handler then skips checking them.
			textBoxUser.Enabled = !checkBoxIntegratedSecurity.Checked;
			textBoxPassword.Enabled = !checkBoxIntegratedSecurity.Checked;
		}

		/// <summary>
		/// Fires when the user picks a name. Text that matches no saved name returns early and
		/// leaves the fields unchanged.
		/// </summary>
		private void comboBoxName_SelectedValueChanged(object sender, EventArgs e)
		{
			var exist=saves.Saves[bbddTypes].Find(p => p.Name == comboBoxName.Text);
			if (exist == null)
			{
				return;
			}
			var lv = exist.ListValues;
			Server = lv.Server;
			Port = lv.Port;
			Database = lv.Database;
			User = lv.User;
			// Decrypt reverses the Encrypt applied in buttonAccept_Click, so the password box
			// again holds the plain text the user typed.
			Password = ZenlaVo.Common.Types.Cryptography.Passwords.Decrypt(lv.Password);
			// Integrated security is restored only when this form supports it, because the check
			// box is disabled otherwise.
			IntegratedSecurity = lv.IntegratedSecurity && SupportIntegratedSecurity;
			ReadOnly = lv.ReadOnly;
		}

		/// <summary>
		/// Disposes the designer container; the controls are disposed by the base Form as children.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Código generado por el Diseñador de Windows Forms

		/// <summary>
		/// Designer layout. The Cancel button carries DialogResult.Cancel and is the form's
		/// CancelButton, so it or Esc closes the dialog as cancelled. Because ControlBox is false,
		/// the dialog has no close box and is closed through these two buttons.
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.buttonAccept = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelServer = new System.Windows.Forms.Label();
			this.textBoxServer = new System.Windows.Forms.TextBox();
			this.labelDatabase = new System.Windows.Forms.Label();
			this.textBoxDataBase = new System.Windows.Forms.TextBox();
			this.checkBoxIntegratedSecurity = new System.Windows.Forms.CheckBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.comboBoxName = new System.Windows.Forms.ComboBox();
			this.labelName = new System.Windows.Forms.Label();
			this.labelMen = new System.Windows.Forms.Label();
			this.checkBoxReadOnly = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Location = new Point(10, 174);
			this.label.Name = "label";
			this.label.Size = new Size(82, 13);
			this.label.TabIndex = 7;
			this.label.Text = "Usuario";
			this.label.TextAlign = ContentAlignment.TopRight;
			// 
			// textBoxUser
			// 
			this.textBoxUser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxUser.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBoxUser.Location = new Point(98, 169);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new Size(376, 21);
			this.textBoxUser.TabIndex = 8;
			// 
			// buttonAccept
			// 
			this.buttonAccept.AccessibleRole = AccessibleRole.PushButton;
			this.buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.buttonAccept.Location = new Point(98, 245);
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.Size = new Size(141, 28);
			this.buttonAccept.TabIndex = 11;
			this.buttonAccept.Text = "Aceptar";
			this.buttonAccept.UseVisualStyleBackColor = true;
			this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleRole = AccessibleRole.PushButton;
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(271, 245);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(141, 28);
			this.buttonCancel.TabIndex = 12;
			this.buttonCancel.Text = "Cancelar";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Location = new Point(10, 201);
			this.label1.Name = "label1";
			this.label1.Size = new Size(82, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Contraseña";
			this.label1.TextAlign = ContentAlignment.TopRight;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxPassword.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBoxPassword.Location = new Point(98, 196);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new Size(376, 21);
			this.textBoxPassword.TabIndex = 10;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// labelServer
			// 
			this.labelServer.Location = new Point(10, 93);
			this.labelServer.Name = "labelServer";
			this.labelServer.Size = new Size(82, 13);
			this.labelServer.TabIndex = 0;
			this.labelServer.Text = "Servidor";
			this.labelServer.TextAlign = ContentAlignment.TopRight;
			// 
			// textBoxServer
			// 
			this.textBoxServer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxServer.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			this.textBoxServer.AutoCompleteSource = AutoCompleteSource.CustomSource;
			this.textBoxServer.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBoxServer.Location = new Point(98, 88);
			this.textBoxServer.Name = "textBoxServer";
			this.textBoxServer.Size = new Size(376, 21);
			this.textBoxServer.TabIndex = 1;
			// 
			// labelDatabase
			// 
			this.labelDatabase.Location = new Point(10, 120);
			this.labelDatabase.Name = "labelDatabase";
			this.labelDatabase.Size = new Size(82, 13);
			this.labelDatabase.TabIndex = 4;
			this.labelDatabase.Text = "Base de datos";
			this.labelDatabase.TextAlign = ContentAlignment.TopRight;
			// 
			// textBoxDataBase
			// 
			this.textBoxDataBase.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxDataBase.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBoxDataBase.Location = new Point(98, 115);
			this.textBoxDataBase.Name = "textBoxDataBase";
			this.textBoxDataBase.Size = new Size(376, 21);
			this.textBoxDataBase.TabIndex = 5;
			// 
			// checkBoxIntegratedSecurity
			// 
			this.checkBoxIntegratedSecurity.AutoSize = true;
			this.checkBoxIntegratedSecurity.Location = new Point(98, 146);
			this.checkBoxIntegratedSecurity.Name = "checkBoxIntegratedSecurity";
			this.checkBoxIntegratedSecurity.Size = new Size(183, 17);
			this.checkBoxIntegratedSecurity.TabIndex = 6;
			this.checkBoxIntegratedSecurity.Text = "Seguridad integrada de Windows";
			this.checkBoxIntegratedSecurity.UseVisualStyleBackColor = true;
			this.checkBoxIntegratedSecurity.CheckedChanged += new System.EventHandler(this.checkBoxIntegratedSecurity_CheckedChanged);
			// 
			// labelPort
			// 
			this.labelPort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.labelPort.Location = new Point(480, 93);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new Size(69, 13);
			this.labelPort.TabIndex = 2;
			this.labelPort.Text = "Puerto";
			this.labelPort.TextAlign = ContentAlignment.TopRight;
			// 
			// textBoxPort
			// 
			this.textBoxPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			this.textBoxPort.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBoxPort.Location = new Point(555, 88);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new Size(43, 21);
			this.textBoxPort.TabIndex = 3;
			// 
			// comboBoxName
			// 
			this.comboBoxName.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			this.comboBoxName.AutoCompleteSource = AutoCompleteSource.CustomSource;
			this.comboBoxName.FormattingEnabled = true;
			this.comboBoxName.Location = new Point(98, 29);
			this.comboBoxName.Name = "comboBoxName";
			this.comboBoxName.Size = new Size(201, 21);
			this.comboBoxName.TabIndex = 13;
			this.comboBoxName.SelectedValueChanged += new System.EventHandler(this.comboBoxName_SelectedValueChanged);
			// 
			// labelName
			// 
			this.labelName.AutoSize = true;
			this.labelName.Location = new Point(48, 32);
			this.labelName.Name = "labelName";
			this.labelName.Size = new Size(44, 13);
			this.labelName.TabIndex = 14;
			this.labelName.Text = "Nombre";
			// 
			// labelMen
			// 
			this.labelMen.AutoSize = true;
			this.labelMen.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labelMen.Location = new Point(306, 26);
			this.labelMen.Name = "labelMen";
			this.labelMen.Size = new Size(170, 26);
			this.labelMen.TabIndex = 15;
			this.labelMen.Text = "Nombre de la conexión para \r\npoder reutilizarla en el futuro";
			// 
			// checkBoxReadOnly
			// 
			this.checkBoxReadOnly.AutoSize = true;
			this.checkBoxReadOnly.Location = new Point(392, 146);
			this.checkBoxReadOnly.Name = "checkBoxReadOnly";
			this.checkBoxReadOnly.Size = new Size(82, 17);
			this.checkBoxReadOnly.TabIndex = 16;
			this.checkBoxReadOnly.Text = "Sólo lectura";
			this.checkBoxReadOnly.UseVisualStyleBackColor = true;
			// 
			// FormAuthenticateUser
			// 
			this.AcceptButton = this.buttonAccept;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(610, 281);
			this.ControlBox = false;
			this.Controls.Add(this.checkBoxReadOnly);
			this.Controls.Add(this.labelMen);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.comboBoxName);
			this.Controls.Add(this.checkBoxIntegratedSecurity);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.textBoxDataBase);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelDatabase);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.textBoxServer);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.labelServer);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.label);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "FormAuthenticateUser";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Conexión a Base de Datos";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
