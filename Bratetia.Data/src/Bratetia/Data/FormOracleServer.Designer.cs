namespace Bratetia.Data{
	public  partial class FormOracleServer{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
    private System.Windows.Forms.TextBox txtTns;
    private System.Windows.Forms.CheckBox chkAuthenticationType;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox txtUsuario;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Label label7;
    private Bratetia.SimpleControls.Button BtnAceptar;
    private Bratetia.SimpleControls.Button BtnCancelar;
    private System.Windows.Forms.CheckBox ckkSavePassword;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.TextBox txtDescripcion;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.TextBox txtAlias;
    private System.Windows.Forms.CheckBox chkEnabled;
	}
}
