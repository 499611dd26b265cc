// Stand-in for Syncfusion.XForms.Buttons: SfSegmentedControl over SfSegmentItems; choosing a segment raises SelectionChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode
    {
        Image,
        Text,
        ImageWithText
    }

    public enum SelectionIndicatorPosition
    {
        Top,
        Bottom,
        Fill,
        Border
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; } = Color.Default;
        public SelectionIndicatorPosition Position { get; set; }
    }

    public class SfSegmentItem
    {
        public string Text { get; set; }
        public string StyleId { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    public class SfSegmentedControl : View
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public double FontSize { get => Get(14.0); set => Set(value); }
        public Color Color { get => Get(Color.Default); set => Set(value); }
        public Color SelectionTextColor { get => Get(Color.Default); set => Set(value); }
        public Color DisabledTextColor { get => Get(Color.Default); set => Set(value); }
        public Color SegmentBorderColor { get => Get(Color.Default); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public Color FontColor { get => Get(Color.Default); set => Set(value); }
        public double SegmentPadding { get => Get(0.0); set => Set(value); }
        public double BorderThickness { get => Get(0.0); set => Set(value); }
        public double SegmentBorderThickness { get => Get(0.0); set => Set(value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get => Get<SelectionIndicatorSettings>(); set => Set(value); }
        public object ItemsSource { get => Get<object>(); set => Set(value); }
        public SegmentDisplayMode DisplayMode { get => Get(SegmentDisplayMode.Text); set => Set(value); }
        public int VisibleSegmentsCount { get => Get(0); set => Set(value); }

        public int SelectedIndex
        {
            get => Get(-1);
            set
            {
                if (value == SelectedIndex)
                {
                    return;
                }
                Set(value);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = value });
            }
        }
    }
}
