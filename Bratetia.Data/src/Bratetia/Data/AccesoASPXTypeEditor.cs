/*
 * Lets a property grid edit an AccesoASPX in a modal FormAccesoASP dialog, returning a new object
 * built from the dialog on OK and the unchanged input otherwise.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Windows.Forms.Design;

using System.Data.Common;

using Bratetia.Globalization;
using Bratetia.Geometry;
using Oracle.DataAccess.Client;
using Bratetia.Network;
using Bratetia.SimpleControls;

namespace Bratetia.Data
{
	/// <summary>
	/// Description of AccesoASPXTypeEditor.
	/// </summary>
	public class AccesoASPXTypeEditor:UITypeEditor
	{
		public AccesoASPXTypeEditor()
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			IWindowsFormsEditorService service = (IWindowsFormsEditorService) provider.GetService( typeof( IWindowsFormsEditorService ) );      

			FormAccesoASP form;
			AccesoASPX cov;
			// A null value gets a fresh AccesoASPX only to fill the dialog; cancelling still
			// returns null.
			if(value == null)
				cov = new AccesoASPX();
			else
				cov = (AccesoASPX) value;
			
			form = new FormAccesoASP(cov);    
			
			DialogResult dr = form.ShowDialog();      
			
			if ( form.DialogResult == DialogResult.OK )
				return form.AccesoASPX;      
			else     
				return value;		
		}
		
		/// <summary>
		/// Modal tells the grid to open this editor as a dialog through EditValue.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
		{
			return UITypeEditorEditStyle.Modal ;
		}
	}
}
