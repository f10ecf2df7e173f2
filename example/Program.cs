/*
 * Plays the host designer's part against one configured command and prints what a designer would
 * see. It builds a project context with two pages and their list views, then maps order cells to
 * detail cells or a column name. Next it lists the command's properties and the descriptions of
 * the row modes, and runs the error check on a valid command and on a broken one. Last, it prints
 * the formula references, the searchable values and the target page, all taken from the same
 * location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;

namespace PassListviewDataCommand.Example
{
    /// <summary>
    /// Does the host designer's part with the command: adds it, shows its properties, checks it and
    /// asks it for its references and searchable properties. The editor is not opened, since
    /// GetCommandEditor makes a WPF control, which Mono cannot show.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The encoding is set without a byte order mark, so resource text in any script prints
            // cleanly and no stray mark appears at the start of the output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);

            // The project: the current page with a source list view, a target page with a target list view.
            var context = new BuilderCommandContext("OrderPage");
            // Three source cells sit in OrderList on the current page OrderPage, and two target
            // cells sit in DetailList on DetailPage.
            var orderName = context.AddCell("OrderPage", "B3", "OrderList");
            var orderPrice = context.AddCell("OrderPage", "C3", "OrderList");
            var orderCount = context.AddCell("OrderPage", "D3", "OrderList");
            var detailName = context.AddCell("DetailPage", "B3", "DetailList");
            var detailPrice = context.AddCell("DetailPage", "C3", "DetailList");

            var command = new PassListviewDataCommand();
            command.PassRowMode = PassRowMode.SelectedRows;
            // The third mapping has a plain column name as its target rather than a cell, to show
            // that both kinds of target can be mixed in one list.
            command.PassValueItems = new List<PassValueItem>
            {
                new PassValueItem { SourceCell = orderName, TargetCell = detailName },
                new PassValueItem { SourceCell = orderPrice, TargetCell = detailPrice },
                new PassValueItem { SourceCell = orderCount, TargetCell = "Count" }
            };

            Console.WriteLine("Command: " + command);
            Console.WriteLine("Scope: " + command.GetCommandScope());

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(command))
            {
                Console.WriteLine("Property {0}: {1} ({2})", property.Name, property.DisplayName, property.Description);
            }
            foreach (var field in typeof(PassRowMode).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Every public member of PassRowMode must carry a DescriptionAttribute, or this
                // lookup yields null and the line throws.
                Console.WriteLine("PassRowMode.{0}: {1}", field.Name, field.GetCustomAttribute<DescriptionAttribute>().Description);
            }

            PrintErrors("Errors", command, context);
            // The only source is on DetailPage rather than on the current page OrderPage, so the
            // check should report a source error.
            var wrongSource = new PassListviewDataCommand
            {
                PassValueItems = new List<PassValueItem> { new PassValueItem { SourceCell = detailName, TargetCell = detailPrice } }
            };
            PrintErrors("Errors with the source on the target page", wrongSource, context);

            var location = new LocationIndicator("OrderPage", "PassButton");
            foreach (var reference in command.GetFormulaReferObjects(location))
            {
                Console.WriteLine("Reference: {0} at {1}", reference.Object, reference.Location);
            }
            foreach (var item in command.EnumSearchableProperty(location))
            {
                Console.WriteLine("Search: {0} = {1}", item.Location, item.Value);
            }
            Console.WriteLine("TargetPage: " + command.TargetPage);
        }

        /// <summary>
        /// The errors arrive as a sequence, so they are counted while printed, and a "none" line is
        /// written only when nothing came back.
        /// </summary>
        private static void PrintErrors(string title, PassListviewDataCommand command, IBuilderCommandContext context)
        {
            var count = 0;
            foreach (var error in command.CheckCommandErrors(context))
            {
                Console.WriteLine("{0}: {1} {2}", title, error.ErrorType, error.Message);
                count++;
            }
            if (count == 0)
            {
                Console.WriteLine(title + ": none");
            }
        }
    }
}
