// Stand-in for Xamarin.Forms: layouts (StackLayout, Grid with attached Row/Column, ContentView, Frame, ScrollView).
using System.Collections.Generic;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms layouts as property holders with no measuring or arranging; Grid
    /// places each child through attached row, column and span values.
    /// </summary>
    public abstract class Layout : View
    {
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = CreateChildren();
        }

        internal virtual IList<T> CreateChildren()
        {
            return new ElementCollection<T>(this);
        }

        public IList<T> Children { get; }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get(StackOrientation.Vertical); set => Set(value); }
        public double Spacing { get => Get(6.0); set => Set(value); }
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
    }

    public class Grid : Layout<View>
    {
        sealed class GridChildren : ElementCollection<View>, IGridList<View>
        {
            internal GridChildren(Element owner) : base(owner)
            {
            }

            public void Add(View view, int left, int top)
            {
                Add(view, left, left + 1, top, top + 1);
            }

            /// <summary>
            /// Negative or empty ranges are stored as given in this stub, unlike Xamarin.Forms,
            /// which throws ArgumentOutOfRangeException when left or top is negative or right or
            /// bottom is not greater than its start.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                Add(view);
            }
        }

        internal override IList<View> CreateChildren()
        {
            return new GridChildren(this);
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => Get(6.0); set => Set(value); }
        public double ColumnSpacing { get => Get(6.0); set => Set(value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue("Grid.Row", 0);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetCore("Grid.Row", value, true);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetCore("Grid.Column", value, true);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetCore("Grid.RowSpan", value, true);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetCore("Grid.ColumnSpan", value, true);
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public View Content
        {
            get => Get<View>();
            set
            {
                ReplaceLogical(Content, value);
                Set(value);
            }
        }
    }

    public class Frame : ContentView
    {
        public Frame()
        {
            Padding = 20;
        }

        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public View Content
        {
            get => Get<View>();
            set
            {
                ReplaceLogical(Content, value);
                Set(value);
            }
        }

        public ScrollOrientation Orientation { get => Get(ScrollOrientation.Vertical); set => Set(value); }
    }
}
