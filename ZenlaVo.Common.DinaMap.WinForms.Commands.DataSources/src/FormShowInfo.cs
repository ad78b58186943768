/*
 * A docked panel holding a property grid that shows one geometry entity's attributes. ShowInfo
 * retitles the panel with the layer name and hands the grid a new DataSourceQueryPropertyBag built
 * from that layer's query.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public partial class FormShowInfo : DockedForm
    {
        public PropertyGrid PropertyGrid { get; private set; }
        private readonly IDataSourceManager dataSourceManager;

        #region Constructor

        public FormShowInfo(IFramework framework)        
        {
            InitializeComponent();

            Helpers.Translate(this);

            dataSourceManager = framework.DataSourceManager;
        }

        #endregion

        #region Public methods

        public void ShowInfo(VectorLayer layer, IGeometryEntity geometryEntity)
        {
            // The query comes from the manager taken from the framework at construction.
            IDataSourceQuery query = dataSourceManager.GetQuery(layer, true);
            
            Text = "Info: " + layer.LayerName;
            PropertyGrid.SelectedObject = new DataSourceQueryPropertyBag(query, layer, geometryEntity);
        }

        #endregion
    }
}
