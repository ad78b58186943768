using System;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    /// <summary>
    /// Asks the user for a geometry type in a modal dialog listing every GeometryType value.
    /// </summary>
    public class SelectGeometryType : ISelectGeometryType
    {
        private static string MSG_GeometryType = "Tipo de geometría";
        private static string MSG_SelectGeometryType = "Seleccione el tipo de geometría";

        static SelectGeometryType()
        {
            Helpers.TranslateMessages<SelectGeometryType>();
        }

        /// <summary>
        /// Selecciona el tipo de geometría usada para los objetos de la capa
        /// </summary>
        /// <returns>El tipo de geometría seleccionada</returns>
        public GeometryType SelectType()
        {
            using (FormSelectString form = new FormSelectString())
            {
                form.Text = MSG_GeometryType;
                form.Label = MSG_SelectGeometryType;
                form.DisplayMember = "DisplayName";
                form.ValueMember = "Type";
                form.DataSource = Enum.GetValues(typeof(GeometryType));
                System.Windows.Forms.DialogResult result = form.ShowDialog();

                // Pending messages are pumped so the closed dialog is repainted away before the
                // caller continues with further work.
                System.Windows.Forms.Application.DoEvents();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    return (GeometryType)form.SelectedValue;
                }
            }

            // A cancelled or closed dialog falls back to None, so callers always receive
            // a value and cannot tell a cancel from that choice.
            return GeometryType.None;
        }
    }
}
