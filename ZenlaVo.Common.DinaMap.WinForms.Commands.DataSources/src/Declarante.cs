/*
 * Exposes the first record of the guide layer's "DECLARANTE" table as editable properties for a
 * property grid, and writes edits back to the provider as one undoable step. The constructor finds
 * the table, reads its entities and adds one string property per query column. OnGetValue and
 * OnSetValue route each property through the table metadata onto the cached entity. Description
 * and Commit use that same table and entity, so they assume the constructor found both.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.ComponentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class Declarante : PropertyBag
    {
        private readonly IUndoRedoManager _undoRedoManager;

        #region Translatable

        private static string MSG_DeclarantData = "DATOS DECLARANTE";
        private static string MSG_DeclarantNoEditable = "Datos del declarant no editables";

        static Declarante() { Helpers.TranslateMessages<CommandShowDeclarant>(); }

        private TableLayer DeclaranteTable(Document document)
        {
            // Without a guide layer there is no provider to match, so the constructor ends with an
            // empty bag.
            if (document.GuideLayer == null)
                return null;
            foreach (var t in document.TableLayers)
            {
                // A table matches only if it shares the guide layer's provider, and its name is
                // compared in upper case, so "Declarante" matches. The first match wins.
                if (t.Provider == document.GuideLayer.Provider && t.Name.ToUpper() == "DECLARANTE")
                    return t;
            }

            return null;
        }

        #endregion

        #region Propiedades

        private TableLayer declarantTable;
        private IGeometryEntity declarantEntity;

        #endregion

        public Declarante(Document document, IDataSourceManager dataSourceManager, IUndoRedoManager undoRedoManager)
        {
            _undoRedoManager = undoRedoManager;
            declarantTable = DeclaranteTable(document);
            if(declarantTable == null)
                return;

            IDataSourceQuery query = dataSourceManager.GetQuery(declarantTable, true);
            // The attribute read uses an empty filter dictionary and the table metadata's date.
            // Only the first returned entity is used.
            IList<IGeometryEntity> entities = declarantTable.Provider.GetAttributes(
                declarantTable.Name, new Dictionary<string, string>(), declarantTable.Metadata.Date);
            if(entities == null || entities.Count == 0)
                return;

            declarantEntity = entities[0];

            // The row exists only so its table can list the query's columns. Every column becomes
            // a string-typed property, whatever its stored type.
            DataSourceRow dataSourceRow = new DataSourceRow(query);
            dataSourceRow.Entity = declarantEntity;
            dataSourceRow.ReadOnly = declarantEntity.ReadOnly;
            foreach (DataSourceColumn column in dataSourceRow.Table.Columns)
            {
                {
                    PropertySpec propertySpec = new PropertySpec(column.Name, typeof(string));
                    propertySpec.Category = MSG_DeclarantData;
                    Properties.Add(propertySpec);
                }
            }
        }

        #region Protected methods

        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            // Values are read from the entity through the metadata on each request, not from a
            // cached copy.
            e.Value = declarantTable.Metadata.GetValue(declarantEntity, e.Property.Name);
        }

        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            // The new value changes only the in-memory entity. It reaches the provider only when
            // Commit is called.
            declarantTable.Metadata.SetValue(declarantEntity, e.Property.Name, e.Value);
        }

        #endregion

        public string Description()
        {
            string description = "";
            foreach (PropertySpec propertySpec in Properties)
            {
                // The separator goes only between entries, so two columns give "A: 1\n\rB: 2" with
                // nothing trailing.
                if (description != "")
                    description += "\n\r";
                description += propertySpec.Name + ": " + declarantTable.Metadata.GetValue(declarantEntity, propertySpec.Name);
            }

            return description;
        }

        /// <summary>
        /// Throws ApplicationException when the provider is not editable. Otherwise the entity is
        /// written inside one undo step. If UpdateAttributes throws, the step is cancelled and the
        /// exception is rethrown.
        /// </summary>
        public void Commit()
        {
            IEditableVectorProvider editableVectorProvider = declarantTable.Provider as IEditableVectorProvider;
            if(editableVectorProvider == null)
                throw new ApplicationException(MSG_DeclarantNoEditable);

            // The using block disposes the step after either Commit or Cancel has run.
            using (IEditStep step = _undoRedoManager.NewEditStep("Modificar Declarante"))
            {
                try
                {
                    editableVectorProvider.UpdateAttributes(declarantTable.Name, declarantEntity);
                    step.Commit();
                }
                catch (Exception)
                {
                    step.Cancel();
                    throw;
                }
            }
        }
    }
}
