/*
 * A dockable panel that wraps a ControlDataViewer under a tool strip and shows the rows of one
 * data source query. The host first calls one of the Configure methods, which store the query,
 * then calls SetData with rows. The viewer's events then drive the tab caption, the entity
 * counter, button visibility and whether Save is enabled. The tool strip buttons call Configure,
 * ClearData, Go and Save on that stored query. A button's actual visibility combines the host's
 * requested flag with whether a query or rows exist.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public partial class FormDockedDataViewer : DockedForm, IDataSourceViewer
    {
        #region Translatable

        private static string MSG_Entities = "entidades";
        private static string MSG_ConfirmSave = "Los datos han sido modificados.\nConfirme que desea salvar los datos.";

        static FormDockedDataViewer()
        {
            Helpers.TranslateMessages<FormDockedDataViewer>();
        }

        #endregion

        #region Events

        /// <summary>
        /// The empty delegate lets LineSelected raise the event without a null check.
        /// </summary>
        public event EventHandler SelectionChanged = delegate { };

        #endregion

        #region Properties

        protected readonly IFramework framework;
        private readonly IDataSourceManager dataSourceManager;
        private IDataSourceQuery dataSourceQuery;
        private string caption;
        /// <summary>
        /// These flags hold what the host asked for. The buttons are shown only when a flag is set
        /// and there is also a query or data for them to act on.
        /// </summary>
        private bool buttonClearVisible = true;
        private bool buttonGoVisible = true;
        private bool buttonSaveVisible;
        #endregion

        #region Constructor

        public FormDockedDataViewer(Document document, IFramework framework)
        {
            this.framework = framework;
            // InitializeComponent must run first, because every control used below is created
            // there.
            InitializeComponent();

            Helpers.Translate(this);

            // The caption is captured after translation, so later tab texts build on the
            // translated title.
            caption = TabText;

            dataSourceManager = framework.DataSourceManager;

            // init the data viewer
            controlDataViewer.ShowRowNumber = true;
            controlDataViewer.MultiSelect = true;
            controlDataViewer.Document = document;
            controlDataViewer.Framework = framework;
            controlDataViewer.DataSourceQueryChanged += DataSourceQueryChanged; // name of the layer
            controlDataViewer.LoadedData += LoadedData;
            controlDataViewer.UpdatedData += UpdatedData;
            controlDataViewer.LineSelected += LineSelected;

            // Every button starts hidden, including those whose flags default to true.
            // DataSourceQueryChanged and SetData show them later.
            buttonConfigure.Visible = false;
            buttonClear.Visible = false;
            buttonGo.Visible = false;
            buttonSave.Visible = buttonSaveVisible;

            // eventos internos
            buttonConfigure.Click += (s, e) => Configure();
            buttonClear.Click += (s, e) => ClearData();
            buttonGo.Click += (s, e) => Go();
            buttonSave.Click += (s, e) => Save();         
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// This runs inside InitializeComponent, during the base constructor, so an override cannot
        /// rely on fields that a derived class's constructor sets.
        /// </summary>
        protected virtual ControlDataViewer GetControlDataViewer()
        {
            return new ControlDataViewer();
        }

        #endregion

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public string Caption
        {
            get { return caption; } 
            // This updates TabText right away. The next DataSourceQueryChanged rebuilds it with
            // the query name appended.
            set
            {
                caption = value;
                TabText = caption;
            } 
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ButtonClearVisible
        {
            // The getter reports the button's current visibility, which later calls may change
            // without touching the stored flag.
            get { return buttonClear.Visible; }
            set
            {
                buttonClearVisible = value;
                buttonClear.SetVisible(value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ButtonGoVisible
        {
            get { return buttonGo.Visible; }
            set
            {
                buttonGoVisible = value;
                buttonGo.SetVisible(value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ButtonSaveVisible
        {
            get { return buttonSave.Visible; }
            set
            {
                buttonSaveVisible = value;
                buttonSave.SetVisible(value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ButtonSaveEnabled
        {
            get { return buttonSave.Enabled; }
            set { buttonSave.SetEnabled(value); }
        }

        #endregion

        #region Public methods

        public void SetHeaderMessage(string msg)
        {
            // A null message is shown as empty text.
            labelHeader.SetText(msg ?? string.Empty);
        }

        public void SetActionMessage(string msg)
        {
            labelProgress.SetText(msg ?? string.Empty);
        }

        public void SelectEntities(IEnumerable<IGeometryEntity> entities)
        {
            controlDataViewer.SelectEntities(entities);
        }

        public void CreateEntities(IEnumerable<IGeometryEntity> entities)
        {
            controlDataViewer.CreateEntities(entities, false);
        }

        public void DeleteEntities(IEnumerable<IGeometryEntity> entities)
        {
            controlDataViewer.DeleteEntities(entities);
            DisplayCounter();
        }

        public void UpdateEntities(IEnumerable<IGeometryEntity> entities)
        {
            controlDataViewer.UpdateEntities(entities, false);
        }

        public void ConfigureLayer(IDataSourceQuery query, VectorLayer layer)
        {
            dataSourceQuery = query;
            controlDataViewer.ConfigureLayer(query, layer);
            // Here Clear follows only whether a query exists, ignoring the buttonClearVisible
            // flag.
            buttonClear.SetVisible(query != null);
        }

        public void ConfigureTable(IDataSourceQuery query, TableLayer table)
        {
            dataSourceQuery = query;
            controlDataViewer.ConfigureTable(query, table);
            buttonClear.SetVisible(query != null);
        }

        public void ConfigureExternalTable(IDataSourceQuery query)
        {
            dataSourceQuery = query;
            controlDataViewer.ConfigureExternalTable(query);
            buttonClear.SetVisible(query != null);
        }

        public void SetData(ICollection<DataSourceRow> list)
        {
            // An empty list hides Clear and Go even when their flags are set. Save follows its
            // flag alone.
            bool hasResult = list.Count > 0;
            buttonClear.SetVisible(buttonClearVisible && hasResult);
            buttonGo.SetVisible(buttonGoVisible && hasResult);
            buttonSave.SetVisible(buttonSaveVisible);
            controlDataViewer.SetData(list);
        }

        public void ClearData()
        {
            buttonClear.SetVisible(false);
            controlDataViewer.ClearData();
        }

        public void EndEdit()
        {
            controlDataViewer.EndEdit();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Raised by the viewer when its query changes. It reads the query stored by the Configure
        /// methods.
        /// </summary>
        private void DataSourceQueryChanged(object sender, EventArgs e)
        {
            // clean text
            SetActionMessage(null);
            // enabled buttons
            bool queryLoaded = dataSourceQuery != null;
            buttonConfigure.SetVisible(queryLoaded);
            buttonClear.SetVisible(buttonClearVisible && queryLoaded);
            buttonGo.SetVisible(buttonGoVisible && queryLoaded);
            buttonSave.SetVisible(buttonSaveVisible && queryLoaded);

            labelProgress.SetText(string.Empty);
            string tabText = Caption;
            // For example, caption "Datos de la capa" with an empty LayerName and a query Name of
            // "Q1" gives "Datos de la capa Q1".
            if (dataSourceQuery != null)
            {
                string name = dataSourceQuery.LayerName;
                if (string.IsNullOrEmpty(name))
                    name = dataSourceQuery.Name;
                tabText += " " + name;
            }
          
            this.SetControlProperty("TabText", tabText);
        }

        private void LoadedData(object sender, EventArgs e)
        {
            DisplayCounter();
        }

        private void UpdatedData(object sender, EventArgs e)
        {
            // Save stays enabled only while the provider reports unsaved modifications.
            if (buttonSaveVisible && dataSourceQuery != null)            
                buttonSave.SetEnabled(dataSourceQuery.DataSource.Provider.Modified);
        }

        /// <summary>
        /// The row index is ignored. Listeners read the selection through GetItemsSelected.
        /// </summary>
        private void LineSelected(int index)
        {
            SelectionChanged(this, EventArgs.Empty);
        }

        #endregion

        #region IDataSourceGui methods

        public int GetItemsCount()
        {
            return controlDataViewer.Count;
        }

        public ICollection<IGeometryEntity> GetItemsSelected()
        {
            return controlDataViewer.GetSelectedEntities();
        }

        #endregion

        #region Private methods

        void DisplayCounter()
        {
            string countText = string.Empty;

            int count = controlDataViewer.Count;
            // A count of zero clears the header. A count of 1234 shows "1,234 entidades", with the
            // group separator taken from the current culture.
            if (count != 0)
            {
                countText = count.ToString("N0") + " " + MSG_Entities;
            }

            labelHeader.SetText(countText);
        }

        private void Configure()
        {
            if (dataSourceQuery != null)
                dataSourceManager.ConfigureQuery(dataSourceQuery, false);
        }

        private void Go()
        {
            controlDataViewer.Go();
        }

        private void Save()
        {
            // Saving stops if there is no query, nothing is modified, or the user cancels the
            // confirmation.
            if (dataSourceQuery == null || !dataSourceQuery.DataSource.Provider.Modified || !Util.OKCancelMsg(MSG_ConfirmSave))
                return;

            dataSourceQuery.DataSource.Provider.SaveChanges();
            // Modified is read again after saving, so the button disables only if the save
            // actually cleared it.
            buttonSave.SetEnabled(dataSourceQuery.DataSource.Provider.Modified);
        }

        #endregion

        #region IDataSourceViewer Members
        /// <summary>
        /// The interface event is forwarded to the control's own VisibleChanged event, so
        /// subscribers get the standard notifications.
        /// </summary>
        event EventHandler IDataSourceViewer.VisibleChanged
        {
            add { VisibleChanged += value; }
            remove { VisibleChanged -= value; }
        }

        bool IDataSourceViewer.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        void IDataSourceViewer.Show()
        {
            Show();
        }

        void IDataSourceViewer.Hide()
        {
            Hide();
        }
        #endregion
    }
}
