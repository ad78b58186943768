/*
 * Lets the user attach, change or remove a backup vector layer for a data-source table. SetTable
 * must run first, after Resolver is set: it reads the table's existing settings into the provider,
 * layer and id-column fields and wires the handlers. The activation checkbox enables the group,
 * and that change either restores the table's original settings or clears them. The select buttons
 * run a chain of dialogs (provider, then layer, then id column), and each completed step rebuilds
 * the settings and writes them back to Table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor {
  public partial class ControlDataSourceBackupLayer : UserControl {
    #region Literals
    #region Translatable
    private static string
      MSG_AttributeSelection = "Selección del atributo identificador",
      MSG_BackupLayerSelection = "Selección de la capa de respaldo",
      MSG_SelectAttribute = "Seleccione un atributo",
      MSG_SelectLayer = "Seleccione una capa",
      MSG_SelectProvider = "Seleccione el proveedor vectorial";
    #endregion
    #endregion

    /// <summary>
    /// GetProviders matches these against each provider's Name with exact, case-sensitive
    /// comparison.
    /// </summary>
    private static readonly string[] SupportedProviderNames = { "Oracle" };
    /// <summary>
    /// Matched by exact Type, so an id column of any other type, such as byte or Guid, is never
    /// offered.
    /// </summary>
    private static readonly Type[] SupportedIdTypes = { typeof(string), typeof(short), typeof(int), typeof(long), typeof(decimal) };

    /// <summary>
    /// Holds what the table had when SetTable ran. SetBackupLayer puts this back when the group is
    /// re-enabled; selections made later do not update it.
    /// </summary>
    private DocumentModel.Settings.BackupProviderSettings defaultSettings;
    private string providerName, backupLayerName, idColumn;
    private IVectorProvider provider;

    public IDependencyResolver Resolver { get; set; }
    private DocumentModel.Document Document { get; set; }
    private DataSourceTable Table { get; set; }

    static ControlDataSourceBackupLayer() {
      Helpers.TranslateMessages<ControlDataSourceBackupLayer>();
    }

    public ControlDataSourceBackupLayer() {
      InitializeComponent();
    }

    /// <summary>
    /// If the table has settings, VectorLayers must hold at least one entry. When Document has no
    /// BackupLayer, a resolved provider with a matching Name must exist, or First throws.
    /// </summary>
    public void SetTable(DocumentModel.Document document, DataSourceTable table) {
      Document = document;
      Table = table;
      defaultSettings = Table.BackupProviderSettings;
      var backupLayerActivated = defaultSettings != null;
      if (backupLayerActivated) {
        provider = Document.BackupLayer == null 
          ? GetProviders().First(p => p.Name.Equals(defaultSettings.Name, StringComparison.CurrentCultureIgnoreCase))
          : Document.BackupLayer.Provider;
        providerName = provider.DisplayName;
        backupLayerName = defaultSettings.VectorLayers[0].InternalName;
        cbExclude.Checked = defaultSettings.ExcludeNullGeometries;
        idColumn = defaultSettings.IdColumn;
      }
      // Runs even without settings, so the text boxes show empty values. The buttons it enables
      // stay unusable while the group is disabled.
      ShowBackupLayer();
      // Setting Checked raises ActivateBackupLayer, which enables the group. On the first call
      // SetBackupLayer is not attached yet, so this does not overwrite the table's settings.
      cbActivateBackupLayer.Checked = backupLayerActivated;
      // Removing each handler before adding it keeps a single subscription when SetTable is called
      // again.
      grpBackupLayer.EnabledChanged -= SetBackupLayer;
      grpBackupLayer.EnabledChanged += SetBackupLayer;
      cbExclude.CheckedChanged -= CheckedChanged;
      cbExclude.CheckedChanged += CheckedChanged;
    }
    private void ActivateBackupLayer(object sender, EventArgs e) {
      grpBackupLayer.Enabled = cbActivateBackupLayer.Checked;
    }
    private IVectorProvider GetProvider() {

      //obtiene todos los proveedores disponibles y selecciona 
      var providers = GetProviders();

      // The dialog preselects the current provider's display name and returns null on cancel.
      using (var frm = new FormSelectString()) {
        frm.Text = MSG_BackupLayerSelection;
        frm.Label = MSG_SelectProvider;
        frm.DisplayMember = "DisplayName";
        frm.ValueMember = "Type";
        frm.DataSource = providers;
        frm.SelectedText = providerName;

        return frm.ShowDialog() == DialogResult.OK ? (IVectorProvider)frm.SelectedValue : null;
      }

    }

    private IList<IVectorProvider> GetProviders() {
      return Resolver.ResolveAll<IVectorProvider>()
        .Where(p => SupportedProviderNames.Contains(p.Name))
        .OrderBy(p => p.DisplayName)
        .ToArray()
        ;
    }
    /// <summary>
    /// The fields change only after provider, layer and id column are all chosen. A cancel or
    /// failed open at any step leaves the previous selection untouched.
    /// </summary>
    private void SelectBackupProvider(object sender, EventArgs e) {
      var selectedProvider = GetProvider();
      if (selectedProvider == null) return;
      if (!selectedProvider.ConfigureOpen() || !selectedProvider.Open()) return;
      string layerName = GetBackupLayer(selectedProvider);
      if (string.IsNullOrWhiteSpace(layerName)) return;
      string idColumnName = GetAttribute(selectedProvider, layerName);
      if (string.IsNullOrWhiteSpace(idColumnName)) return;
      provider = selectedProvider;
      providerName = provider.DisplayName;
      backupLayerName = layerName;
      idColumn = idColumnName;
      ShowBackupLayer();
      Table.BackupProviderSettings = GetProviderSettings(provider);
    }

    private void SelectBackupLayer(object sender, EventArgs e) {
      string layerName = GetBackupLayer(provider);
      if (string.IsNullOrWhiteSpace(layerName)) return;
      backupLayerName = layerName;
      // The id column must belong to the newly chosen layer, so choosing a layer always continues
      // into the id dialog.
      SelectBackupId(sender, e);
    }

    private void SelectBackupId(object sender, EventArgs e) {
      string idColumnName = GetAttribute(provider, backupLayerName);
      if (string.IsNullOrWhiteSpace(idColumnName)) return;
      idColumn = idColumnName;
      ShowBackupLayer();
      Table.BackupProviderSettings = GetProviderSettings(provider);
    }

    private void ShowBackupLayer() {
      tbProviderName.Text = providerName;
      tbLayerName.Text = backupLayerName;
      tbDeclId.Text = idColumn;
      btnSelectBackupLayer.Enabled = true;
      btnSelectBackupId.Enabled = true;
    }
    /// <summary>
    /// Builds a new settings object each time, with a fresh ID from Document and exactly one vector
    /// layer.
    /// </summary>
    private DocumentModel.Settings.BackupProviderSettings GetProviderSettings(IVectorProvider backupProvider) {
      var backupLayer = new DocumentModel.Settings.VectorLayerSettings { InternalName = backupLayerName };
      var backupLayerSettings = new DocumentModel.Settings.BackupProviderSettings {
        ID = Document.GetID(),
        Name = backupProvider.Name,
        ExcludeNullGeometries = cbExclude.Checked,
        IdColumn = idColumn
      };
      backupLayerSettings.VectorLayers.Add(backupLayer);
      // The provider writes its own settings into the new object's Properties, keyed to the
      // project file.
      backupProvider.StoreSettings(Document.ProjectFileName, backupLayerSettings.Properties);
      return backupLayerSettings;
    }
    private string GetBackupLayer(IVectorProvider backupProvider) {
      // Only polygonal layers are listed, sorted by name. This asks the provider for metadata once
      // per layer.
      var backupLayers = backupProvider.Layers.Where(layerName => IsPolygonal(backupProvider, layerName))
        .OrderBy(layerName => layerName)
        .ToArray()
        ;
      return (string)FormSelectString.Select(MSG_BackupLayerSelection, MSG_SelectLayer, backupLayers, backupLayerName);
    }
    private string GetAttribute(IVectorProvider backupProvider, string backupLayer) {
      // Candidates are sorted by name, and the current idColumn is preselected.
      var idCandidates = backupProvider.GetMetadata(backupLayer).AttributeInfos.Where(IsBackupIdAttribute)
        .Select(a => a.Name)
        .OrderBy(name => name)
        .ToArray()
        ;
      return (string)FormSelectString.Select(MSG_AttributeSelection, MSG_SelectAttribute, idCandidates, idColumn);
    }

    private static bool IsBackupIdAttribute(AttributeInfo attribute) {
      // An id column must be writable, must not be a perimeter or surface attribute, and must have
      // one of the supported types.
      return !attribute.ReadOnly && !attribute.IsPerimeter && !attribute.IsSurface
        && SupportedIdTypes.Contains(attribute.Type);
    }

    private static bool IsPolygonal(IVectorProvider provider, string layerName) {
      return provider.GetMetadata(layerName).EntityType.IsPolygonal();
    }
    private void SetBackupLayer(object sender, EventArgs e) {
      // If the table had no settings when SetTable ran, re-enabling the group leaves it null until
      // a provider is selected.
      Table.BackupProviderSettings = grpBackupLayer.Enabled ? defaultSettings : null;
      // The layer and id buttons are enabled only when a value is already known.
      btnSelectBackupLayer.Enabled = grpBackupLayer.Enabled && !string.IsNullOrWhiteSpace(backupLayerName);
      btnSelectBackupId.Enabled = grpBackupLayer.Enabled && !string.IsNullOrWhiteSpace(idColumn);
    }

    private void CheckedChanged(object sender, EventArgs e) {

      // Edits the table's current settings in place. Nothing is changed while the backup layer is
      // off.
      var configSetting = Table.BackupProviderSettings;
      if (configSetting == null) return;

      configSetting.ExcludeNullGeometries = cbExclude.Checked;
    }
  }
}
