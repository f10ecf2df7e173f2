/*
 * Defines a list-view data-passing command's design-time model: a row mode plus source/target
 * pairs, where each source and target is a formula reference object or, for targets only, a
 * non-empty column-name string. The builder uses CheckCommandErrors to validate the pairs in a
 * fixed order, stopping at the first failure. It uses GetFormulaReferObjects and
 * EnumSearchableProperty to expose both halves of every pair. The resource-backed attribute
 * classes turn resource keys into localized display names and descriptions for the property grid
 * and the row-mode enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System.ComponentModel;
using PassListviewDataCommand.Properties;

namespace PassListviewDataCommand
{
    [Icon("pack://application:,,,/PassListviewDataCommand;component/Resources/Icon.png")]
    public class PassListviewDataCommand : Command, ICommandChecker, IReferenceFormula, IPropertySearchable
    {
        public PassListviewDataCommand()
        {
            // Matches the DefaultValue attribute on the property, so a new command starts in
            // AllRows mode.
            PassRowMode = PassRowMode.AllRows;
        }

        [ResourcesDisplayName("PassRows_DisplayName")]
        [DefaultValue(PassRowMode.AllRows)]
        public PassRowMode PassRowMode { get; set; }

        [ResourcesDisplayName("PassColumns_DisplayName")]
        [ResourcesDescription("PassColumns_Description")]
        public List<PassValueItem> PassValueItems { get; set; }

        public string TargetPage
        {
            get
            {
                // Only a target that is a reference object can supply a page, so column-name
                // string targets are skipped; the result is null when the list is null or holds no
                // such target.
                var cell = this.PassValueItems?.FirstOrDefault(i => i.TargetCell is IFormulaReferObject)?.TargetCell;
                return (cell as IFormulaReferObject)?.PageName;
            }
        }

        public override string ToString()
        {
            return Resources.Command_DisplayName;
        }

        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new PassValueItemsEditor(context);
        }

        public override CommandScope GetCommandScope()
        {
            return CommandScope.Cell | CommandScope.ListView | CommandScope.PageLoad;
        }

        /// <summary>
        /// An empty or null list yields no errors, and only the first failing check is reported.
        /// Sources are checked for being on the current page and then for sharing one list view.
        /// Targets are then checked for sharing one list view, with column names allowed.
        /// </summary>
        public IEnumerable<ForguncyErrorInfo> CheckCommandErrors(IBuilderCommandContext context)
        {
            if (this.PassValueItems == null || this.PassValueItems.Count == 0)
            {
                yield break;
            }

            // Both lists keep item order, so index 0 in each belongs to the first pair.
            var sourceCells = this.PassValueItems.Select(i => i.SourceCell).ToList();
            var targetCells = this.PassValueItems.Select(i => i.TargetCell).ToList();

            if (!IsSourceCellInCurrentPage(sourceCells, context))
            {
                yield return new ForguncyErrorInfo
                {
                    Message = Resources.Command_Error_Source,
                    ErrorType = ForguncyErrorType.Error
                };
                yield break;
            }

            if (!IsAllCellInSameListview(sourceCells, context, false))
            {
                yield return new ForguncyErrorInfo
                {
                    Message = Resources.Command_Error_Source,
                    ErrorType = ForguncyErrorType.Error
                };
                yield break;
            }
            
            if (!IsAllCellInSameListview(targetCells, context, true))
            {
                yield return new ForguncyErrorInfo
                {
                    Message = Resources.Command_Error_Target,
                    ErrorType = ForguncyErrorType.Error
                };
            }
        }

        private bool IsSourceCellInCurrentPage(List<object> list, IBuilderCommandContext context)
        {
            // Only the first source is compared with the page; the same-list-view check that
            // follows forces every other source onto that page too.
            return (list[0] as IFormulaReferObject)?.PageName == context.PageName;
        }

        /// <summary>
        /// The first reference object fixes the baseline page and list view, and each later one
        /// must match both. For example, targets [ref in LV1, "Name", ref in LV2] fail on the third
        /// entry. A list holding only column names, or no entries, passes.
        /// </summary>
        private bool IsAllCellInSameListview(List<object> list, IBuilderCommandContext context, bool supportColumnName)
        {
            string pageName = null;
            string listViewName = null;

            for (int i = 0; i < list.Count; i++)
            {
                IFormulaReferObject referObject = list[i] as IFormulaReferObject;
                if (referObject == null)
                {
                    if (supportColumnName && IsValidColumnName(list[i]))
                    {
                        continue;
                    } 
                    return false;
                }
                
                
                var currentPageName = referObject.PageName;
                // A reference the builder cannot resolve, or a cell outside any list view, gives a
                // null here and fails the check.
                var listView = context.GetCell(referObject)?.ListViewInfo;
                if (currentPageName == null || listView == null)
                {
                    return false;
                }

                // The baseline is set once, because currentPageName is known to be non-null by
                // this point.
                if (pageName == null && listViewName == null)
                {
                    pageName = currentPageName;
                    listViewName = listView.ListViewName;
                }
                else if (pageName != currentPageName || listViewName != listView.ListViewName)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsValidColumnName(object columnName)
        {
            // Only strings qualify; a null entry or an empty string is not a column name.
            return columnName is string && !string.IsNullOrEmpty(columnName.ToString());
        }
        
        #region implementation

        /// <summary>
        /// Two entries per pair, source then target, all at the same location; null halves and
        /// column-name strings are yielded as they are.
        /// </summary>
        public IEnumerable<LocatedObject<object>> GetFormulaReferObjects(LocationIndicator location)
        {
            if (this.PassValueItems != null)
            {
                foreach (var item in this.PassValueItems)
                {
                    yield return new LocatedObject<object>(item.SourceCell, location);
                    yield return new LocatedObject<object>(item.TargetCell, location);
                }
            }
        }
        
        /// <summary>
        /// Emits a source entry and a target entry per pair under localized property names, with
        /// Value null when that half is unset.
        /// </summary>
        public IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location)
        {
            if (this.PassValueItems != null)
            {
                foreach (var passValueItem in this.PassValueItems)
                {
                    yield return new FindResultItem
                    {
                        Location = location.AppendProperty(Resources.PassColumns_Source),
                        Value = passValueItem?.SourceCell?.ToString()
                    };

                    yield return new FindResultItem
                    {
                        Location = location.AppendProperty(Resources.PassColumns_Target),
                        Value = passValueItem?.TargetCell?.ToString()
                    };
                }
            }
        }
        
        #endregion
    }

    public class PassValueItem : ICloneable
    {
        public object SourceCell { get; set; }
        
        public object TargetCell { get; set; }
        
        public object Clone()
        {
            return PluginUtilities.CommonClone(this);
        }
    }

    public class ResourcesDisplayNameAttribute : DisplayNameAttribute
    {
        public ResourcesDisplayNameAttribute(string displayName) : base(displayName)
        {
        }

        /// <summary>
        /// The constructor argument is a resource key, looked up on every read; a missing key gives
        /// the null that ResourceManager.GetString returns.
        /// </summary>
        public override string DisplayName => Resources.ResourceManager.GetString(base.DisplayName);
    }

    public class ResourcesDescriptionAttribute : DescriptionAttribute
    {
        public ResourcesDescriptionAttribute(string description) : base(description)
        {
        }

        public override string Description => Resources.ResourceManager.GetString(base.Description);
    }

    /// <summary>
    /// The editor's combo box lists these values in the same order, with the same resource texts.
    /// </summary>
    public enum PassRowMode
    {
        [ResourcesDescription("PassRows_AllRows")]
        AllRows,

        [ResourcesDescription("PassRows_SelectedRows")]
        SelectedRows,

        [ResourcesDescription("PassRows_CurrentRow")]
        CurrentRow
    }
}
