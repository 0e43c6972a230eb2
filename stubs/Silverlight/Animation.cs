// Stand-in for Silverlight's System.Windows.Media.Animation and System.Windows.Documents:
// a storyboard started with Begin waits out its duration on the UI thread, then holds each
// animation's final value on its target property and raises Completed (no frames in between);
// Stop drops the held values that a storyboard begun later on the same property has not taken
// over. Text runs make up a TextBlock's text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum ClockState
    {
        Active = 0,
        Filling = 1,
        Stopped = 2
    }

    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }
        public bool IsForever { get; private set; }
        /// <summary>
        /// The stub's Begin and NaturalLength never read Count, so a repeat count does not lengthen
        /// a storyboard or replay it, unlike Silverlight, which runs that many iterations before
        /// Completed.
        /// </summary>
        public double Count { get; set; }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }
    }

    public abstract class Timeline : DependencyObject
    {
        protected Timeline()
        {
            Duration = Duration.Automatic;
        }

        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>How long the timeline runs, from its begin time.</summary>
        internal virtual TimeSpan NaturalLength
        {
            get { return (BeginTime ?? TimeSpan.Zero) + (Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1)); }
        }

        /// <summary>The value an animation ends on (UnsetValue: it sets nothing).</summary>
        internal virtual object FinalValue(object current)
        {
            return DependencyProperty.UnsetValue;
        }

        internal string TargetName { get; set; }
        internal string TargetProperty { get; set; }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        readonly List<Action> undo = new List<Action>();
        DispatcherTimer timer;
        ClockState state = ClockState.Stopped;

        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        /// <summary>Where the storyboard's target names are found (the element whose resources or states hold it).</summary>
        internal FrameworkElement Scope { get; set; }

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path.Path; }

        internal override TimeSpan NaturalLength
        {
            get
            {
                if (Duration.HasTimeSpan) return (BeginTime ?? TimeSpan.Zero) + Duration.TimeSpan;
                var longest = Children.Count == 0 ? TimeSpan.Zero : Children.Max(c => c.NaturalLength);
                return (BeginTime ?? TimeSpan.Zero) + longest;
            }
        }

        public void Begin()
        {
            Stop();
            state = ClockState.Active;
            // A Forever storyboard holds its final values at once and stays Active without a
            // timer, unlike Silverlight, which keeps animating through every repetition.
            if (RepeatBehavior.IsForever)
            {
                Apply();
                return;
            }
            elapsed = TimeSpan.Zero;
            Run();
        }

        TimeSpan elapsed;
        DateTime startedAt;

        /// <summary>Runs the rest of the storyboard's time, then holds its final values.</summary>
        void Run()
        {
            startedAt = DateTime.UtcNow;
            var rest = NaturalLength - elapsed;
            timer = new DispatcherTimer { Interval = rest > TimeSpan.Zero ? rest : TimeSpan.FromMilliseconds(1) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer = null;
                Apply();
                state = ClockState.Filling;
                RaiseCompleted();
            };
            timer.Start();
        }

        /// <summary>Visual states: the final values hold at once.</summary>
        internal void BeginImmediately()
        {
            Stop();
            Apply();
            state = ClockState.Filling;
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            foreach (var u in undo) u();
            undo.Clear();
            state = ClockState.Stopped;
            paused = false;
        }

        public void Pause()
        {
            if (timer == null) return;
            timer.Stop();
            timer = null;
            elapsed += DateTime.UtcNow - startedAt;
            paused = true;
        }

        bool paused;

        public void Resume()
        {
            if (!paused) return;
            paused = false;
            Run();
        }

        public void Seek(TimeSpan offset)
        {
            if (state != ClockState.Active) return;
            elapsed = offset;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
                Run();
            }
        }

        public ClockState GetCurrentState()
        {
            return state;
        }

        void Apply()
        {
            foreach (var child in Children)
            {
                var nested = child as Storyboard;
                if (nested != null)
                {
                    nested.Scope = Scope;
                    nested.BeginImmediately();
                    undo.Add(nested.Stop);
                    continue;
                }
                DependencyObject target;
                DependencyProperty dp;
                // A target name or property path that does not resolve is skipped quietly here,
                // unlike Silverlight, whose Begin throws when it cannot resolve a storyboard's
                // target name.
                if (!Resolve(child, out target, out dp)) continue;
                var value = child.FinalValue(target.GetValue(dp));
                if (value == DependencyProperty.UnsetValue) continue;
                var held = XamlValues.ConvertTo(value, dp.PropertyType);
                target.SetAnimatedValue(dp, held);
                var t = target;
                undo.Add(() => t.ReleaseAnimatedValue(dp, held));
            }
        }

        /// <summary>Finds an animation's target object and property (a path such as (UIElement.RenderTransform).(ScaleTransform.ScaleX)).</summary>
        bool Resolve(Timeline child, out DependencyObject target, out DependencyProperty dp)
        {
            dp = null;
            target = null;
            var name = child.TargetName ?? TargetName;
            if (name != null && Scope != null) target = (FrameworkElement.FindNameFrom(Scope, name) ?? FindByName(Scope, name)) as DependencyObject;
            var path = child.TargetProperty ?? TargetProperty;
            if (target == null || path == null) return false;
            var steps = path.Replace("(", "").Replace(")", "").Split('.');
            // steps alternate type and property names when written with owners: keep the property names
            var names = new List<string>();
            for (int i = 0; i < steps.Length; i++)
            {
                var s = steps[i];
                if (s.Contains("[")) s = s.Substring(0, s.IndexOf('['));
                bool ownerName = i + 1 < steps.Length && path.Contains("(" + steps[i] + "." + steps[i + 1] + ")");
                if (!ownerName) names.Add(s);
            }
            for (int i = 0; i < names.Count; i++)
            {
                var found = DependencyProperty.Find(target.GetType(), names[i]);
                if (found == null) return false;
                if (i == names.Count - 1)
                {
                    dp = found;
                    return true;
                }
                var next = target.GetValue(found);
                target = next as DependencyObject;
                if (target == null) return false;
            }
            return false;
        }

        static object FindByName(FrameworkElement scope, string name)
        {
            foreach (var d in Silverlight.Hosting.Screen.Descendants(scope))
                if (d.Name == name) return d;
            return null;
        }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override object FinalValue(object current)
        {
            if (To.HasValue) return To.Value;
            if (By.HasValue) return (From ?? Convert.ToDouble(current)) + By.Value;
            // With only From set the stub ends on From, unlike Silverlight, which animates from
            // From back to the property's base value and so ends on that.
            return From.HasValue ? (object)From.Value : DependencyProperty.UnsetValue;
        }
    }

    public abstract class KeyFrameAnimation<TFrame> : Timeline where TFrame : KeyFrameBase
    {
        protected KeyFrameAnimation()
        {
            KeyFrames = new List<TFrame>();
        }

        public List<TFrame> KeyFrames { get; private set; }

        internal override TimeSpan NaturalLength
        {
            get
            {
                if (Duration.HasTimeSpan || KeyFrames.Count == 0) return base.NaturalLength;
                return (BeginTime ?? TimeSpan.Zero) + KeyFrames.Max(k => k.KeyTime.TimeSpan);
            }
        }

        internal override object FinalValue(object current)
        {
            var last = KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            return last == null ? DependencyProperty.UnsetValue : last.BoxedValue;
        }
    }

    public abstract class KeyFrameBase : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        internal abstract object BoxedValue { get; }
    }

    public abstract class ObjectKeyFrame : KeyFrameBase
    {
        public object Value { get; set; }
        internal override object BoxedValue { get { return Value; } }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : KeyFrameAnimation<ObjectKeyFrame> { }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public FontWeight FontWeight { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public abstract class Inline : TextElement
    {
        internal abstract string PlainText { get; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                if (Owner != null) Owner.InlinesChanged();
            }
        }

        internal TextBlock Owner { get; set; }

        internal override string PlainText
        {
            get { return text; }
        }
    }

    public sealed class InlineCollection : System.Collections.ObjectModel.Collection<Inline>
    {
        readonly TextBlock owner;
        bool resetting;

        internal InlineCollection(TextBlock owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            if (item is Run) ((Run)item).Owner = owner;
            if (!resetting) owner.InlinesChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (!resetting) owner.InlinesChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (!resetting) owner.InlinesChanged();
        }

        /// <summary>Setting a TextBlock's Text leaves one run holding it.</summary>
        internal void ResetTo(string text)
        {
            resetting = true;
            try
            {
                Clear();
                if (!string.IsNullOrEmpty(text)) Add(new Run { Text = text });
            }
            finally
            {
                resetting = false;
            }
        }
    }
}
