/*
 * Shows a list of validation errors in a read-only, virtual-mode grid and reports the line number
 * of the selected error. Setting validator rebuilds the grid through InitializeDataGridView. That
 * method turns each error into a row of line, segment, element and loop details plus the message,
 * adds a column only for the fields that some row fills, and then calls SetErrors. SetErrors
 * refills _errorList and sets the row count, so CellValueNeeded can pull each cell from that list
 * by reflection. A later SetErrors call keeps the columns chosen at the last rebuild, so values in
 * a column that was left out are not shown.
 */
using DaldeLio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl {
    public class ErrorsDataGridViewPanel : UserControl {
        /// <summary>
        /// Holds the error source; only the grid rebuild reads it.
        /// </summary>
        private Validator _validator;
        /// <summary>
        /// Holds the last line number reported through CurrentLineNumberChanged; it starts as null,
        /// so a first selection without a line number raises no event.
        /// </summary>
        private int? _currentLineNumber = null;
        private IContainer components = null;
        private DataGridView dataGridView1;
        [Browsable(false)]
        public Validator validator {
            get { return _validator; }
            set {
                _validator = value;
                InitializeDataGridView();
            }
        }
        /// <summary>
        /// Holds each row as object so reflection can read its properties; in virtual mode the grid
        /// keeps no values itself, and list index equals row index.
        /// </summary>
        private List<object> _errorList = new List<object>();

        public ErrorsDataGridViewPanel() {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps in a new grid instead of clearing the old one, so its columns, handlers and styles
        /// start fresh. On the first call the grid made in InitializeComponent is removed and
        /// disposed here.
        /// </summary>
        private void InitializeDataGridView() {
            if (Controls.Contains(dataGridView1)) {
                Controls.Remove(dataGridView1);
                dataGridView1.Dispose();
            }
            dataGridView1 = new DataGridView {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                VirtualMode = true
            };
            // These handlers are attached only to the new grid; the disposed grid's handlers go
            // with it.
            dataGridView1.CellValueNeeded += DataGridView1_CellValueNeeded;
            dataGridView1.SelectionChanged += DataGridView1_SelectionChanged;
            // One font object is shared by the grid, its header style and its cell style.
            var font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            dataGridView1.Font = font;
            dataGridView1.ColumnHeadersDefaultCellStyle.Font = font;
            dataGridView1.DefaultCellStyle.Font = font;
            dataGridView1.DefaultCellStyle.WrapMode = DataGridViewTriState.True; // Word wrap
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
            dataGridView1.ColumnHeadersHeight = 48;

            // A missing validator or a null Errors collection both become an empty sequence; the
            // sequence is enumerated again by SetErrors.
            var errors = validator?.Errors ?? Enumerable.Empty<EdiError>();
            // This projection only decides which columns appear; SetErrors builds the rows that
            // are displayed.
            var errorList = errors.Select(e => new {
                LineNumber = e.Segment?.LineNumber,
                SegmentId = e.Segment?.ID,
                SegmentName = GetSegmentName(e),
                ElementId = GetElementID(e),
                ElementName = GetElementName(e),
                LoopId = GetLoopId(e),
                LoopName = GetLoopName(e),
                ErrorMessage = e.Description
            }).ToList();

            // Only show columns that have at least one non-empty, non-null value
            var columns = new List<DataGridViewColumn>();
            // Convert.ToString turns a null int? into an empty string, so errors with no Segment
            // add nothing here; the Line # column appears only if at least one error has a line.
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.LineNumber)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "LineNumber",
                    HeaderText = "Line #",
                    DataPropertyName = "LineNumber",
                    Width = 60,
                    MinimumWidth = 40,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.SegmentId)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "SegmentId",
                    HeaderText = "Seg Id",
                    DataPropertyName = "SegmentId",
                    Width = 70,
                    MinimumWidth = 40,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.SegmentName)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "SegmentName",
                    HeaderText = "Seg Name",
                    DataPropertyName = "SegmentName",
                    Width = 140,
                    MinimumWidth = 80,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.ElementId)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "ElementId",
                    HeaderText = "Elem Id",
                    DataPropertyName = "ElementId",
                    Width = 70,
                    MinimumWidth = 40,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.ElementName)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "ElementName",
                    HeaderText = "Elem Name",
                    DataPropertyName = "ElementName",
                    Width = 140,
                    MinimumWidth = 80,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.LoopId)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "LoopId",
                    HeaderText = "Loop Id",
                    DataPropertyName = "LoopId",
                    Width = 120,
                    MinimumWidth = 40,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            if (errorList.Any(e => !string.IsNullOrEmpty(Convert.ToString(e.LoopName)))) {
                columns.Add(new DataGridViewTextBoxColumn {
                    Name = "LoopName",
                    HeaderText = "Loop Name",
                    DataPropertyName = "LoopName",
                    Width = 140,
                    MinimumWidth = 80,
                    DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
                });
            }
            // Error Message is always added, and Fill gives it the width the fixed columns leave.
            columns.Add(new DataGridViewTextBoxColumn {
                Name = "ErrorMessage",
                HeaderText = "Error Message",
                DataPropertyName = "ErrorMessage",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                DefaultCellStyle = { WrapMode = DataGridViewTriState.True }
            });
            // Columns appear in the order they were added to the list.
            foreach (var col in columns) dataGridView1.Columns.Add(col);
            dataGridView1.RowTemplate.Height = 48;
            // AllCells lets rows grow past the 48-pixel template when wrapped text needs more
            // height.
            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            Controls.Add(dataGridView1);
            // Runs after the grid is in place, so dataGridView1 is set and RowCount is applied.
            SetErrors(errors);
        }

        /// <summary>
        /// Replaces the displayed rows without touching the columns; a null argument makes Select
        /// throw.
        /// </summary>
        public void SetErrors(IEnumerable<EdiError> errors) {
            _errorList = errors.Select(e => (object)new {
                LineNumber = e.Segment?.LineNumber,
                SegmentId = e.Segment?.ID,
                SegmentName = GetSegmentName(e),
                ElementId = GetElementID(e),
                ElementName = GetElementName(e),
                LoopId = GetLoopId(e),
                LoopName = GetLoopName(e),
                ErrorMessage = e.Description
            }).ToList();
            if (dataGridView1 != null) {
                // RowCount decides how many rows ask for values; Invalidate makes rows that are
                // already shown fetch their values again.
                dataGridView1.RowCount = _errorList.Count;
                dataGridView1.Invalidate();
            }
        }

        /// <summary>
        /// Carries null when no row is selected or the selected error has no line number.
        /// </summary>
        public event EventHandler<int?> CurrentLineNumberChanged;

        private void DataGridView1_SelectionChanged(object sender, EventArgs e) {
            int? lineNumber = null;
            if (dataGridView1.SelectedRows.Count > 0) {
                int rowIndex = dataGridView1.SelectedRows[0].Index;
                if (_errorList != null && rowIndex >= 0 && rowIndex < _errorList.Count) {
                    var item = _errorList[rowIndex];
                    var prop = item.GetType().GetProperty("LineNumber");
                    if (prop != null) {
                        var val = prop.GetValue(item, null);
                        if (val != null && int.TryParse(val.ToString(), out int parsed))
                            lineNumber = parsed;
                    }
                }
            }
            if (_currentLineNumber != lineNumber) {
                _currentLineNumber = lineNumber;
                CurrentLineNumberChanged?.Invoke(this, _currentLineNumber);
            }
        }

        /// <summary>
        /// Property names of the row objects match each column's DataPropertyName; a name with no
        /// match yields a null cell.
        /// </summary>
        private void DataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
            if (_errorList == null || e.RowIndex < 0 || e.RowIndex >= _errorList.Count) return;
            var item = _errorList[e.RowIndex];
            var columnName = dataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            var prop = item.GetType().GetProperty(columnName);
            e.Value = prop?.GetValue(item, null);
        }

        /// <summary>
        /// Only errors that carry a segment standard get a name; all others give an empty string.
        /// </summary>
        private string GetSegmentName(EdiError error) {
            return (error as IContainSegmentStandardError)?.SegmentStandard?.Name ?? string.Empty;
        }

        /// <summary>
        /// Only field errors get a name. FieldIndex is the 1-based element position, and an
        /// out-of-range position gives an empty string.
        /// </summary>
        private string GetElementName(EdiError error) {
            try {
                if (error is EdiFieldError fieldError && fieldError.SegmentStandard?.Elements != null &&
                    fieldError.FieldIndex >= 1 && fieldError.FieldIndex <= fieldError.SegmentStandard.Elements.Count) {
                    // For example, FieldIndex 3 reads Elements[2].
                    return fieldError.SegmentStandard.Elements[fieldError.FieldIndex - 1]?.Name ?? string.Empty;
                }
            } catch (Exception) {
                // ignore exceptions for unusual error types
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same bounds check as GetElementName, but formats the element with "seg-index".
        /// Any exception gives an empty string.
        /// </summary>
        private string GetElementID(EdiError error) {
            try {
                if (error is EdiFieldError fieldError && fieldError.SegmentStandard?.Elements != null &&
                    fieldError.FieldIndex >= 1 && fieldError.FieldIndex <= fieldError.SegmentStandard.Elements.Count) {
                    return fieldError.SegmentStandard.Elements[fieldError.FieldIndex - 1]?.ToString("seg-index") ?? string.Empty;
                }
            } catch (Exception) {
                // ignore exceptions for unusual error types
            }
            return string.Empty;
        }

        /// <summary>
        /// The loop comes from the segment standard's parent loop; without one the result is empty.
        /// </summary>
        private string GetLoopId(EdiError error) {
            return (error as IContainSegmentStandardError)?.SegmentStandard?.ParentLoop?.ID ?? string.Empty;
        }

        private string GetLoopName(EdiError error) {
            return (error as IContainSegmentStandardError)?.SegmentStandard?.ParentLoop?.Name ?? string.Empty;
        }

        /// <summary>
        /// The grid is a child control, so base disposal releases it; components is never assigned
        /// here and stays null.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Until validator is set, this grid has no columns and shows nothing.
        /// </summary>
        private void InitializeComponent() {
            dataGridView1 = new DataGridView();
            ((ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(805, 135);
            dataGridView1.TabIndex = 0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dataGridView1);
            Name = "ErrorsDataGridViewPanel";
            Size = new Size(805, 135);
            ((ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
        }
    }
}
