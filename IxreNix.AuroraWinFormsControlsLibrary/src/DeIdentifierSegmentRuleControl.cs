/*
 * Provides a WinForms editor for one SegmentRule: the rule's Enabled flag, segment id and
 * description, plus two grids for its element criteria and its target element rules. Setting
 * SegmentRule calls BindRule, which fills the controls and wraps the rule's lists in BindingLists.
 * Later edits are copied back into the same rule object, and RuleChanged is raised. The
 * _initializing flag is shared by every handler, so values written during binding or internal
 * rebuilds do not count as user edits. Target rows wrap each TargetElementRule in a
 * TargetElementRuleRow, which keeps the replacement fields consistent with the chosen
 * ReplacementType and resolves value lists from DeidentifierCatalog.
 */
using IxreNix.Deidentifier.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;


namespace IxreNix.AuroraWinFormsControlsLibrary
{
    /// <summary>
    /// Edits the assigned rule in place rather than a copy, so a host that listens to RuleChanged
    /// can read the updated SegmentRule object directly.
    /// </summary>
    public class DeIdentifierSegmentRuleControl : UserControl
    {
        private SegmentRule _segmentRule;
        /// <summary>
        /// Replaced with a new list on every BindRule call, and the criteria grid is bound to it.
        /// </summary>
        private BindingList<ElementCriterion> _criteria;
        /// <summary>
        /// Each row wraps the rule's TargetElementRule object, so edits made through a row change
        /// the model that the rule holds.
        /// </summary>
        private BindingList<TargetElementRuleRow> _targets;
        /// <summary>
        /// Rebuilt by SyncTargetsBackToRule as the sorted, distinct element positions of the
        /// current targets.
        /// </summary>
        private BindingList<int> _targetElements = new BindingList<int>();

        /// <summary>
        /// True while the controls are being filled or derived state is rebuilt. Handlers check it
        /// and do nothing, so binding does not write back to the rule or raise RuleChanged.
        /// </summary>
        private bool _initializing;

        private Label SegmentIdLbl;
        private GroupBox groupBox1;
        private Label DescriptionLbl;
        private CheckBox EnabledChbx;
        private GroupBox CriteriaGbx;
        private TextBox textBox2;
        private TextBox textBox1;
        private DataGridView CriteriaDgv;
        private GroupBox TargetElementRuleGbx;
        private DataGridView TargetElementRuleDgv;

        private IContainer components = null;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Data")]
        [DisplayName("Segment Rule")]
        [Description("The segment rule being edited by this control.")]
        public SegmentRule SegmentRule
        {
            get => _segmentRule;
            set
            {
                _segmentRule = value;
                // BindRule turns a null value into an empty SegmentRule, so the getter returns a
                // non-null rule after any assignment.
                BindRule(value);
            }
        }

        /// <summary>
        /// Raised after any user edit to the flag, the text boxes or either grid, and never while
        /// _initializing is set.
        /// </summary>
        public event EventHandler? RuleChanged;

        public DeIdentifierSegmentRuleControl()
        {
            InitializeComponent();

            // Grid columns and catalog lookups are built only at runtime, so the designer shows
            // just the layout from InitializeComponent and never queries DeidentifierCatalog.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                InitializeGrids();
            }
        }

        private void InitializeGrids()
        {
            CriteriaDgv.AutoGenerateColumns = false;
            CriteriaDgv.AllowUserToAddRows = true;
            CriteriaDgv.AllowUserToDeleteRows = true;
            CriteriaDgv.Columns.Clear();

            // Criteria cell edits raise RuleChanged straight away. Changes to the list itself are
            // handled by the ListChanged handler attached in BindRule.
            CriteriaDgv.CellValueChanged += (s, e) => OnRuleChanged();

            CriteriaDgv.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "CriterionElementPosition",
                HeaderText = "Element Position",
                DataPropertyName = "ElementPosition",
                Width = 120
            });

            CriteriaDgv.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "CriterionExpectedValue",
                HeaderText = "Expected Value",
                DataPropertyName = "ExpectedValue",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
            });

            TargetElementRuleDgv.AutoGenerateColumns = false;
            TargetElementRuleDgv.AllowUserToAddRows = true;
            TargetElementRuleDgv.AllowUserToDeleteRows = true;
            TargetElementRuleDgv.Columns.Clear();

            TargetElementRuleDgv.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "TargetElementPosition",
                HeaderText = "Element Position",
                DataPropertyName = "ElementPosition",
                Width = 120
            });

            // The DataSource is the enum's values, so the bound Condition value matches an item
            // directly with no ValueMember needed.
            TargetElementRuleDgv.Columns.Add(new DataGridViewComboBoxColumn
            {
                Name = "TargetCondition",
                HeaderText = "Condition",
                DataPropertyName = "Condition",
                DataSource = Enum.GetValues(typeof(TargetCondition)),
                Width = 120
            });

            TargetElementRuleDgv.Columns.Add(new DataGridViewComboBoxColumn
            {
                Name = "ReplacementType",
                HeaderText = "Replacement Type",
                DataPropertyName = "ReplacementType",
                DataSource = Enum.GetValues(typeof(ReplacementType)),
                Width = 150
            });

            TargetElementRuleDgv.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "FixedValue",
                HeaderText = "Fixed Value",
                DataPropertyName = "FixedValue",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 25
            });

            // Each catalog generator becomes a key/label pair, with the label shown as
            // "DisplayName (Key)". The key is what gets stored in the row's Generator.
            var generatorOptions = IxreNix.Deidentifier.Discovery.DeidentifierCatalog.Generators
                .Select(g => new LookupOption(g.Key, g.DisplayName + " (" + g.Key + ")"))
                .ToList();

            // The blank first option gives rows with an empty Generator a matching item to
            // display. It also lets the user clear the choice.
            generatorOptions.Insert(0, new LookupOption(string.Empty, string.Empty));

            TargetElementRuleDgv.Columns.Add(new DataGridViewComboBoxColumn
            {
                Name = "Generator",
                HeaderText = "Generator",
                DataPropertyName = "Generator",
                DataSource = generatorOptions,
                ValueMember = "Key",
                DisplayMember = "Display",
                Width = 170
            });

            var valueListOptions = IxreNix.Deidentifier.Discovery.DeidentifierCatalog.ValueLists
                .Select(l => new LookupOption(l.Key, l.DisplayName + " (" + l.Key + ")"))
                .ToList();

            // Same blank first entry as for generators, so rows not in RandomFromList mode, whose
            // ValuesListKey is empty, still match an item.
            valueListOptions.Insert(0, new LookupOption(string.Empty, string.Empty));

            // Bound to the row's ValuesListKey, not to a model field. Selecting an entry copies
            // that list's values into the model through ApplySelectedValueList.
            TargetElementRuleDgv.Columns.Add(new DataGridViewComboBoxColumn
            {
                Name = "ValuesList",
                HeaderText = "Values List",
                DataPropertyName = "ValuesListKey",
                DataSource = valueListOptions,
                ValueMember = "Key",
                DisplayMember = "Display",
                Width = 190
            });

            TargetElementRuleDgv.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "ValuesPreview",
                HeaderText = "Values",
                DataPropertyName = "ValuesPreview",
                ReadOnly = true,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 50
            });

            TargetElementRuleDgv.CellFormatting += TargetRules_CellFormatting;
            TargetElementRuleDgv.CellValueChanged += TargetRules_CellValueChanged;
            TargetElementRuleDgv.CurrentCellDirtyStateChanged += TargetRules_CurrentCellDirtyStateChanged;

            // Grid data errors are swallowed, for example a cell value that has no matching combo
            // box item, so they do not raise an exception.
            TargetElementRuleDgv.DataError += (s, e) =>
            {
                e.ThrowException = false;
            };
        }

        /// <summary>
        /// Binding has this order: raise the guard, fill the scalar controls, rebuild both
        /// BindingLists and rebind the grids, apply the enabled state, then lower the guard in
        /// finally so it is cleared even if binding throws.
        /// </summary>
        private void BindRule(SegmentRule? rule)
        {
            _initializing = true;
            try
            {
                _segmentRule = rule ?? new SegmentRule();

                // Detaching the handlers before setting the control values keeps the assignments
                // from reaching the handlers. Reattaching them afterwards keeps exactly one
                // subscription each, however often BindRule runs.
                EnabledChbx.CheckedChanged -= EnabledChbx_CheckedChanged;
                textBox1.TextChanged       -= SegmentId_TextChanged;
                textBox2.TextChanged       -= Description_TextChanged;

                EnabledChbx.Checked     =  _segmentRule.Enabled;
                textBox1.Text  = _segmentRule.SegmentId   ?? string.Empty;
                textBox2.Text  = _segmentRule.Description ?? string.Empty;

                EnabledChbx.CheckedChanged += EnabledChbx_CheckedChanged;
                textBox1.TextChanged       += SegmentId_TextChanged;
                textBox2.TextChanged       += Description_TextChanged;

                _criteria = new BindingList<ElementCriterion>(_segmentRule.Criteria ?? new List<ElementCriterion>());
                _criteria.AllowNew = true;
                _criteria.ListChanged += (s, e) =>
                {
                    // Lists are rebuilt on every bind, so this guard mainly covers changes raised
                    // while the grid is being rebound below.
                    if (_initializing) return;
                    SyncCriteriaBackToRule();
                    OnRuleChanged();
                };

                // Setting the DataSource to null first makes the grid drop its old binding before
                // it takes the new list.
                CriteriaDgv.DataSource = null;
                CriteriaDgv.DataSource = _criteria;

                // Makes sure the rule has a Targets list, so the projection below and later syncs
                // always have a list to work with.
                _segmentRule.Targets ??= new List<TargetElementRule>();

                _targets = new BindingList<TargetElementRuleRow>(
                    (_segmentRule.Targets ?? new List<TargetElementRule>())
                        .Select(t => new TargetElementRuleRow(t))
                        .ToList());

                _targets.AllowNew = true;
                // Rows added from the grid's new-row line get their own empty TargetElementRule.
                // The row constructor then fills in a default ReplacementStrategy.
                _targets.AddingNew += (s, e) => e.NewObject = new TargetElementRuleRow(new TargetElementRule());
                // Row property changes also reach this handler, because BindingList raises
                // ItemChanged for items that implement INotifyPropertyChanged. Both calls inside
                // are guarded by _initializing themselves.
                _targets.ListChanged += (s, e) =>
                {
                    SyncTargetsBackToRule();
                    OnRuleChanged();
                };

                TargetElementRuleDgv.DataSource = null;
                TargetElementRuleDgv.DataSource = _targets;

                ApplyEnabledState();
            }
            finally
            {
                _initializing = false;
                // Repaints the target grid so CellFormatting runs again and reapplies the per-row
                // lock and grey state for the new rows.
                TargetElementRuleDgv.Invalidate();
            }
        }

        private void EnabledChbx_CheckedChanged(object? sender, EventArgs e)
        {
            if (_initializing) return;
            // The model is updated before the read-only state is refreshed, because
            // ApplyEnabledState reads Enabled from the rule.
            _segmentRule.Enabled = EnabledChbx.Checked;
            ApplyEnabledState();
            OnRuleChanged();
        }

        private void SegmentId_TextChanged(object? sender, EventArgs e)
        {
            if (_initializing) return;
            _segmentRule.SegmentId = textBox1.Text ?? string.Empty;
            OnRuleChanged();
        }

        private void Description_TextChanged(object? sender, EventArgs e)
        {
            if (_initializing) return;
            _segmentRule.Description = textBox2.Text ?? string.Empty;
            OnRuleChanged();
        }

        private void SyncCriteriaBackToRule()
        {
            // Replaces the rule's Criteria with a new list taken from the current BindingList
            // contents, including rows just added or deleted.
            if (_segmentRule is null || _criteria is null || _initializing) return;
            _segmentRule.Criteria = _criteria.ToList();
        }

        private void SyncTargetsBackToRule()
        {
            if (_segmentRule is null || _initializing) return;

            // Criteria are synced here too, so any target change also leaves Criteria in step with
            // the grid.
            SyncCriteriaBackToRule();
            _segmentRule.Targets = _targets.Select(t => t.Model).ToList();

            // The guard is raised during the rebuild so that handlers which check it stay quiet.
            // For example, positions 5, 3, 5 give _targetElements 3, 5.
            _initializing = true;
            try
            {
                _targetElements.Clear();
                foreach (int targetElement in _segmentRule.Targets.Select(t => t.ElementPosition).Distinct().OrderBy(x => x))
                {
                    _targetElements.Add(targetElement);
                }
            }
            finally
            {
                _initializing = false;
            }
        }

        private void ApplyEnabledState()
        {
            // With no rule, the editors stay editable by default.
            bool enabled = _segmentRule?.Enabled ?? true;

            CriteriaDgv.ReadOnly = !enabled;
            TargetElementRuleDgv.ReadOnly = !enabled;

            textBox1.ReadOnly = !enabled;
            textBox2.ReadOnly = !enabled;

            // The checkbox is always enabled, so a disabled rule can still be turned back on.
            EnabledChbx.Enabled = true;
        }

        private void OnRuleChanged()
        {
            if (_initializing) return;
            RuleChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TargetRules_CurrentCellDirtyStateChanged(object? sender, EventArgs e)
        {
            // Commits the edit as soon as the cell becomes dirty. Combo box picks then raise
            // CellValueChanged at once, not only when the cell loses focus.
            if (TargetElementRuleDgv.IsCurrentCellDirty)
            {
                TargetElementRuleDgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void TargetRules_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
        {
            if (_initializing) return;
            // A negative row index means a header cell, which has no bound row.
            if (e.RowIndex < 0) return;

            var row = TargetElementRuleDgv.Rows[e.RowIndex].DataBoundItem as TargetElementRuleRow;
            if (row == null) return;

            string columnName = TargetElementRuleDgv.Columns[e.ColumnIndex].Name;

            if (columnName == "ReplacementType")
            {
                // Clears the fields that do not belong to the new type and then reloads the value
                // list if needed. InvalidateRow repaints the row so CellFormatting relocks its
                // cells.
                row.OnReplacementTypeChanged();
                TargetElementRuleDgv.InvalidateRow(e.RowIndex);
            }
            else if (columnName == "ValuesList")
            {
                row.ApplySelectedValueList();
                TargetElementRuleDgv.InvalidateRow(e.RowIndex);
            }

            // Runs after the row-specific updates, so the rule gets the values as changed by
            // OnReplacementTypeChanged or ApplySelectedValueList.
            SyncTargetsBackToRule();
        }

        /// <summary>
        /// Cells are locked and greyed on every paint, based on the row's ReplacementType. Only the
        /// column that matches the type can be edited: FixedValue for FixedValue, Generator for
        /// RandomGenerator, and ValuesList for RandomFromList.
        /// </summary>
        private void TargetRules_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0) return;

            var row = TargetElementRuleDgv.Rows[e.RowIndex].DataBoundItem as TargetElementRuleRow;
            if (row == null) return;

            string columnName = TargetElementRuleDgv.Columns[e.ColumnIndex].Name;
            DataGridViewCell cell = TargetElementRuleDgv.Rows[e.RowIndex].Cells[e.ColumnIndex];

            bool fixedMode = row.ReplacementType == ReplacementType.FixedValue;
            bool generatorMode = row.ReplacementType == ReplacementType.RandomGenerator;
            bool valuesListMode = row.ReplacementType == ReplacementType.RandomFromList;

            // The editable cell is painted with the Window color, and the locked ones with
            // ControlLight.
            if (columnName == "FixedValue")
            {
                cell.ReadOnly = !fixedMode;
                cell.Style.BackColor = fixedMode ? System.Drawing.SystemColors.Window : System.Drawing.SystemColors.ControlLight;
            }
            else if (columnName == "Generator")
            {
                cell.ReadOnly = !generatorMode;
                cell.Style.BackColor = generatorMode ? System.Drawing.SystemColors.Window : System.Drawing.SystemColors.ControlLight;
            }
            else if (columnName == "ValuesList")
            {
                cell.ReadOnly = !valuesListMode;
                cell.Style.BackColor = valuesListMode ? System.Drawing.SystemColors.Window : System.Drawing.SystemColors.ControlLight;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SegmentIdLbl = new Label();
            groupBox1 = new GroupBox();
            TargetElementRuleGbx = new GroupBox();
            TargetElementRuleDgv = new DataGridView();
            CriteriaGbx = new GroupBox();
            CriteriaDgv = new DataGridView();
            textBox2 = new TextBox();
            textBox1 = new TextBox();
            EnabledChbx = new CheckBox();
            DescriptionLbl = new Label();
            groupBox1.SuspendLayout();
            TargetElementRuleGbx.SuspendLayout();
            ((ISupportInitialize)TargetElementRuleDgv).BeginInit();
            CriteriaGbx.SuspendLayout();
            ((ISupportInitialize)CriteriaDgv).BeginInit();
            SuspendLayout();
            // 
            // SegmentIdLbl
            // 
            SegmentIdLbl.AutoSize = true;
            SegmentIdLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            SegmentIdLbl.Location = new System.Drawing.Point(6, 22);
            SegmentIdLbl.Name = "SegmentIdLbl";
            SegmentIdLbl.Size = new System.Drawing.Size(96, 20);
            SegmentIdLbl.TabIndex = 0;
            SegmentIdLbl.Text = "Segment Id:";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(TargetElementRuleGbx);
            groupBox1.Controls.Add(CriteriaGbx);
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Controls.Add(EnabledChbx);
            groupBox1.Controls.Add(DescriptionLbl);
            groupBox1.Controls.Add(SegmentIdLbl);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            groupBox1.Location = new System.Drawing.Point(0, 0);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(685, 660);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "De-Identifier Segment Rule";
            // 
            // TargetElementRuleGbx
            // 
            TargetElementRuleGbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            TargetElementRuleGbx.Controls.Add(TargetElementRuleDgv);
            TargetElementRuleGbx.Location = new System.Drawing.Point(3, 303);
            TargetElementRuleGbx.Name = "TargetElementRuleGbx";
            TargetElementRuleGbx.Size = new System.Drawing.Size(679, 354);
            TargetElementRuleGbx.TabIndex = 8;
            TargetElementRuleGbx.TabStop = false;
            TargetElementRuleGbx.Text = "Target Element Rules";
            // 
            // TargetElementRuleDgv
            // 
            TargetElementRuleDgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            TargetElementRuleDgv.Dock = DockStyle.Fill;
            TargetElementRuleDgv.Location = new System.Drawing.Point(3, 22);
            TargetElementRuleDgv.Name = "TargetElementRuleDgv";
            TargetElementRuleDgv.Size = new System.Drawing.Size(673, 329);
            TargetElementRuleDgv.TabIndex = 3;
            // 
            // CriteriaGbx
            // 
            CriteriaGbx.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            CriteriaGbx.Controls.Add(CriteriaDgv);
            CriteriaGbx.Location = new System.Drawing.Point(6, 115);
            CriteriaGbx.Name = "CriteriaGbx";
            CriteriaGbx.Size = new System.Drawing.Size(673, 182);
            CriteriaGbx.TabIndex = 6;
            CriteriaGbx.TabStop = false;
            CriteriaGbx.Text = "Criteria(s)";
            // 
            // CriteriaDgv
            // 
            CriteriaDgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            CriteriaDgv.Dock = DockStyle.Fill;
            CriteriaDgv.Location = new System.Drawing.Point(3, 22);
            CriteriaDgv.Name = "CriteriaDgv";
            CriteriaDgv.Size = new System.Drawing.Size(667, 157);
            CriteriaDgv.TabIndex = 3;
            // 
            // textBox2
            // 
            textBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textBox2.Location = new System.Drawing.Point(108, 58);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(571, 54);
            textBox2.TabIndex = 5;
            // 
            // textBox1
            // 
            textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textBox1.Location = new System.Drawing.Point(108, 22);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(100, 22);
            textBox1.TabIndex = 4;
            // 
            // EnabledChbx
            // 
            EnabledChbx.AutoSize = true;
            EnabledChbx.Location = new System.Drawing.Point(566, 18);
            EnabledChbx.Name = "EnabledChbx";
            EnabledChbx.Size = new System.Drawing.Size(104, 24);
            EnabledChbx.TabIndex = 2;
            EnabledChbx.Text = "Enabled?";
            EnabledChbx.UseVisualStyleBackColor = true;
            // 
            // DescriptionLbl
            // 
            DescriptionLbl.AutoSize = true;
            DescriptionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            DescriptionLbl.Location = new System.Drawing.Point(6, 58);
            DescriptionLbl.Name = "DescriptionLbl";
            DescriptionLbl.Size = new System.Drawing.Size(93, 20);
            DescriptionLbl.TabIndex = 1;
            DescriptionLbl.Text = "Description:";
            // 
            // DeIdentifierSegmentRuleControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            Name = "DeIdentifierSegmentRuleControl";
            Size = new System.Drawing.Size(685, 660);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            TargetElementRuleGbx.ResumeLayout(false);
            ((ISupportInitialize)TargetElementRuleDgv).EndInit();
            CriteriaGbx.ResumeLayout(false);
            ((ISupportInitialize)CriteriaDgv).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// A key and label pair used as a combo box item. Key becomes the bound cell value and
        /// Display is the text the user sees.
        /// </summary>
        private sealed class LookupOption
        {
            public LookupOption(string key, string display)
            {
                Key = key;
                Display = display;
            }

            public string Key { get; }
            public string Display { get; }
        }

        /// <summary>
        /// A grid row view over one TargetElementRule. Setters write through to the model and raise
        /// PropertyChanged. ValuesListKey is the one field kept only in the row, inferred from the
        /// model's values when the row is built.
        /// </summary>
        private sealed class TargetElementRuleRow : INotifyPropertyChanged
        {
            private string _valuesListKey;

            public TargetElementRuleRow(TargetElementRule model)
            {
                Model = model ?? new TargetElementRule();

                // Replacement must not be null, because every replacement property reads through
                // Model.Replacement without a null check.
                if (Model.Replacement == null)
                    Model.Replacement = new ReplacementStrategy();

                Model.Replacement.EnsureDefaults();
                _valuesListKey = InferValuesListKey();
            }

            public TargetElementRule Model { get; }

            public int ElementPosition
            {
                get => Model.ElementPosition;
                set
                {
                    // An unchanged value returns early, so no PropertyChanged is raised and the
                    // list does not sync again.
                    if (Model.ElementPosition == value) return;
                    Model.ElementPosition = value;
                    OnPropertyChanged(nameof(ElementPosition));
                }
            }

            public TargetCondition Condition
            {
                get => Model.Condition;
                set
                {
                    if (Model.Condition == value) return;
                    Model.Condition = value;
                    OnPropertyChanged(nameof(Condition));
                }
            }

            public ReplacementType ReplacementType
            {
                get => Model.Replacement.Type;
                set
                {
                    if (Model.Replacement.Type == value) return;
                    Model.Replacement.Type = value;
                    OnPropertyChanged(nameof(ReplacementType));
                }
            }

            public string FixedValue
            {
                get => Model.Replacement.FixedValue;
                set
                {
                    if (Model.Replacement.FixedValue == value) return;
                    // A null value is stored as an empty string, so the model never gets null from
                    // the grid.
                    Model.Replacement.FixedValue = value ?? string.Empty;
                    OnPropertyChanged(nameof(FixedValue));
                }
            }

            public string Generator
            {
                get => Model.Replacement.Generator;
                set
                {
                    if (Model.Replacement.Generator == value) return;
                    Model.Replacement.Generator = value ?? string.Empty;
                    OnPropertyChanged(nameof(Generator));
                }
            }

            public string ValuesListKey
            {
                get => _valuesListKey;
                set
                {
                    if (_valuesListKey == value) return;
                    _valuesListKey = value ?? string.Empty;
                    OnPropertyChanged(nameof(ValuesListKey));
                    // The preview depends on the selected list, so it is raised as well, keeping
                    // that grid column current.
                    OnPropertyChanged(nameof(ValuesPreview));
                }
            }

            public string ValuesPreview
            {
                get
                {
                    if (Model.Replacement?.Values == null || Model.Replacement.Values.Count == 0)
                        return string.Empty;

                    // Shows at most six values and adds ", ..." when there are more. For example,
                    // values a through h show "a, b, c, d, e, f, ...". Exactly six values get no
                    // suffix.
                    var first = Model.Replacement.Values.Take(6).ToList();
                    string suffix = Model.Replacement.Values.Count > 6 ? ", ..." : string.Empty;
                    return string.Join(", ", first) + suffix;
                }
            }

            public void OnReplacementTypeChanged()
            {
                // Switching away from RandomFromList clears both the list selection and the copied
                // values, so stale list values do not stay in the model.
                if (ReplacementType != ReplacementType.RandomFromList)
                {
                    ValuesListKey = string.Empty;
                    Model.Replacement.Values = new List<string>();
                    OnPropertyChanged(nameof(ValuesPreview));
                }

                if (ReplacementType != ReplacementType.RandomGenerator)
                {
                    Generator = string.Empty;
                }

                if (ReplacementType != ReplacementType.FixedValue)
                {
                    FixedValue = string.Empty;
                }

                // Reloads the selected list's values after a switch into RandomFromList. In other
                // modes it returns at once.
                ApplySelectedValueList();
            }

            /// <summary>
            /// This takes effect only in RandomFromList mode. A blank or unknown key leaves the
            /// current values unchanged but still refreshes the preview.
            /// </summary>
            public void ApplySelectedValueList()
            {
                if (ReplacementType != ReplacementType.RandomFromList)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(ValuesListKey) &&
                    IxreNix.Deidentifier.Discovery.DeidentifierCatalog.TryGetValueList(ValuesListKey, out var valueList) &&
                    valueList != null)
                {
                    // Copies the catalog list's values into a new list in the model, so later
                    // changes to the model do not touch the catalog's collection.
                    Model.Replacement.Values = valueList.Values.ToList();
                    OnPropertyChanged(nameof(ValuesPreview));
                }
                else
                {
                    OnPropertyChanged(nameof(ValuesPreview));
                }
            }

            /// <summary>
            /// Finds the catalog list whose values match the model's, in the same order. The count
            /// is checked before the full comparison, and the first match wins. For example, model
            /// values ["x","y"] match a list ["x","y"] but not ["y","x"]. No match, or no values,
            /// gives an empty key.
            /// </summary>
            private string InferValuesListKey()
            {
                if (Model.Replacement?.Values == null || Model.Replacement.Values.Count == 0)
                    return string.Empty;

                foreach (var existing in IxreNix.Deidentifier.Discovery.DeidentifierCatalog.ValueLists)
                {
                    if (existing.Values.Count != Model.Replacement.Values.Count)
                        continue;

                    if (existing.Values.SequenceEqual(Model.Replacement.Values))
                        return existing.Key;
                }

                return string.Empty;
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
