/*
 * Builds a window with two EditListControl hosts, each wrapping a DataGridView bound to a
 * DataTable, fills them with sample rows and subscribes the controls' handlers to the grids'
 * events. Host must run before each table is read back from DataSource, since it creates and binds
 * that table. The item grid's last row holds the totals, which IsHasSumRow marks.
 */
using System;
using System.Data;
using System.Windows.Forms;
using LCServer.Control;

namespace LCServer.Example
{
    /// <summary>
    /// The host's part: an edit form with two grids, each inside an EditListControl, every handler wired.
    /// </summary>
    public class EditForm : Form
    {
        public EditListControl ItemList = new EditListControl();
        public DataGridView dgvItem = new DataGridView();
        public EditListControl ColdList = new EditListControl();
        public DataGridView dgvCold = new DataGridView();

        public EditForm()
        {
            Text = "入库单明细";
            Width = 720;
            Height = 400;
            ItemList.SetBounds(10, 10, 680, 200);
            ColdList.SetBounds(10, 220, 680, 120);
            Controls.Add(ItemList);
            Controls.Add(ColdList);
            Host(ItemList, dgvItem, ItemList.DGVColumn("GoodsName", "品名", 160), ItemList.DGVColumn("Qty", "数量"),
                ItemList.DGVColumn("NetWeight", "净重"), ItemList.DGVColumn("UPR", "单价"),
                ItemList.DGVColumn("Amount", "金额"), ItemList.DGVColumn("ID", "ID", 60, false));
            // The cast holds only because Host has just bound a DataTable; values go in column
            // order GoodsName, Qty, NetWeight, UPR, Amount, ID.
            DataTable items = (DataTable)dgvItem.DataSource;
            items.Rows.Add("大米", "10", "250", "4.5", "1125", "1");
            items.Rows.Add("面粉", "20", "500", "3", "1500", "2");
            items.Rows.Add("食用油", "5", "25", "60", "1500", "3");
            // Totals row: Qty 10+20+5=35, NetWeight 250+500+25=775, Amount 1125+1500+1500=4125;
            // UPR and ID stay empty.
            items.Rows.Add("合计", "35", "775", "", "4125", "");
            ItemList.IsHasSumRow = true;
            dgvItem.RowPostPaint += ItemList.DgvItem_RowPostPaint;
            dgvItem.CurrentCellDirtyStateChanged += ItemList.DgvItem_CurrentCellDirtyStateChanged;
            dgvItem.CellValidating += ItemList.DgvItem_CellValidating;

            Host(ColdList, dgvCold, ColdList.DGVColumn("Qty", "件数"), ColdList.DGVColumn("Weight", "重量"),
                ColdList.DGVColumn("Amount", "金额"));
            DataTable cold = (DataTable)dgvCold.DataSource;
            cold.Rows.Add("8", "160", "960");
            cold.Rows.Add("2", "40", "240");
            dgvCold.RowPostPaint += ColdList.DgvItem_RowPostPaint;
            // The cold grid gets ColdDgvItem_CellValidating instead of DgvItem_CellValidating, and
            // no dirty-state handler.
            dgvCold.CellValidating += ColdList.ColdDgvItem_CellValidating;
        }

        // Puts the grid inside the control, adds the columns and binds them to a table of the same column names.
        private static void Host(EditListControl list, DataGridView dgv, params DataGridViewColumn[] columns)
        {
            dgv.Dock = DockStyle.Fill;
            // Without this, binding would add a second column for each table column; the given
            // columns bind through DataPropertyName instead.
            dgv.AutoGenerateColumns = false;
            // No placeholder new row, so row indices and counts cover only the data rows.
            dgv.AllowUserToAddRows = false;
            list.Controls.Add(dgv);
            list.Dgv = dgv;
            DataTable table = new DataTable();
            foreach (DataGridViewColumn column in columns)
                table.Columns.Add(column.DataPropertyName);
            dgv.Columns.AddRange(columns);
            dgv.DataSource = table;
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new EditForm());
        }
    }
}
