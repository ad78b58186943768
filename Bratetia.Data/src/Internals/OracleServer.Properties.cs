/*
 * Holds the settings for one Oracle connection and shows them in a property grid through the
 * attributes on each property. Credentials flow through EncryptedPassword, which encrypts on every
 * assignment. ConnectionStringWithCredentials then either decrypts the stored password or asks
 * PasswordManager for credentials before building the connection string. EditarAtributos opens
 * FormOracleServer, which writes its edits straight back into this instance.
 */
using System;
using Bratetia.Preferences;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.Data;

namespace Internals {
	internal partial class OracleServerSettings {
    private string sAlias = null;
    private string sServer = null;
    private string sFullDescripcion = null;
    private bool bIsUseWindowsAuthentication = false;
    private string sUser = null;
    private string sPassword = null;
    private bool bIsSavePassword = false;
    private int numMaxPuntuales = 0;
    private int numMaxOtros = 0;
    /// <summary>
    /// Starts at -1, and nothing in this class changes it; BlobBufferSize only exposes it.
    /// </summary>
    private int nSizeBufferBlob = -1;

    /// <summary>
    /// Returns the alias when it is set and not empty, otherwise a fixed name. This string also
    /// labels the password prompt in ConnectionStringWithCredentials.
    /// </summary>
    public override string ToString() {
      if( sAlias != null )
        if( sAlias.Length > 0 )
          return sAlias;
      return "ORACLE_SERVER";
    }

    #region Configurables
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Description( "Indique el alias del servidor/instancia de Oracle. Normalmente es el definido en el fichero TNSNAMES.ORA" )]
    [Browsable( true )]
    [Category( "Conexión" )]
    [DisplayName( "Servidor de la BD" )]
    public string TnsAlias { get { return sServer; } set { sServer = value; } }
    #endregion
    #region Properties
    [Browsable( false )]
    [Category( "Internal" )]
    public override string Category { get { return "ORACLE"; } }

    [Browsable( false )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Category( "Behavior" )]
    [Description( "Descripcion de este acceso" )]
    public override string AccessDescription {
      get {
        if( sServer != null )
          if( sServer.Length > 0 )
            return "Instancia o servidor de la BD ORACLE utilizable: " + sServer;
        return "No RUTA";
      }
    }

    [Category( "General" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Description( "Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión" )]
    [Browsable( true )]
    [DisplayName( "Nombre Corto" )]
    public override string ServerAlias {
      get { return sAlias; }
      set { sAlias = value; }
    }

    [DisplayName( "Descripción" )]
    [Browsable( true )]
    [Category( "General" )]
    [Description( "Descripción abreviada de esta conexión y los datos que contiene" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    public override string Description {
      get { return sFullDescripcion; }
      set { sFullDescripcion = value; }
    }
    
    [Browsable( true )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [DisplayName( "Autenticación de Windows" )]
    [Category( "Conexión" )]
    [Description( "Indique si desea utilizar la autenticación integrada de Windows" )]
    public bool UseWindowsAuth {
      get { return bIsUseWindowsAuthentication; }
      set { bIsUseWindowsAuthentication = value; }
    }
    
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Description( "Usuario que se utilizará para abrir esta conexión" )]
    [Category( "Conexión" )]
    [Browsable( true )]
    [DisplayName( "Usuario" )]
    public string UserName {
      get { return sUser; }
      set { sUser = value; }
    }

    [Description( "Password" )]
    [DisplayName( "Password" )]
    [Category( "Conexión" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Browsable( false )]
    public string EncryptedPassword {
      get { return sPassword; }
      // Every assignment encrypts with the default label, so the getter returns ciphertext, or
      // null before any assignment. Assigning the getter's own value back would encrypt it twice.
      set { sPassword = Bratetia.Cryptography.CryptographyUtils.EncryptString( value, DataDispatcher.GetDefaultLabel() ); }
    }

    [DisplayName( "Tiempo de espera máximo" )]
    [Category( "Conexión" )]
    [Browsable( true )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Description( "Tiempo de espera para cada petición en segundos" )]
    public int QueryTimeoutSeconds {
      // Maps onto the inherited commandTimeout field.
      get { return commandTimeout; }
      set { commandTimeout = value; }
    }

    [EditorBrowsable( EditorBrowsableState.Always )]
    [Browsable( true )]
    [DisplayName( "Almacenar el password" )]
    [Category( "Conexión" )]
    [Description( "Indique si desea guardar el password encriptado en el mismo fichero de configuración. o bien desea que se le pida el password cuando se vaya a abrir la conexión a la BD. Es más seguro no almacenar el password en el fichero." )]
    public bool StorePassword {
      get { return bIsSavePassword; }
      set { bIsSavePassword = value; }
    }

    #region Limitations
    [Description( "Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite" )]
    [DisplayName( "Máximo Elementos Puntuales" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Browsable( true )]
    [Category( "Limitaciones" )]
    public override int numMaximoPuntuales {
      get { return numMaxPuntuales; }
      set { numMaxPuntuales = value; }
    }
    [DisplayName( "Máximo Elementos No Puntuales" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Category( "Limitaciones" )]
    [Browsable( true )]
    [Description( "Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite" )]
    public override int numMaximoOtros {
      get { return numMaxOtros; }
      set { numMaxOtros = value; }
    }
    #endregion

    [Browsable( false )]
    [Category( "Conexión" )]
    [EditorBrowsable( EditorBrowsableState.Always )]
    [Description( "Tamaño del buffer para lecturas de campos BLOB. Los que tengan un tamaño superior a este valor, serán accedidos de forma individual, ralentizando el acceso" )]
    [DisplayName("Tamaño del buffer para campos BLOB")]
    public int BlobBufferSize {
      get { return nSizeBufferBlob; }
    }
    #endregion
    #region Internals

    [Category( "Internal" )]
    [Browsable( false )]
    public String ConnectionStringWithCredentials {
      get {
        // Windows authentication is refused outright by this provider.
        if( UseWindowsAuth ) {
          throw new Exception( "Este proveedor no soporta autenticación de Windows" );
        }
        if( StorePassword ) {
          // The stored ciphertext is decrypted with the same label the setter used to encrypt it.
          return @"Server=" + sServer + ";User Id=" + sUser + @";Password=" + Bratetia.Cryptography.CryptographyUtils.DecryptString( sPassword, DataDispatcher.GetDefaultLabel() );
        }
        // Without a stored password, credentials come from PasswordManager, keyed by server and
        // user: server ORCL with user u1 gives the key ORCL(u1). UserName is updated from the
        // answer before the string is built, so the User Id returned is the prompted one, while
        // the key still used the previous user.
        PasswordData pa = PasswordManager.GetPasswordData( "*Servidor Oracle", ToString(), sServer + "(" + sUser + ")" );
        PasswordManager.StorePasswordAtHash( sServer + "(" + sUser + ")", pa );
        UserName = pa.User;
        return @"Server=" + sServer + ";User Id=" + sUser + ";Password=" + pa.Password;
      }
    }

    [Browsable( false )]
    [Category( "Internal" )]
    public override bool IsLocal { get { return true; } }
    [Browsable( false )]
    [Category( "Internal" )]
    public override bool Singleton { get { return false; } }

    public override System.Windows.Forms.DialogResult EditarAtributos() {
      FormOracleServer f = new FormOracleServer( this );
      DialogResult dlgr = f.ShowDialog();
      // Returns the form's own DialogResult; on OK the settings have already been written into
      // this object.
      return f.DialogResult;
    }

    public override int Priority() {
      return 5;
    }

    public override string GetTypeUbication() {
      return "Oracle.dll";
    }
    #endregion
    #region QueryFunctions

    /// <summary>
    /// Both query overrides defer entirely to ProxyServerSql.
    /// </summary>
    public override object GetAttributeLayer( long nLayer, string campoBusqueda, object clave, string nombreColumna ) {
      return base.GetAttributeLayer( nLayer, campoBusqueda, clave, nombreColumna );
    }

    public override System.Data.DataRow GetLayerInfo( long numLayer ) {
      return base.GetLayerInfo( numLayer );
    }
    #endregion
  }
}
