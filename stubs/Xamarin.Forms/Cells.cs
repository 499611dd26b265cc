// Stand-in for Xamarin.Forms: cells and ListView (a cell per ItemsSource item, selection, taps, pull-to-refresh).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        public View View
        {
            get => Get<View>();
            set
            {
                ReplaceLogical(View, value);
                Set(value);
            }
        }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item)
        {
            // The group argument is dropped and no Group is kept; Xamarin.Forms'
            // ItemTappedEventArgs exposes it as Group.
            Item = item;
        }

        public object Item { get; }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>));
        public IEnumerable ItemsSource { get => Get<IEnumerable>(); set => Set(value); }
        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
    }

    public class ListView : ItemsView<Cell>
    {
        readonly List<Cell> cells = new List<Cell>();

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler Refreshing;

        public IReadOnlyList<Cell> TemplatedItems => cells;
        internal override IEnumerable<Element> VisualChildren => cells;
        public bool HasUnevenRows { get => Get(false); set => Set(value); }
        public SeparatorVisibility SeparatorVisibility { get => Get(SeparatorVisibility.Default); set => Set(value); }
        public Color SeparatorColor { get => Get(Color.Default); set => Set(value); }
        public bool IsPullToRefreshEnabled { get => Get(false); set => Set(value); }
        public bool IsRefreshing { get => Get(false); set => Set(value); }
        public ICommand RefreshCommand { get => Get<ICommand>(); set => Set(value); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }

        /// <summary>
        /// Does nothing in this stub; in Xamarin.Forms it scrolls the list until the item sits at
        /// the given position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        public void NotifyRowTapped(int index, Cell cell = null)
        {
            var item = (cell ?? cells[index]).BindingContext;
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
        }

        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled || (RefreshCommand != null && !RefreshCommand.CanExecute(null)))
                return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            RefreshCommand?.Execute(null);
        }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            switch (name)
            {
                case nameof(ItemsSource):
                    if (oldValue is INotifyCollectionChanged oldList)
                        oldList.CollectionChanged -= OnCollectionChanged;
                    if (newValue is INotifyCollectionChanged newList)
                        newList.CollectionChanged += OnCollectionChanged;
                    Rebuild();
                    break;
                case nameof(ItemTemplate):
                    Rebuild();
                    break;
                case nameof(SelectedItem):
                    ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(newValue));
                    break;
            }
        }

        void Rebuild()
        {
            foreach (var cell in cells)
                RemoveLogical(cell);
            cells.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    Insert(cells.Count, item);
        }

        void Insert(int index, object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            // Without a template each item gets a ViewCell holding a Label with the item's
            // ToString text; Xamarin.Forms shows such an item in a TextCell.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cells.Insert(index, cell);
            AddLogical(cell);
            cell.BindingContext = item;
            // Every inserted row raises ItemAppearing if it is still in the list when the queued
            // action runs; Xamarin.Forms raises it only as a row comes into view on screen.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (cells.Contains(cell))
                    ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item));
            });
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Host.IsUiThread)
            {
                // Xamarin.Forms takes a bound collection's changes on the main thread, whichever thread makes them.
                Host.Run(() => OnCollectionChanged(sender, e));
                return;
            }
            // A change is applied row by row while the rows are in step with the collection; else the rows are read again, as Android's adapter does.
            var count = (sender as ICollection)?.Count;
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= cells.Count && cells.Count + e.NewItems.Count == count)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                    Insert(e.NewStartingIndex + i, e.NewItems[i]);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= cells.Count && cells.Count - e.OldItems.Count == count)
            {
                for (var i = 0; i < e.OldItems.Count; i++)
                {
                    RemoveLogical(cells[e.OldStartingIndex]);
                    cells.RemoveAt(e.OldStartingIndex);
                }
            }
            else
            {
                Rebuild();
            }
        }
    }
}
