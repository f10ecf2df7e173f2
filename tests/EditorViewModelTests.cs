/*
 * Exercises the editor's view model, which copies a command into editable rows and builds a new
 * command back from them. Loading a command sets the row mode and one row per mapping, adds a
 * trailing blank row and selects the first row. Reading the command drops rows that are blank on
 * both sides. Adding, typing and deleting rows keep one blank row available, move the selection
 * sensibly and never leave the list empty.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Forguncy.Plugin;
using Xunit;

namespace PassListviewDataCommand.Tests
{
    public class EditorViewModelTests
    {
        private readonly CellReference _source1 = new CellReference("Page1", "A1");
        private readonly CellReference _source2 = new CellReference("Page1", "B1");
        private readonly CellReference _target1 = new CellReference("Page2", "A1");

        private PassListviewDataCommand TwoRowCommand(PassRowMode mode)
        {
            return new PassListviewDataCommand
            {
                PassRowMode = mode,
                PassValueItems = new List<PassValueItem>
                {
                    new PassValueItem { SourceCell = this._source1, TargetCell = this._target1 },
                    new PassValueItem { SourceCell = this._source2, TargetCell = "Price" }
                }
            };
        }

        /// <summary>
        /// Loads two mappings, one cell to cell and one cell to a column name, in AllRows mode.
        /// </summary>
        private PassValueItemsEditorViewModel LoadTwoRows()
        {
            return new PassValueItemsEditorViewModel { Command = this.TwoRowCommand(PassRowMode.AllRows) };
        }

        [Fact]
        public void LoadingACommandShowsItsRowsModeAndABlankRow()
        {
            var viewModel = new PassValueItemsEditorViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.Command = this.TwoRowCommand(PassRowMode.CurrentRow);

            Assert.Contains("SelectedPassRowMode", changed);
            Assert.Equal(PassRowMode.CurrentRow, viewModel.SelectedPassRowMode);
            // Two loaded rows plus one trailing blank row give three rows.
            Assert.Equal(new object[] { this._source1, this._source2, null }, viewModel.Items.Select(i => i.Source.Value));
            Assert.Equal(new object[] { this._target1, "Price", null }, viewModel.Items.Select(i => i.Target.Value));
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);
            Assert.Equal(PassRowMode.CurrentRow, viewModel.Command.PassRowMode);
        }

        [Fact]
        public void ReadingTheCommandDropsBlankRowsAndKeepsOneSidedRows()
        {
            var viewModel = this.LoadTwoRows();
            // Row 0 becomes blank on both sides and is dropped, while row 1 keeps its source with
            // no target and is kept.
            viewModel.Items[0].Source.Value = null;
            viewModel.Items[0].Target.Value = null;
            viewModel.Items[1].Target.Value = null;

            var items = viewModel.Command.PassValueItems;

            Assert.Single(items);
            Assert.Same(this._source2, items[0].SourceCell);
            Assert.Null(items[0].TargetCell);
        }

        [Fact]
        public void AddSelectsANewRowAndTypingIntoTheLastRowAppendsABlankRow()
        {
            var viewModel = this.LoadTwoRows();

            // The new row lands at index 3, after the trailing blank row at index 2, and is
            // selected.
            viewModel.AddNewItem(selectNewItem: true);
            Assert.Equal(4, viewModel.Items.Count);
            Assert.Same(viewModel.Items[3], viewModel.SelectedItem);

            // Filling in the last row makes it non-blank, so another blank row is appended, giving
            // five rows.
            viewModel.Items[3].Target.Value = "Amount";
            Assert.Equal(5, viewModel.Items.Count);
            Assert.True(viewModel.Items[4].IsEmpty());
        }

        [Fact]
        public void DeleteMovesTheSelectionAndNeverLeavesTheListEmpty()
        {
            var viewModel = this.LoadTwoRows();

            viewModel.SelectedItem = viewModel.Items[0];
            // After deleting the first row, the selection moves to the row that took its place.
            viewModel.DeleteSelectedItem();
            Assert.Same(this._source2, viewModel.SelectedItem.Source.Value);

            // Items[1] is now the trailing blank row; after it is deleted, the selection falls
            // back to Items[0].
            viewModel.SelectedItem = viewModel.Items[1];
            viewModel.DeleteSelectedItem();
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);

            // Deleting the only row left puts a single blank row in its place and selects it.
            viewModel.DeleteSelectedItem();
            Assert.Single(viewModel.Items);
            Assert.True(viewModel.Items[0].IsEmpty());
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);
        }
    }
}
