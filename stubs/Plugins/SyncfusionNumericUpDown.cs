// Stand-in for Syncfusion.SfNumericUpDown.XForms: SfNumericUpDown keeping its value and raising ValueChanged and FocusChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum ParsingMode
    {
        Double,
        Decimal
    }

    public enum SpinButtonAlignment
    {
        Right,
        Left,
        Both
    }

    public enum ValueChangeMode
    {
        OnKeyFocus,
        OnLostFocus
    }

    public class ValueEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class FocusEventArgs : EventArgs
    {
        public bool HasFocus { get; set; }
    }

    public class SfNumericUpDown : View
    {
        public event EventHandler<ValueEventArgs> ValueChanged;
        public event EventHandler<FocusEventArgs> FocusChanged;

        public double Minimum { get => Get(double.MinValue); set => Set(value); }
        public bool AutoReverse { get => Get(false); set => Set(value); }
        public ParsingMode ParsingMode { get => Get(ParsingMode.Double); set => Set(value); }
        public string Watermark { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public SpinButtonAlignment SpinButtonAlignment { get => Get(SpinButtonAlignment.Right); set => Set(value); }
        public TextAlignment TextAlignment { get => Get(TextAlignment.End); set => Set(value); }
        public bool AllowNull { get => Get(false); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public int MaximumDecimalDigits { get => Get(2); set => Set(value); }
        public double StepValue { get => Get(1.0); set => Set(value); }
        public ValueChangeMode ValueChangeMode { get => Get(ValueChangeMode.OnKeyFocus); set => Set(value); }

        public object Value
        {
            get => Get<object>();
            set
            {
                if (Equals(value, Value))
                {
                    return;
                }
                // Value is stored as given, with no check against Minimum; Syncfusion's control
                // keeps its value at or above Minimum.
                Set(value);
                ValueChanged?.Invoke(this, new ValueEventArgs { Value = value });
            }
        }

        public void SendFocusChanged(bool hasFocus)
        {
            if (hasFocus)
            {
                Focus();
            }
            else
            {
                Unfocus();
            }
            FocusChanged?.Invoke(this, new FocusEventArgs { HasFocus = hasFocus });
        }
    }
}
