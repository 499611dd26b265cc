// Stand-in for Plugin.Segmented: SegmentedControl with its options; choosing a segment raises OnSegmentSelected.
using System;
using System.Collections.Generic;
using Plugin.Segmented.Event;
using Xamarin.Forms;

namespace Plugin.Segmented.Event
{
    public class SegmentSelectEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }
}

namespace Plugin.Segmented.Control
{
    public class SegmentedControlOption : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
    }

    public class SegmentedControl : View
    {
        public event EventHandler<SegmentSelectEventArgs> OnSegmentSelected;

        public Color TintColor { get => Get(Color.Default); set => Set(value); }
        public Color SelectedTextColor { get => Get(Color.Default); set => Set(value); }
        public Color DisabledColor { get => Get(Color.Default); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public int SelectedSegment
        {
            get => Get(0);
            set
            {
                if (value == SelectedSegment)
                {
                    return;
                }
                Set(value);
                OnSegmentSelected?.Invoke(this, new SegmentSelectEventArgs { NewValue = value });
            }
        }
    }
}
