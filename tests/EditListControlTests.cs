/*
 * xUnit tests that drive the example's EditForm. xUnit builds a new instance for each test, so
 * every test gets its own shown form, which is disposed afterwards. Keys are fed straight to the
 * control's protected ProcessCmdKey through reflection. A timer closes any message box a step
 * raises and collects its text, so tests can assert on warnings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LCServer.Control;
using LCServer.Example;
using Xunit;

// Each test drives the example's edit form, the control's host, shown as a user would see it.
public class EditListControlTests : IDisposable
{
    private readonly EditForm form = new EditForm();

    public EditListControlTests()
    {
        form.Show();
        // Lets the form finish showing and laying out its grids before a test touches cells or
        // draws them.
        Application.DoEvents();
    }

    public void Dispose() => form.Dispose();

    // A key reaching the control while its grid, or the grid's text editor when editing, has the focus.
    private static bool Press(EditListControl list, Keys keys)
    {
        list.ActiveControl = list.Dgv.EditingControl ?? list.Dgv;
        object[] args = { new Message(), keys };
        // ProcessCmdKey is protected, hence the reflection; its bool result tells whether the
        // control took the key.
        return (bool)typeof(EditListControl).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, args);
    }

    // Runs the action, closing each message box it shows; returns the boxes' texts.
    private static List<string> Boxes(Action action)
    {
        List<string> texts = new List<string>();
        // A Forms timer ticks on the UI thread, so it keeps firing inside a modal box's message
        // loop while the action is blocked.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList snapshots OpenForms first, since closing a box changes it; every open
                // form other than the EditForm is taken for a box.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is EditForm)).ToList())
                {
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            action();
        }
        return texts;
    }

    // Types the text into the cell's editor and ends the edit.
    private static List<string> Type(DataGridView dgv, string column, int row, string text) => Boxes(() =>
    {
        // BeginEdit(true) selects the editor's text, and EndEdit raises CellValidating, where the
        // control's handler may show a box.
        dgv.CurrentCell = dgv[column, row];
        dgv.BeginEdit(true);
        dgv.EditingControl.Text = text;
        dgv.EndEdit();
    });

    [Fact]
    public void EnterMovesToTheNextCellThenToTheNextRow()
    {
        DataGridView cold = form.dgvCold, item = form.dgvItem;
        cold.CurrentCell = cold[0, 0];
        Assert.True(Press(form.ColdList, Keys.Enter));
        Assert.Equal(new Point(1, 0), cold.CurrentCellAddress);
        cold.CurrentCell = cold[2, 0];
        Press(form.ColdList, Keys.Enter);
        // Enter in the last column wraps to column 0 of the next row; in the last row's last cell
        // it stays put, as there is no new row.
        Assert.Equal(new Point(0, 1), cold.CurrentCellAddress);
        cold.CurrentCell = cold[2, 1];
        Press(form.ColdList, Keys.Enter);
        Assert.Equal(new Point(0, 1), cold.CurrentCellAddress);
        // Amount's next column, ID, is hidden; the text editor has the focus.
        item.CurrentCell = item["Amount", 0];
        item.BeginEdit(true);
        Press(form.ItemList, Keys.Enter);
        Assert.Equal(new Point(0, 1), item.CurrentCellAddress);
        // With column 0 hidden, Enter in the last column goes to the next row's first visible column.
        item.Columns["ID"].Visible = true;
        item.Columns["GoodsName"].Visible = false;
        item.CurrentCell = item["ID", 0];
        Press(form.ItemList, Keys.Enter);
        Assert.Equal(new Point(1, 1), item.CurrentCellAddress);
    }

    [Fact]
    public void CtrlCCopiesTheCellOrTheRectangleAroundTheSelection()
    {
        DataGridView cold = form.dgvCold;
        Clipboard.SetText("before");
        cold.CurrentCell = cold[1, 0];
        cold.ClearSelection();
        Press(form.ColdList, Keys.Control | Keys.C);
        // With nothing selected, Ctrl+C leaves the clipboard untouched, while a selected DBNull
        // cell below copies as an empty string.
        Assert.Equal("before", Clipboard.GetText());
        cold[1, 0].Selected = true;
        Press(form.ColdList, Keys.Control | Keys.C);
        Assert.Equal("160", Clipboard.GetText());
        cold[1, 0].Value = DBNull.Value;
        Press(form.ColdList, Keys.Control | Keys.C);
        Assert.Equal("", Clipboard.GetText());
        // Two corners selected: the two cells between them come along, the empty one as an empty field.
        cold[1, 0].Value = "";
        cold.ClearSelection();
        cold[0, 0].Selected = true;
        cold[1, 1].Selected = true;
        Press(form.ColdList, Keys.Control | Keys.C);
        // Corners (0,0) and (1,1) span rows 0–1 and columns 0–1: cells are joined by tabs and each
        // row ends with a newline, giving 8, empty, then 2, 40.
        Assert.Equal("8\t\n2\t40\n", Clipboard.GetText());
    }

    [Fact]
    public void CtrlVPastesIntoTheCurrentCell()
    {
        form.dgvCold.CurrentCell = form.dgvCold["Amount", 1];
        Clipboard.SetText("300");
        Press(form.ColdList, Keys.Control | Keys.V);
        Assert.Equal("300", form.dgvCold["Amount", 1].Value);
    }

    [Fact]
    public void TheTotalsRowTakesNoKeysWhileIsHasSumRowIsSet()
    {
        DataGridView item = form.dgvItem;
        item.CurrentCell = item["Qty", 3];
        Clipboard.SetText("99");
        Press(form.ItemList, Keys.Control | Keys.V);
        Press(form.ItemList, Keys.Enter);
        // While IsHasSumRow is set, row 3, the totals row, ignores both the paste and Enter: its
        // value and the current cell stay.
        Assert.Equal("35", item["Qty", 3].Value);
        Assert.Equal(new Point(1, 3), item.CurrentCellAddress);
        form.ItemList.IsHasSumRow = false;
        Press(form.ItemList, Keys.Control | Keys.V);
        Assert.Equal("99", item["Qty", 3].Value);
    }

    [Fact]
    public void RowHeadersShowTheRowNumber()
    {
        DataGridView item = form.dgvItem;
        Rectangle header = item.GetRowDisplayRectangle(1, false);
        header.Width = item.RowHeadersWidth;
        // Narrowed to the header width and inset 3 pixels so borders and grid lines aren't
        // counted; only the drawn row number should be dark.
        header.Inflate(-3, -3);
        Assert.NotEqual(0, DarkPixels(item, header));
        item.RowPostPaint -= form.ItemList.DgvItem_RowPostPaint;
        Assert.Equal(0, DarkPixels(item, header));
    }

    private static int DarkPixels(DataGridView dgv, Rectangle area)
    {
        using (Bitmap bitmap = new Bitmap(dgv.Width, dgv.Height))
        {
            dgv.DrawToBitmap(bitmap, new Rectangle(Point.Empty, dgv.Size));
            int dark = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) dark++;
            return dark;
        }
    }

    [Fact]
    public void CheckedEntryWarnsOnNonNumbersAndOnNegativeQtyOrNetWeight()
    {
        DataGridView item = form.dgvItem;
        // The later asserts check a column named TotalAmount as a numeric field; this rename gives
        // the Amount column that name.
        item.Columns["Amount"].Name = "TotalAmount";
        string[] notANumber = { "请输入有效数字！" }, negative = { "本项必须大于等于0！" };
        Assert.Equal(notANumber, Type(item, "TotalAmount", 0, "abc"));
        Assert.Equal(negative, Type(item, "Qty", 0, "-1"));
        Assert.Equal(negative, Type(item, "NetWeight", 0, "-2.5"));
        // Negative UPR and TotalAmount, an empty Qty and any GoodsName text all pass without a
        // warning.
        Assert.Empty(Type(item, "UPR", 0, "-0.5"));
        Assert.Empty(Type(item, "TotalAmount", 0, "-3"));
        Assert.Empty(Type(item, "Qty", 1, ""));
        Assert.Empty(Type(item, "GoodsName", 1, "abc"));
        // Leading zeros, a trailing dot and a plus sign all count as not a number.
        foreach (string entry in new[] { "01", "1.", "+1" })
            Assert.Equal(notANumber, Type(item, "UPR", 1, entry));
    }

    [Fact]
    public void ColdCheckedEntryKeepsTheUserInTheCellUntilTheEntryIsANumber()
    {
        DataGridView cold = form.dgvCold;
        Assert.Equal(new[] { "请输入有效数字！" }, Type(cold, "Weight", 0, "abc"));
        // The rejected entry keeps the cell in edit mode, so a valid number can be typed straight
        // in, and it then ends the edit with no box.
        Assert.True(cold.IsCurrentCellInEditMode);
        cold.EditingControl.Text = "12.5";
        Assert.Empty(Boxes(() => cold.EndEdit()));
        Assert.False(cold.IsCurrentCellInEditMode);
    }
}
