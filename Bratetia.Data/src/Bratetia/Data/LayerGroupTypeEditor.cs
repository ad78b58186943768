/*
 * Supplies two modal property-grid editors. One edits a DataConfiguration's list of layer groups
 * through FormLayerGroup; the other edits one LayerGroup's layers through FormLayerGroup2. Each
 * takes the edited object from context.Instance, loads the form and shows it as a dialog. It
 * returns the edited collection on OK, or otherwise a copy of the incoming list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using NSpring.Logging;

namespace Bratetia.Data
{
 public class LayerGroupTypeEditor : UITypeEditor
 {
  public LayerGroupTypeEditor() : base()
  {}

  public override object EditValue(ITypeDescriptorContext context, 
   IServiceProvider provider, object value)
  {
   IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
    provider.GetService(typeof(IWindowsFormsEditorService));

   if (value == null)
   {
    value = new System.Collections.ArrayList( );
   }

   // ArrayList.Clone is shallow. The copy keeps the list's members and order as they were before
   // ReadLayerGroups refills the passed list in place, but the LayerGroup objects inside are
   // shared with the form's property grid.
   System.Collections.ArrayList oldvalue = (System.Collections.ArrayList) ((System.Collections.ArrayList) value).Clone() ;

   FormLayerGroup oFormLayerGroup;
   oFormLayerGroup = new FormLayerGroup( (System.Collections.ArrayList) value  ); 
   // Must be set before CargarDatos, which passes it to every group. The property being edited
   // must belong to a DataConfiguration, or the cast throws.
   oFormLayerGroup.configuration = (DataConfiguration) context.Instance;

   oFormLayerGroup.CargarDatos( );

   if (oFormLayerGroup.ShowDialog() == DialogResult.OK) 
   {
    return oFormLayerGroup.ReadLayerGroups( );
   }
   return oldvalue;      
  }
		

  /// <summary>
  /// Método de sobrecarga para devolver el estilo de edición
  /// </summary>
  public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
   ITypeDescriptorContext context)
  {
   // Modal makes the property grid show an ellipsis button that calls EditValue.
   return UITypeEditorEditStyle.Modal;
  }
 }

 public class LayerGroupTypeEditor2 : UITypeEditor
 {
  public LayerGroupTypeEditor2() : base()
  {}

  public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, 
   object value)
  {
   IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
    provider.GetService(typeof(IWindowsFormsEditorService));

   if (value == null)
   {
    value = new System.Collections.ArrayList( );
   }

   System.Collections.ArrayList oldvalue = (System.Collections.ArrayList) ((System.Collections.ArrayList) value).Clone() ;
   FormLayerGroup2 oFormLayerGroup=new FormLayerGroup2( );
   // FormLayerGroup2 reads its servers from this group's parameter, so the group must already hold
   // its configuration.
   oFormLayerGroup.layerGroup = (LayerGroup) context.Instance;

   oFormLayerGroup.CargarDatos( );

   if (oFormLayerGroup.ShowDialog() == DialogResult.OK) 
   {
    LayerGroup oLayerGroup = oFormLayerGroup.GetLayerGroup( );
    // B_Ok_Click has already rewritten this collection from the dialog's right list.
    return oLayerGroup.layerCollection;
   }
   return oldvalue;      
  }
		

  /// <summary>
  /// Método de sobrecarga para devolver el estilo de edición
  /// </summary>
  public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
  {
   return UITypeEditorEditStyle.Modal;
  }
 }
}
