/*
 * Adds spreadsheet-like keys and input checks to the DataGridView held in Dgv. ProcessCmdKey
 * intercepts keys while the grid or its text editor has focus: Ctrl+C hands the selection to
 * CopyDataGridViewCells, Ctrl+V writes clipboard text into the current cell, and Enter moves
 * right, wrapping to the next row. The public handlers take the grid as sender or through Dgv, so
 * the owner must subscribe them to the grid's events: row numbering, immediate commit of dirty
 * cells, and two numeric validators that share IsNumeric. Dgv must be assigned before any key
 * reaches the control, since ProcessCmdKey and the row painter dereference it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LCServer.Control
{
    public partial class EditListControl : UserControl
    {
        public DataGridView Dgv { get; set; } = null;
        /// <summary>
        /// When true, the grid's last row is treated as a totals row, and ProcessCmdKey swallows
        /// every key there.
        /// </summary>
        public bool IsHasSumRow { get; set; } = false;
        private bool NextCell { get; set; } // 回车单元格跳转

        public EditListControl()
        {
            InitializeComponent();
            NextCell = true;
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Focus is recognised by the control's type name, so only the plain grid and its
            // text-box editor get this handling; other editor types fall through to the base
            // handler.
            string activeControl = ActiveControl.GetType().Name;
            if (activeControl.Equals("DataGridView") || activeControl.Equals("DataGridViewTextBoxEditingControl"))
            {
                if (!NextCell && keyData == Keys.Enter)
                {
                    MessageBox.Show(Dgv.CurrentCell.ColumnIndex.ToString() + ":" + Dgv.CurrentCell.RowIndex.ToString(), "软件提示",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }
                else if (Dgv.CurrentCell == null)
                    return base.ProcessCmdKey(ref msg, keyData);
                int count = Dgv.RowCount;
                int col = Dgv.CurrentCell.ColumnIndex, row = Dgv.CurrentCell.RowIndex;
                // Returning true marks the key as handled, so nothing, not even navigation, acts
                // on the totals row.
                if (IsHasSumRow && row.Equals(count - 1)) return true; // 合计行跳过
                if (keyData == (Keys.C | Keys.Control))
                {
                    CopyDataGridViewCells(Dgv);
                    return true;
                }
                else if (keyData == (Keys.V | Keys.Control))
                {
                    // Clipboard text goes into one cell only, even if it holds tabs or newlines;
                    // EndEdit then commits it.
                    Dgv.CurrentRow.Cells[col].Value = Clipboard.GetText();
                    Dgv.EndEdit();
                    return true;
                }
                else if (keyData == Keys.Enter)
                {
                    // Without a totals row, count becomes the last row's index, so row never
                    // passes the final row; with one, count stays at RowCount.
                    if (!IsHasSumRow) count--;
                    if (col < Dgv.ColumnCount - 1) col++;
                    else
                    {
                        // Wrapping starts the next row at the first visible column, so at least
                        // one column must be visible or First throws. For example, with three
                        // visible columns, Enter in column 2 of row 0 moves to column 0 of row 1.
                        col = Dgv.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index;
                        if (row < count) row++;
                    }
                    // A hidden column counts as the end of the row, so Enter jumps to the first
                    // visible column of the next row.
                    if (!Dgv.Columns[col].Visible)
                    {
                        col = Dgv.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index;
                        if (row < count) row++;
                    }
                    Dgv.CurrentCell = Dgv[col, row];
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        private void CopyDataGridViewCells(DataGridView dgv)
        {
            // With nothing selected, the clipboard is left untouched.
            if (dgv.GetCellCount(DataGridViewElementStates.Selected) <= 0)
                return;
            if (dgv.SelectedCells.Count.Equals(1))
            {
                // SetText rejects empty text, so an empty cell empties the clipboard.
                string text = Convert.ToString(dgv.CurrentCell.Value);
                if (text.Length > 0) Clipboard.SetText(text); else Clipboard.Clear();
            }
            else
            {
                // Minimums start from a real selected cell, while maximums can start at 0 because
                // indexes are never negative. Together the four bounds form the smallest rectangle
                // that covers the selection.
                int minRow = dgv.SelectedCells[0].RowIndex;
                int minCol = dgv.SelectedCells[0].ColumnIndex;
                int maxRow = 0;
                int maxCol = 0;
                foreach (DataGridViewCell dgvCell in dgv.SelectedCells)
                {
                    minRow = Math.Min(minRow, dgvCell.RowIndex);
                    minCol = Math.Min(minCol, dgvCell.ColumnIndex);
                    maxRow = Math.Max(maxRow, dgvCell.RowIndex);
                    maxCol = Math.Max(maxCol, dgvCell.ColumnIndex);
                }
                string str = string.Empty;
                // Every cell inside the rectangle is copied, selected or not, so a ragged
                // selection still yields a full grid of fields.
                for (int row = minRow; row <= maxRow; row++)
                {
                    for (int col = minCol; col <= maxCol; col++)
                    {
                        // Convert.ToString turns a null value into an empty string, so empty cells
                        // still keep their field.
                        str = str + Convert.ToString(dgv.Rows[row].Cells[col].Value) + (col < maxCol ? "\t" : "");
                    }
                    // Cells are joined by tabs and every row ends in a newline. A 2×2 block
                    // gives "a\tb\nc\td\n".
                    str += "\n";
                }
                str = str.TrimEnd('\t');
                Clipboard.SetText(str);
            }
        }
        public void DgvItem_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            Font font = Dgv.Font;
            // Draws the 1-based row number, centred in the first 40 pixels of the row.
            Rectangle rectangle = new Rectangle(e.RowBounds.Location.X, e.RowBounds.Location.Y, 40, e.RowBounds.Height);
            TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), font, rectangle, Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }
        public void DgvItem_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing as soon as the cell becomes dirty pushes the edit into Value without
            // waiting for the user to leave the cell.
            if (((DataGridView)sender).IsCurrentCellDirty)
                ((DataGridView)sender).CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
        public void DgvItem_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            NextCell = true;
            DataGridView DGV = ((DataGridView)sender);
            if (DGV.CurrentCell.RowIndex >= DGV.RowCount) return;
            // Matching is by substring, so any column whose name contains one of these words is
            // checked, and blank input is always allowed.
            List<string> columnWords = new List<string>() { "Qty", "NetWeight", "UPR", "Amount" };
            string strColName = DGV.Columns[e.ColumnIndex].Name;
            foreach (var item in columnWords)
            {
                if (strColName.Contains(item))
                {
                    if (!string.IsNullOrWhiteSpace(e.FormattedValue.ToString()))
                    {
                        if (!IsNumeric(e.FormattedValue.ToString()))
                        {
                            MessageBox.Show("请输入有效数字！", "软件提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Here the bad entry is cleared and the edit is allowed to finish,
                            // instead of keeping the user in the cell.
                            DGV.CurrentCell.Value = "";
                            return;
                        }
                        // Quantity and net weight must also be non-negative; "-1" passes IsNumeric
                        // but is cleared here.
                        if (item.Equals("Qty") || item.Equals("NetWeight"))
                        {
                            decimal dec = 0;
                            if (!decimal.TryParse(e.FormattedValue.ToString(), out dec) || dec < 0)
                            {
                                MessageBox.Show("本项必须大于等于0！", "软件提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                DGV.CurrentCell.Value = "";
                                return;
                            }
                        }
                    }
                }
            }
        }
        public void ColdDgvItem_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView DGV = ((DataGridView)sender);
            if (DGV.CurrentCell.RowIndex >= DGV.RowCount) return;
            List<string> columnWords = new List<string>() { "Qty", "Weight", "Amount" };
            string strColName = DGV.Columns[e.ColumnIndex].Name;
            foreach (var item in columnWords)
            {
                if (strColName.Contains(item))
                {
                    if (!string.IsNullOrWhiteSpace(e.FormattedValue.ToString()))
                    {
                        if (!IsNumeric(e.FormattedValue.ToString()))
                        {
                            MessageBox.Show("请输入有效数字！", "软件提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Unlike DgvItem_CellValidating, this cancels validation, so focus
                            // stays in the cell with the bad text until it is corrected.
                            e.Cancel = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// DataPropertyName equals name, so the column binds to the data-source property with the
        /// same name.
        /// </summary>
        public DataGridViewTextBoxColumn DGVColumn(string name, string header, int width = 100, bool visible = true)
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.Name = name;
            col.HeaderText = header;
            col.DataPropertyName = name;
            col.Width = width;
            col.Visible = visible;
            return col;
        }
        private bool IsNumeric(string input)
        {
            // Accepts an optional minus sign, an integer part without leading zeros, and an
            // optional fraction. "12.5" and "-0.3" pass, while "01", "1." and "1e3" fail.
            Regex r = new Regex("^-?(0|[1-9]\\d*)(\\.\\d+)?$");
            if (r.IsMatch(input))
                return true;
            else
                return false;
        }
    }
}
