/*
 * A WPF editor for the command, backed by a view model that holds one editable row per
 * source/target pair. When the builder assigns Command, the setter copies the row mode and
 * rebuilds the rows. It keeps one blank row at the end so the user can type a new pair. Each read
 * of Command builds a new command from the current rows and drops the blank ones. Changes flow
 * upward from CellViewModel.Value through the row's ItemChanged to the editor view model, which
 * may add a blank row and raises ItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Forguncy.Commands;
using PassListviewDataCommand.Properties;

namespace PassListviewDataCommand
{
    /// <summary>
    /// Interaction logic for PassValueItemsEditor.xaml
    /// </summary>
    public partial class PassValueItemsEditor : UserControl, ICommandEditor, ICommandEditorHasScrollBar
    {
        private PassValueItemsEditorViewModel _viewModel;
        
        public PassValueItemsEditor(IBuilderCommandContext context)
        {
            this.InitializeComponent();
            // The view model exists before the builder assigns Command, which it does through the
            // property below.
            _viewModel = new PassValueItemsEditorViewModel();
            this.grid.DataContext = _viewModel;
        }

        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.AddNewItem(selectNewItem: true);
        }

        private void DeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.DeleteSelectedItem();
        }

        /// <summary>
        /// Focus entering any control inside a row, such as a cell picker, selects that row, so the
        /// Delete button acts on the row being edited.
        /// </summary>
        private void OnListviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var listViewItem = GetListViewItem(e.OriginalSource as Visual);
            if (listViewItem != null)
            {
                listViewItem.IsSelected = true;
            }
        }

        private ListViewItem GetListViewItem(DependencyObject control)
        {
            while (control != null && !(control is ListViewItem))
            {
                control = GetParent(control);
            }

            return control as ListViewItem;
        }
        
        private DependencyObject GetParent(DependencyObject element)
        {
            // Tries the visual parent first and falls back to the logical parent for non-visual
            // elements or when no visual parent exists, so the walk up to the ListViewItem does
            // not stop early.
            DependencyObject parent = null;
            if (element is Visual)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }

            return parent;
        }
        
        #region ICommandEditor

        public Command Command
        {
            // Each read hands back a freshly built command rather than the one that was assigned.
            get { return _viewModel.Command; }
            set { _viewModel.Command = value as PassListviewDataCommand; }
        }

        public bool Validate()
        {
            // Always accepts the edit; the design-time error checks are carried out by the
            // command's CheckCommandErrors.
            return true;
        }

        #endregion
    }
    
    /// <summary>
    /// Pairs the shown text with the value a combo box selects.
    /// </summary>
    public class ComboItem
    {
        public ComboItem(string text, object value)
        {
            Text = text;
            Value = value;
        }
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class PassValueItemsEditorViewModel : ViewModelBase
    {
        private ObservableCollection<PassValueItemViewModel> _items;
        private PassValueItemViewModel _selectedItem;
        
        /// <summary>
        /// A new list is built on every read, in enum order.
        /// </summary>
        public List<ComboItem> PassRowModes => new List<ComboItem>
        {
            new ComboItem(Resources.PassRows_AllRows, PassRowMode.AllRows),
            new ComboItem(Resources.PassRows_SelectedRows, PassRowMode.SelectedRows),
            new ComboItem(Resources.PassRows_CurrentRow, PassRowMode.CurrentRow)
        };

        /// <summary>
        /// Two-way binding writes here without raising a notification; the Command setter raises it
        /// by hand.
        /// </summary>
        public PassRowMode SelectedPassRowMode { get; set; }

        public PassListviewDataCommand Command
        {
            get
            {
                // Rows whose source and target are both null are dropped, including the trailing
                // blank row. For example, three rows with the last one blank give two items, and a
                // row holding only a source is kept with a null TargetCell.
                return new PassListviewDataCommand
                {
                    PassRowMode = this.SelectedPassRowMode,
                    PassValueItems = this.Items.Where(i => !i.IsEmpty()).Select(i =>
                        new PassValueItem
                        {
                            SourceCell = i.Source?.Value,
                            TargetCell = i.Target?.Value
                        }).ToList()
                };
            }
            set
            {
                this.SelectedPassRowMode = value.PassRowMode;
                // SelectedPassRowMode has no notifying setter, so the ComboBox is told here.
                OnPropertyChanged("SelectedPassRowMode");
                // Clearing raises CollectionChanged and so ItemsChanged.
                this.Items.Clear();
                if (value.PassValueItems != null)
                {
                    foreach (var item in value.PassValueItems)
                    {
                        this.AddNewItem(item.SourceCell, item.TargetCell);
                    }
                }

                // Appends the trailing blank row when the loaded list is empty or its last row has
                // data, so Items[0] below always exists.
                if (this.NeedAddNewItem())
                {
                    AddNewItem();
                }
                this.SelectedItem = this.Items[0];
            }
        }
            
        public ObservableCollection<PassValueItemViewModel> Items
        {
            get
            {
                // Created lazily. Every add, remove or clear on the collection raises ItemsChanged
                // through this handler.
                if (_items == null)
                {
                    _items = new ObservableCollection<PassValueItemViewModel>();
                    _items.CollectionChanged += (sender, e) => OnItemsChanged();
                }
                return _items;
            }
        }
            
        public PassValueItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged();
                    // The delete button's enabled state depends on the selection, so it is
                    // re-announced with it.
                    OnPropertyChanged("IsDeleteButtonEnable");
                }
            }
        }

        public bool IsDeleteButtonEnable => SelectedItem != null;

        public void AddNewItem(object source = null, object target = null, bool selectNewItem = false)
        {
            var newItem = new PassValueItemViewModel(source, target);
            // Subscribes before adding, so edits to the new row can grow the list.
            newItem.ItemChanged += Item_ItemChanged;
            
            Items.Add(newItem);

            if (selectNewItem)
            {
                SelectedItem = newItem;
            }
        }

        /// <summary>
        /// Fires on any value edit in any row. When the edit fills the last row, a new blank row is
        /// appended. ItemsChanged can then fire twice: once from the add and once here.
        /// </summary>
        private void Item_ItemChanged(object sender, EventArgs e)
        {
            if (NeedAddNewItem())
            {
                AddNewItem();
            }
            OnItemsChanged();
        }

        private bool NeedAddNewItem()
        {
            // True when there are no rows, or the last row has a source or target set.
            return Items.Count == 0 || !Items.Last().IsEmpty();
        }

        /// <summary>
        /// Keeps the selection at the same position after removal, clamped to the new last row.
        /// With three rows, deleting index 2 leaves two rows and selects index 1. Deleting the only
        /// row adds a fresh blank row and selects it.
        /// </summary>
        public void DeleteSelectedItem()
        {
            if (SelectedItem == null)
            {
                return;
            }
            
            var index = this.Items.IndexOf(SelectedItem);
            // Unsubscribes so the removed row's later changes no longer affect this list.
            SelectedItem.ItemChanged -= Item_ItemChanged;
            this.Items.Remove(SelectedItem);

            if (Items.Count == 0)
            {
                this.AddNewItem(selectNewItem: true);
                return;
            }

            // Clamps the index into 0..Count-1; Count is at least 1 here because the empty case
            // returned above.
            index = Math.Max(0, index);
            index = Math.Min(Items.Count - 1, index);
            this.SelectedItem = Items[index];
        }

        public event EventHandler ItemsChanged;

        private void OnItemsChanged()
        {
            this.ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PassValueItemViewModel : ViewModelBase
    {
        private CellViewModel _source;
        private CellViewModel _target;

        public PassValueItemViewModel(object source, object target)
        {
            // Only the target editor shows the sheet name; both halves report changes through the
            // same handler.
            this.Source = new CellViewModel(source, false);
            this.Target = new CellViewModel(target, true);
            this.Source.PropertyChanged += OnValueChanged;
            this.Target.PropertyChanged += OnValueChanged;
        }

        public event EventHandler ItemChanged;

        private void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes are forwarded; other property notifications from the cell are
            // ignored.
            if (e.PropertyName == "Value")
            {
                this.ItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CellViewModel Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public CellViewModel Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEmpty()
        {
            // A row counts as empty only when both halves are null; a row with one half set is
            // kept.
            return this.Source?.Value == null && this.Target?.Value == null;
        }
    }

    public class CellViewModel : ViewModelBase
    {
        private object _value;

        public CellViewModel(object value, bool showSheetName)
        {
            // Set before anyone subscribes, so the constructor raises no notification that
            // matters.
            Value = value;
            EditorSetting = new EditorSettingMock {ShowSheetName = showSheetName};
        }
        
        public object Value
        {
            get { return _value; }
            set
            {
                // Compares by reference, because both sides are typed object; two separately boxed
                // equal values count as a change.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged();
                }
            }
        }

        public EditorSettingMock EditorSetting { get; private set; }
    }

    /// <summary>
    /// Carries the ShowSheetName flag that each CellViewModel sets for its cell editor.
    /// </summary>
    public class EditorSettingMock
    {
        public bool ShowSheetName { get; set; }
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
