/*
 * Keeps an editable list of topology rules that each give a vector layer a parent layer and a
 * shared-edges flag, and writes them back to a Document. OnShown copies the document's parent
 * links into the private rules list and binds a snapshot array of it to the grid. Add and edit
 * build a candidate list and commit it only if TopologyGraph finds no duplicate layer and no
 * cycle. Move, delete and delete-all change the list in place and rebind. Only Accept writes the
 * list back to the document; Cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public partial class FormConfigureTopology : Form
    {
        /// <summary>
        /// Dialog texts; MSG_RuleCircularity is shown with the child layer name and then the parent
        /// layer name.
        /// </summary>
        private static string MSG_ConfirmDelete = "Confirme que desea borrar las reglas topológicas seleccionadas";
        private static string MSG_ConfirmDeleteAll = "Confirme que desea borrar todas las reglas topológicas";
        private static string MSG_DuplicatedRuleForLayer = "Ya se ha definido una regla topológica para la capa";
        private static string MSG_RuleCircularity = "La regla {0} -> {1} produce una circularidad";

        private readonly DocumentModel.Document document;
        /// <summary>
        /// Working copy of the rules, replaced by AddRule and rebuilt on show; the document is left
        /// alone until Accept.
        /// </summary>
        private List<TopologyRule> rules;

        static FormConfigureTopology()
        {
            Helpers.TranslateMessages<FormConfigureTopology>();
        }

        public FormConfigureTopology(DocumentModel.Document document)
        {
            this.document = document;

            InitializeComponent();

            formSettingsWriter1.Parent = this;

            Util.Translate(dataGridView);

            // Only the designer's columns are shown, bound by DataPropertyName to TopologyRule
            // properties.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.DataError += DataError;
            dataGridView.CellDoubleClick += CellDoubleClick;
            dataGridView.SelectionChanged += SelectionChanged;

            buttonAdd.Click += (e, p) => AddRule();
            buttonDelete.Click += (e, p) => DeleteRule();
            buttonDeleteAll.Click += (e, p) => DeleteAllRules();
            buttonEdit.Click += (e, p) => EditRule();
            buttonUp.Click += (e, p) => UpRule();
            buttonDown.Click += (e, p) => DownRule();
            buttonOK.Click += (e, p) => Accept();
            buttonCancel.Click += (e, p) => Cancel();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Loaded here rather than in the constructor, so each showing rereads the document.
            GetTopologicRulesFromDocument();

            dataGridView.DataSource = rules.ToArray();
        }

        private void Accept()
        {
            AssignTopologicRulesToDocument();
            Close();
        }

        private void Cancel()
        {
            Close();
        }

        private void GetTopologicRulesFromDocument()
        {
            rules = new List<TopologyRule>();

            foreach (var layer in document.VectorLayers)
            {
                // The guide layer is left out even when it has a parent, so it is never listed,
                // cleared or overwritten here.
                if (layer.ParentLayer != null && layer != document.GuideLayer)
                {
                    rules.Add(new TopologyRule
                             {
                                LayerName = layer.LayerName,
                                ParentLayerName = layer.ParentLayer.LayerName,
                                ShareEdges = layer.ShareEdges
                             });
                }
            }
        }

        /// <summary>
        /// Clears every listed parent link, then reapplies the rules by layer name. A rule whose
        /// layer is not found is skipped, and a parent name that is not found leaves that layer
        /// with no parent.
        /// </summary>
        private void AssignTopologicRulesToDocument()
        {
            foreach (var layer in document.VectorLayers)
            {
                if (layer.ParentLayer != null && layer != document.GuideLayer)
                {
                    layer.ParentLayer = null;

                }
            }

            foreach (var rule in rules)
            {
                var layer = document.SearchVectorLayer(rule.LayerName);
                var parent = document.SearchVectorLayer(rule.ParentLayerName);
                if (layer != null)
                {
                    layer.ParentLayer = parent;
                    layer.ShareEdges = rule.ShareEdges;
                }
            }
        }

        static void DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Keeps grid binding errors from reaching the user: they are logged and the grid goes
            // on.
            e.ThrowException = false;
            ExceptionHandler.LogException(e.Exception);
        }

        private void CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the column header, which has no rule.
            if (e.RowIndex != -1)
            {
                EditRule(e.RowIndex);
            }
        }

        private void SelectionChanged(object sender, EventArgs e)
        {
            SelectionChanged();
        }

        private void SelectionChanged()
        {
            AdjustUpDownButtons();
        }

        private void AdjustUpDownButtons()
        {
            bool up = false;
            bool down = false;

            var info = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);
            if (info.Rows != null)
            {
                // Rows[0] is taken as the topmost selected row and the last entry as the
                // bottommost one.
                up = info.Rows[0] > 0;
                down = info.Rows[info.Rows.Count-1] < rules.Count-1;
            }

            buttonUp.Enabled = up;
            buttonDown.Enabled = down;
        }

        private void SetDataSource(IEnumerable<CellInfo> cells)
        {
            // The handler is detached while the grid is rebound and selection is restored, then
            // run once at the end to set the arrow buttons.
            dataGridView.SelectionChanged -= SelectionChanged;
            try
            {
                dataGridView.DataSource = rules.ToArray();
                dataGridView.ClearSelection();

                if (cells != null)
                {
                    foreach (var cellInfo in cells)
                    {
                        dataGridView.Rows[cellInfo.RowIndex].Cells[cellInfo.ColumnIndex].Selected = true;
                    }
                }
            }
            finally
            {
                dataGridView.SelectionChanged += SelectionChanged;
            }

            SelectionChanged();
        }

        private void AddRule()
        {
            VectorLayer layer = null, parent = null;
            bool shareEdges = false;
            using (var form = new FormSelectLayerAndParent())
            {
                if (!form.Edit(document, ref layer, ref parent, ref shareEdges))
                {
                    return;
                }
            }

            // A copy is checked, so a rejected rule leaves the list untouched; the new rule goes
            // last.
            var newRules = new List<TopologyRule>(rules)
                            {
                               new TopologyRule
                               {
                                  LayerName = layer.LayerName,
                                  ParentLayerName = parent.LayerName,
                                  ShareEdges = shareEdges
                               }
                            };

            if (!CheckCircularity(newRules))
            {
                return;
            }

            rules = newRules;
            dataGridView.DataSource = rules.ToArray();
        }

        private void EditRule()
        {
            if (dataGridView.CurrentCell != null)
            {
                EditRule(dataGridView.CurrentCell.RowIndex);
            }
        }

        /// <summary>
        /// index is a grid row, which matches the list position because the grid is bound to the
        /// list in order.
        /// </summary>
        private void EditRule(int index)
        {
            TopologyRule rule = rules[index];

            var layer = document.SearchVectorLayer(rule.LayerName);
            var parent = document.SearchVectorLayer(rule.ParentLayerName);
            var shareEdges = rule.ShareEdges;
            
            using (var form = new FormSelectLayerAndParent())
            {
                if (!form.Edit(document, ref layer, ref parent, ref shareEdges))
                {
                    return;
                }
            }

            // The old rule is swapped out in the copy so it is not reported as a duplicate of
            // itself.
            var newRules = new List<TopologyRule>(rules);
            newRules.Remove(rule);
            newRules.Add(new TopologyRule
                          {
                             LayerName = layer.LayerName,
                             ParentLayerName = parent.LayerName,
                             ShareEdges = shareEdges
                          });

            if (!CheckCircularity(newRules))
            {
                return;
            }

            // The existing object is changed in place, so it keeps its position, and Refresh is
            // enough because the bound array holds the same object.
            rule.LayerName = layer.LayerName;
            rule.ParentLayerName = parent.LayerName;
            rule.ShareEdges = shareEdges;

            dataGridView.Refresh();
        }

        private void UpRule()
        {
            var info = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);
            // Stops when the top rule is already selected, so index-1 is never negative.
            if (info.Rows == null || info.Rows[0] == 0)
            {
                return;
            }

            // Ascending order makes each rule take the slot just above it. Example: rows 2 and 3
            // become 1 and 2 in the same relative order.
            foreach (var index in info.Rows)
            {
                var rule = rules[index];
                rules.RemoveAt(index);
                rules.Insert(index-1, rule);
            }

            foreach (var cellInfo in info.Cells)
            {
                // The saved cell positions move with their rules so the selection stays on them.
                cellInfo.RowIndex--;
            }

            SetDataSource(info.Cells);
        }

        private void DownRule()
        {
            var info = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);
            if (info.Rows == null || info.Rows[info.Rows.Count-1] >= rules.Count-1)
            {
                return;
            }

            // Descending order keeps a rule from being pushed twice. Example: with four rules and
            // rows 1 and 2 selected, row 2 goes to 3 first, then row 1 goes to 2.
            for (int i = info.Rows.Count - 1; i >= 0; i--)
            {
                int index = info.Rows[i];
                var rule = rules[index];
                rules.RemoveAt(index);
                rules.Insert(index+1, rule);
            }

            foreach (var cellInfo in info.Cells)
            {
                cellInfo.RowIndex++;
            }

            SetDataSource(info.Cells);
        }

        private void DeleteRule()
        {
            var info = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);
            if (info.Rows == null || info.Rows.Count == 0)
            {
                return;
            }

            if (!Util.YesNoMsg(MSG_ConfirmDelete))
            {
                return;
            }

            // Removing from the highest index first keeps the lower indices valid. Example: rows 1
            // and 3 remove index 3, then index 1.
            for (int i = info.Rows.Count - 1; i >= 0; i--)
            {
                rules.RemoveAt(info.Rows[i]);
            }

            dataGridView.DataSource = rules.ToArray();
        }

        private void DeleteAllRules()
        {
            if (!Util.YesNoMsg(MSG_ConfirmDeleteAll))
            {
                return;
            }

            rules.Clear();
            dataGridView.DataSource = rules.ToArray();
        }

        /// <summary>
        /// A fresh graph is built for each check and stops at the first rule it rejects, after that
        /// rule's error message has been shown.
        /// </summary>
        static bool CheckCircularity(IEnumerable<TopologyRule> rules)
        {
            var graph = new TopologyGraph();
            foreach (var rule in rules)
            {
                if (!graph.AddRule(rule))
                {
                    return false;
                }
            }

            return true;
        }

        class TopologyGraph
        {
            /// <summary>
            /// Maps each layer to its single parent; layer names are compared ignoring case under
            /// the current culture.
            /// </summary>
            readonly Dictionary<string, string> graph = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            public bool AddRule(TopologyRule rule)
            {
                var layer = rule.LayerName;

                // A layer may have only one parent, so a second rule for the same layer is
                // rejected.
                if (graph.ContainsKey(layer))
                {
                    Util.ErrorMsg(MSG_DuplicatedRuleForLayer + " " + layer);
                    return false;
                }

                var parent = rule.ParentLayerName;
                graph.Add(layer, parent);

                // Walks the parent chain from the new parent and fails if it reaches the new
                // layer. Example: with A->B and B->C, adding C->A looks up A (B), then B (C),
                // which equals C. The walk ends because the graph had no cycle before this edge. A
                // self-rule A->A fails on the first step.
                string ancestor = parent;
                while (graph.TryGetValue(ancestor, out ancestor))
                {
                    if (Helpers.Compare(ancestor, layer, true) == 0)
                    {
                        Util.ErrorMsg(MSG_RuleCircularity, layer, parent);
                        return false;
                    }
                }

                return true;
            }
        }

        class TopologyRule
        {
            /// <summary>
            /// The grid's ShareEdges checkbox column is editable, so ticking it changes these
            /// objects directly.
            /// </summary>
            public string LayerName { get; set; }
            public string ParentLayerName { get; set; }
            public bool ShareEdges { get; set; }
        }
    }
}
