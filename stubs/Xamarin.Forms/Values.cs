// Stand-in for Xamarin.Forms: value types and enums (Color, Thickness, LayoutOptions, GridLength, Keyboard, ImageSource).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum FontAttributes { None, Bold, Italic }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum SeparatorVisibility { Default, None }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum MasterBehavior { Default, SplitOnLandscape, SplitOnPortrait, Popover, Split }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct Color
    {
        /// <summary>
        /// Components are stored as given here, without clamping; Xamarin.Forms clamps each of them
        /// to the range 0 to 1.
        /// </summary>
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
            IsDefault = false;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault { get; private set; }

        public static readonly Color Default = new Color(-1, -1, -1, -1) { IsDefault = true };
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);

        public static Color FromRgb(int r, int g, int b)
        {
            return FromRgba(r, g, b, 255);
        }

        public static Color FromRgba(int r, int g, int b, int a)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        /// <summary>
        /// Lengths other than 3, 4, 6 or 8 are still parsed here, with 5 or 7 digits read as RGB,
        /// whereas Xamarin.Forms returns Color.Default for them.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            return hex.Length == 8
                ? FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255)
                : FromRgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
        }

        /// <summary>
        /// Gives #AARRGGBB here, whereas Xamarin.Forms returns a bracketed list of A, R, G, B, hue,
        /// saturation and luminosity.
        /// </summary>
        public override string ToString()
        {
            return IsDefault ? "Default" : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color c && c.R == R && c.G == G && c.B == B && c.A == A;
        }

        public override int GetHashCode()
        {
            return (R, G, B, A).GetHashCode();
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize)
        {
            return new Thickness(uniformSize);
        }
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// Nothing is checked here; Xamarin.Forms throws ArgumentException for a negative or NaN
        /// value.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue)
        {
            return new GridLength(absoluteValue);
        }
    }

    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Chat { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Telephone { get; } = new Keyboard();
        public static Keyboard Text { get; } = new Keyboard();
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        /// <summary>
        /// Every string becomes a FileImageSource in this stub; Xamarin.Forms turns an absolute URI
        /// that is not a file URI into a UriImageSource instead.
        /// </summary>
        public static implicit operator ImageSource(string source)
        {
            return FromFile(source);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public static implicit operator FileImageSource(string file)
        {
            return new FileImageSource { File = file };
        }
    }
}
