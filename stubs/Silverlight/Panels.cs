// Stand-in for Silverlight's panels and simple elements (System.Windows.Controls): Panel with its
// children, Grid with rows and columns, StackPanel, Canvas, Border, TextBlock with inlines, Image,
// Popup, Viewbox and ScrollViewer. Their attached layout properties are kept; nothing is measured.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.AddChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.RemoveChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            owner.RemoveChild(this[index]);
            base.SetItem(index, item);
            owner.AddChild(item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old) owner.RemoveChild(item);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public bool IsItemsHost { get; internal set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class VirtualizingStackPanel : StackPanel
    {
    }

    public class WrapPanel : StackPanel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public RowDefinitionCollection RowDefinitions { get; private set; }
        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public sealed class RowDefinition : DependencyObject
    {
        public RowDefinition()
        {
            Height = new GridLength(1, GridUnitType.Star);
            MaxHeight = double.PositiveInfinity;
        }

        public GridLength Height { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        public double ActualHeight { get { return Height.IsAbsolute ? Height.Value : 0; } }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star);
            MaxWidth = double.PositiveInfinity;
        }

        public GridLength Width { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public double ActualWidth { get { return Width.IsAbsolute ? Width.Value : 0; } }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, (d, e) => ((Border)d).ChildChanged((UIElement)e.OldValue, (UIElement)e.NewValue)));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        void ChildChanged(UIElement old, UIElement now)
        {
            if (old != null) RemoveChild(old);
            if (now != null) AddChild(now);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (Child != null) yield return Child;
            }
        }
    }

    [ContentProperty("Child")]
    public class Viewbox : Border
    {
        public Stretch Stretch { get; set; }
        public StretchDirection StretchDirection { get; set; }
    }

    public enum StretchDirection
    {
        UpOnly = 0,
        DownOnly = 1,
        Both = 2
    }

    public enum TextTrimming
    {
        None = 0,
        WordEllipsis = 2
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", (d, e) => ((TextBlock)d).TextChanged()));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), null);
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), null);
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), null);
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), null);
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        bool fromInlines;

        public TextBlock()
        {
            Inlines = new InlineCollection(this);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public InlineCollection Inlines { get; private set; }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>The text follows the inlines when they change.</summary>
        internal void InlinesChanged()
        {
            fromInlines = true;
            try
            {
                Text = string.Concat(Inlines.Select(i => i.PlainText));
            }
            finally
            {
                fromInlines = false;
            }
        }

        void TextChanged()
        {
            if (fromInlines) return;
            Inlines.ResetTo(Text);
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, (d, e) => ((Image)d).SourceChanged()));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;

        /// <summary>A bitmap source is fetched; failure raises ImageFailed as in the plug-in.</summary>
        void SourceChanged()
        {
            var bitmap = Source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null) return;
            bitmap.Fetch(error =>
            {
                if (error != null)
                {
                    var failed = ImageFailed;
                    if (failed != null) failed(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this });
                }
                else
                {
                    var opened = ImageOpened;
                    if (opened != null) opened(this, new RoutedEventArgs { OriginalSource = this });
                }
            });
        }
    }

    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), null);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(VerticalScrollBarVisibilityProperty, value); }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = offset;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, (d, e) => ((Popup)d).ChildChanged((UIElement)e.OldValue, (UIElement)e.NewValue)));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, (d, e) => ((Popup)d).OpenChanged((bool)e.NewValue)));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public event EventHandler Opened;
        public event EventHandler Closed;

        void ChildChanged(UIElement old, UIElement now)
        {
            if (old != null) RemoveChild(old);
            if (now != null) AddChild(now);
        }

        void OpenChanged(bool open)
        {
            var handler = open ? Opened : Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>An open popup shows its child (a closed one hides it).</summary>
        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (Child != null) yield return Child;
            }
        }
    }
}
