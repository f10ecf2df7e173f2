/*
 * Checks the command's contract with the host through a fixed project context. A shared context is
 * built in the constructor, and the helpers turn ';'-separated texts into mappings. The tests then
 * cover the default state, the localized names, the embedded icon, the error checks for each bad
 * side, the order of references and search items, the target page, and cloning.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using PassListviewDataCommand.Properties;
using Xunit;

namespace PassListviewDataCommand.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Page1 is the current page of the context, so only its cells count as valid sources.
        /// </summary>
        private readonly BuilderCommandContext _context = new BuilderCommandContext("Page1");

        /// <summary>
        /// On Page1, A1 and B1 sit in Orders, C1 in Customers, and D1 in no list view. On Page2, A1
        /// and B1 sit in Details and C1 in Others.
        /// </summary>
        public CommandTests()
        {
            this._context.AddCell("Page1", "A1", "Orders");
            this._context.AddCell("Page1", "B1", "Orders");
            this._context.AddCell("Page1", "C1", "Customers");
            this._context.AddCell("Page1", "D1", null);
            this._context.AddCell("Page2", "A1", "Details");
            this._context.AddCell("Page2", "B1", "Details");
            this._context.AddCell("Page2", "C1", "Others");
        }

        /// <summary>
        /// A text with "!" names a cell of the context; any other text is a column name.
        /// </summary>
        private object Cell(string text)
        {
            // For example, "Page1!A1" becomes CellReference("Page1", "A1"), while "Price" stays a
            // string.
            return text.Contains("!") ? (object)new CellReference(text.Split('!')[0], text.Split('!')[1]) : text;
        }

        /// <summary>
        /// Sources and targets are paired by position, so targets must have at least as many
        /// ';'-separated parts as sources, or the index throws.
        /// </summary>
        private PassListviewDataCommand CreateCommand(string sources, string targets)
        {
            var targetCells = targets.Split(';');
            return new PassListviewDataCommand
            {
                PassValueItems = sources.Split(';').Select((source, i) => new PassValueItem
                {
                    SourceCell = this.Cell(source),
                    TargetCell = this.Cell(targetCells[i])
                }).ToList()
            };
        }

        [Fact]
        public void NewCommandShowsItsResourcesToTheHost()
        {
            var command = new PassListviewDataCommand();

            Assert.Equal(PassRowMode.AllRows, command.PassRowMode);
            Assert.Equal("传递 Listview 中的数据", command.ToString());
            // The command is offered for cell, list view and page load events.
            Assert.Equal(CommandScope.Cell | CommandScope.ListView | CommandScope.PageLoad, command.GetCommandScope());

            var properties = TypeDescriptor.GetProperties(command);
            Assert.Equal(Resources.PassRows_DisplayName, properties["PassRowMode"].DisplayName);
            Assert.Equal(Resources.PassColumns_DisplayName, properties["PassValueItems"].DisplayName);
            Assert.Equal(Resources.PassColumns_Description, properties["PassValueItems"].Description);
            Assert.Equal(
                new[] { Resources.PassRows_AllRows, Resources.PassRows_SelectedRows, Resources.PassRows_CurrentRow },
                typeof(PassRowMode).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(f => f.GetCustomAttribute<DescriptionAttribute>().Description));
        }

        [Fact]
        public void IconIsBuiltIntoTheAssembly()
        {
            var icon = typeof(PassListviewDataCommand).GetCustomAttribute<IconAttribute>();
            // The icon path is a WPF pack path into this assembly's own component resources.
            Assert.EndsWith(";component/Resources/Icon.png", icon.Path);

            var assembly = typeof(PassListviewDataCommand).Assembly;
            // WPF resources are compiled into the "g.resources" stream, and their keys are stored
            // in lower case, hence "resources/icon.png".
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("PassListviewDataCommand.g.resources")))
            {
                Assert.Contains("resources/icon.png", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
            }
        }

        /// <summary>
        /// Valid cases use Page1 Orders sources with Page2 Details targets or with column names.
        /// Source errors come from sources on Page2, from sources split across Orders and
        /// Customers, or from a source outside any list view. Target errors come from a blank
        /// column name or from targets split across Details and Others.
        /// </summary>
        [Theory]
        [InlineData("Page1!A1;Page1!B1", "Page2!A1;Page2!B1", null)]
        [InlineData("Page1!A1;Page1!B1", "Name;Price", null)]
        [InlineData("Page2!A1;Page2!B1", "Page2!A1;Page2!C1", "Command_Error_Source")]
        [InlineData("Page1!A1;Page1!C1", "Page2!A1;Page2!B1", "Command_Error_Source")]
        [InlineData("Page1!D1", "Page2!A1", "Command_Error_Source")]
        [InlineData("Page1!A1", "", "Command_Error_Target")]
        [InlineData("Page1!A1;Page1!B1", "Page2!A1;Page2!C1", "Command_Error_Target")]
        public void CheckCommandErrorsNamesTheBadSide(string sources, string targets, string expectedMessage)
        {
            var errors = this.CreateCommand(sources, targets).CheckCommandErrors(this._context).ToList();

            // A null message means no errors are expected; otherwise exactly one error is
            // expected, whose text is found by its resource name.
            var expected = expectedMessage == null ? new string[0] : new[] { Resources.ResourceManager.GetString(expectedMessage) };
            Assert.Equal(expected, errors.Select(e => e.Message));
            Assert.All(errors, e => Assert.Equal(ForguncyErrorType.Error, e.ErrorType));
        }

        [Fact]
        public void CheckCommandErrorsPassesACommandWithNoMappings()
        {
            // Both a null mapping list and an empty one must pass the check.
            Assert.Empty(new PassListviewDataCommand().CheckCommandErrors(this._context));
            Assert.Empty(new PassListviewDataCommand { PassValueItems = new List<PassValueItem>() }.CheckCommandErrors(this._context));
        }

        [Fact]
        public void ReferencesAndSearchItemsListSourceThenTargetOfEachMapping()
        {
            var command = this.CreateCommand("Page1!A1;Page1!B1", "Page2!A1;Price");
            // This mapping has a source but no target, so its target shows up as null in both
            // lists.
            command.PassValueItems.Add(new PassValueItem { SourceCell = this.Cell("Page1!C1") });
            var location = new LocationIndicator("Page1", "Button1");

            var references = command.GetFormulaReferObjects(location).ToList();
            Assert.Equal(
                command.PassValueItems.SelectMany(i => new[] { i.SourceCell, i.TargetCell }),
                references.Select(r => r.Object));
            Assert.All(references, r => Assert.Same(location, r.Location));

            var items = command.EnumSearchableProperty(location).ToList();
            // Each source is followed by its target. Cells appear in their "Page!Cell" text form,
            // and a missing target still takes a slot with a null value.
            Assert.Equal(
                new[] { "Page1!A1", "Page2!A1", "Page1!B1", "Price", "Page1!C1", null },
                items.Select(i => i.Value));
            // The property paths name the source column and then the target column of the first
            // mapping.
            Assert.Equal(
                new[] { location.AppendProperty(Resources.PassColumns_Source).ToString(), location.AppendProperty(Resources.PassColumns_Target).ToString() },
                items.Take(2).Select(i => i.Location.ToString()));
        }

        [Fact]
        public void TargetPageIsThePageOfTheFirstCellTarget()
        {
            // The first cell target decides the page even when a column-name target comes before
            // it.
            Assert.Equal("Page2", this.CreateCommand("Page1!A1;Page1!B1", "Price;Page2!A1").TargetPage);
            Assert.Null(this.CreateCommand("Page1!A1", "Price").TargetPage);
            Assert.Null(new PassListviewDataCommand().TargetPage);
        }

        [Fact]
        public void CloneGivesASeparatePairWithTheSameSides()
        {
            var item = new PassValueItem { SourceCell = this.Cell("Page1!A1"), TargetCell = "Price" };

            var clone = (PassValueItem)item.Clone();

            Assert.NotSame(item, clone);
            // The clone is shallow: the new pair points at the very same source object.
            Assert.Same(item.SourceCell, clone.SourceCell);
            Assert.Equal("Price", clone.TargetCell);
        }
    }
}
