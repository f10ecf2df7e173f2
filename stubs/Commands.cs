// Stand-in for the host designer's plug-in API (command side), which no package registry serves.
// It holds only what the plug-in calls, plus one plain context that does the host's part.
using System;
using System.Collections.Generic;
using GrapeCity.Forguncy.Plugin;

namespace GrapeCity.Forguncy.Commands
{
    /// <summary>
    /// Base of every command that the host lists and edits.
    /// </summary>
    public abstract class Command
    {
        public abstract ICommandEditor GetCommandEditor(IBuilderCommandContext context);

        public abstract CommandScope GetCommandScope();
    }

    [Flags]
    public enum CommandScope
    {
        Cell = 1,
        ListView = 2,
        PageLoad = 4
    }

    public interface ICommandEditor
    {
        Command Command { get; set; }

        bool Validate();
    }

    /// <summary>
    /// Marks an editor that scrolls by itself, so the host gives it no scroll bar.
    /// </summary>
    public interface ICommandEditorHasScrollBar
    {
    }

    public interface ICommandChecker
    {
        IEnumerable<ForguncyErrorInfo> CheckCommandErrors(IBuilderCommandContext context);
    }

    public class ForguncyErrorInfo
    {
        public string Message { get; set; }

        public ForguncyErrorType ErrorType { get; set; }
    }

    public enum ForguncyErrorType
    {
        Error
    }

    public interface IBuilderCommandContext
    {
        /// <summary>
        /// The page that the command is edited on.
        /// </summary>
        string PageName { get; }

        /// <summary>
        /// The cell that the reference names, or null when the project has no such cell.
        /// </summary>
        CellInfo GetCell(IFormulaReferObject referObject);
    }

    public class CellInfo
    {
        /// <summary>
        /// The list view that holds the cell, or null for a cell outside any list view.
        /// </summary>
        public ListViewInfo ListViewInfo { get; set; }
    }

    public class ListViewInfo
    {
        public string ListViewName { get; set; }
    }

    /// <summary>
    /// A plain project as the host would hand it in: the current page, and cells of any page, each
    /// in a named list view or in none.
    /// </summary>
    public class BuilderCommandContext : IBuilderCommandContext
    {
        private readonly Dictionary<string, CellInfo> _cells = new Dictionary<string, CellInfo>();

        public BuilderCommandContext(string pageName)
        {
            this.PageName = pageName;
        }

        public string PageName { get; private set; }

        /// <summary>
        /// Adds a cell, in the named list view or, with a null name, in none, and gives its reference.
        /// </summary>
        public CellReference AddCell(string pageName, string cellName, string listViewName)
        {
            var reference = new CellReference(pageName, cellName);
            this._cells[reference.ToString()] = new CellInfo
            {
                ListViewInfo = listViewName == null ? null : new ListViewInfo { ListViewName = listViewName }
            };
            return reference;
        }

        public CellInfo GetCell(IFormulaReferObject referObject)
        {
            CellInfo cell;
            return referObject is CellReference && this._cells.TryGetValue(referObject.ToString(), out cell) ? cell : null;
        }
    }
}
