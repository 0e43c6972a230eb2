// Stand-in for Silverlight's panels and simple elements (System.Windows.Controls): Panel with its
// children, Grid with rows and columns, StackPanel, Border, TextBlock with inlines and Image.
// Their attached layout properties are kept; nothing is measured.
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

    public class Grid : Panel
    {
        /// <summary>
        /// Only the attached properties are registered. Silverlight's static Grid.GetRow, SetRow,
        /// GetColumn and the other accessors are absent, so callers must use GetValue and SetValue.
        /// </summary>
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
        }

        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Width { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, (d, e) => ((Border)d).ChildChanged((UIElement)e.OldValue, (UIElement)e.NewValue)));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);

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

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", (d, e) => ((TextBlock)d).TextChanged()));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), null);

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

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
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

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        /// <summary>A bitmap source is fetched; failure raises ImageFailed as in the plug-in.</summary>
        void SourceChanged()
        {
            var bitmap = Source as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null) return;
            // Success is reported as null and raises nothing here. Silverlight's Image also has an
            // ImageOpened event and a Stretch property, neither of which this stub has.
            bitmap.Fetch(error =>
            {
                if (error != null)
                {
                    var failed = ImageFailed;
                    if (failed != null) failed(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this });
                }
            });
        }
    }
}
