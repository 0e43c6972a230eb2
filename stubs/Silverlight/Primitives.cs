// Stand-in for Silverlight's value types (System.Windows) and input types (System.Windows.Input).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows
{
    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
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
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are stored here without a check, so a negative width also makes IsEmpty
        /// true; Silverlight's Size constructor throws ArgumentException for a negative width or
        /// height.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return Width < 0; } }

        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored here as given, whereas Silverlight's Rect
        /// constructor throws ArgumentException for either.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        readonly TimeSpan? time;
        readonly bool forever;

        public Duration(TimeSpan timeSpan)
        {
            time = timeSpan;
            forever = false;
        }

        Duration(bool forever)
        {
            time = null;
            this.forever = forever;
        }

        public static Duration Automatic { get { return new Duration(false); } }
        public static Duration Forever { get { return new Duration(true); } }
        public bool HasTimeSpan { get { return time.HasValue; } }
        /// <summary>
        /// Automatic and Forever give TimeSpan.Zero here, where Silverlight's Duration.TimeSpan
        /// throws InvalidOperationException whenever HasTimeSpan is false.
        /// </summary>
        public TimeSpan TimeSpan { get { return time ?? TimeSpan.Zero; } }
    }

    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() { return Weight.ToString(CultureInfo.InvariantCulture); }
    }

    public static class FontWeights
    {
        static FontWeight W(int w) { return new FontWeight { Weight = w }; }
        public static FontWeight Bold { get { return W(700); } }
    }

    public sealed class TextDecorationCollection
    {
        internal string Name;
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection { Name = "Underline" };
    }
}

namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        F1 = 56, F2 = 57, F3 = 58, F4 = 59, F5 = 60, F6 = 61, F7 = 62, F8 = 63, F9 = 64, F10 = 65, F11 = 66, F12 = 67,
        NumPad0 = 68, NumPad1 = 69, NumPad2 = 70, NumPad3 = 71, NumPad4 = 72, NumPad5 = 73, NumPad6 = 74, NumPad7 = 75, NumPad8 = 76, NumPad9 = 77,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    /// <summary>The modifier keys the host holds down with the key it sends.</summary>
    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Empty here, unlike Silverlight's MouseEventArgs, which reports the pointer's position
    /// through GetPosition.
    /// </summary>
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }
}
