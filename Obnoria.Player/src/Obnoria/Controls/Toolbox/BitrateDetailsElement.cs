/*
 * A templated control that shows the current and maximum bitrate, the ISP name, a measured bitrate
 * and CPU and framerate readings, and switches visual states as those values change.
 * OnApplyTemplate looks up the named template parts, binds their text and items to the control's
 * own dependency properties, and hooks the button clicks. Any change to a property registered with
 * OnPropertyChanged reruns UpdateDependencies and UpdateVisualState. Mouse enter and leave expand
 * or collapse the panel and start or stop a one-second timer that polls CPU load from an Analytics
 * object. For a non-smooth stream, the selected list entry and the first entry supply the bitrate
 * and maximum that pick the percentage state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obnoria.CommonResources;
using Obnoria.Model;
using System.Windows.Threading;
using System.ComponentModel;

namespace Obnoria.Controls.Toolbox
{
    /// <summary>
    /// Represents a control that displays the bitrate.
    /// </summary>
    [TemplatePart(Name = ElementName.TxtMaxBitrate, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.TxtBitrateValue, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.TxtIspName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.BtnChange, Type = typeof(Button))]
    [TemplatePart(Name = ElementName.BitrateList, Type = typeof(ListBox))]
    [TemplatePart(Name = ElementName.SmoothExplanation, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.TxtMeasuredBitrate, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.BtnRemeasure, Type = typeof(Button))]
    [TemplatePart(Name = ElementName.BtnConfirmRemeasure, Type = typeof(Button))]
    [TemplatePart(Name = ElementName.TxtCpu, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.TxtCpuTotal, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementName.TxtFps, Type = typeof(TextBlock))]

    [TemplateVisualState(Name = VisualStateName.BitratePercentage0, GroupName = "BitrateStates")]
    [TemplateVisualState(Name = VisualStateName.BitratePercentage20, GroupName = "BitrateStates")]
    [TemplateVisualState(Name = VisualStateName.BitratePercentage40, GroupName = "BitrateStates")]
    [TemplateVisualState(Name = VisualStateName.BitratePercentage60, GroupName = "BitrateStates")]
    [TemplateVisualState(Name = VisualStateName.BitratePercentage80, GroupName = "BitrateStates")]
    [TemplateVisualState(Name = VisualStateName.BitratePercentageHD, GroupName = "BitrateStates")]

    [TemplateVisualState(Name = VisualStateName.BitrateExpanded, GroupName = "BitrateExpandedStates")]
    [TemplateVisualState(Name = VisualStateName.BitrateCollapsed, GroupName = "BitrateExpandedStates")]
    [TemplateVisualState(Name = VisualStateName.ChangeBitrateExpanded, GroupName = "BitrateExpandedStates")]
    [TemplateVisualState(Name = VisualStateName.RemeasureExpanded, GroupName = "BitrateExpandedStates")]
    [TemplateVisualState(Name = VisualStateName.Smooth, GroupName = "StreamTypeStates")]
    [TemplateVisualState(Name = VisualStateName.Traditional, GroupName = "StreamTypeStates")]
    [Description("Represents a control that displays the bitrate.")]
    public class BitrateDetailsElement : Control
    {
        #region Fields (14) 

        // Raised only by the confirm-remeasure button, with this control as sender and empty
        // EventArgs, just before the panel collapses.
        public event EventHandler RetestBitrateRequested;
        #region ElementName (12)

        // These names must match the x:Name values in the control template. GetTemplateChildren
        // looks each one up, and a part that is missing or of another type comes back null, so its
        // binding or click handler is skipped.
        private static class ElementName
        {
            #region Fields (12) 

            public const string TxtMaxBitrate = "TxtMaxBitrate";
            public const string TxtBitrateValue = "TxtBitrateValue";
            public const string TxtIspName = "TxtIspName";
            public const string TxtMeasuredBitrate = "TxtMeasuredBitrate";
            public const string BtnChange = "BtnChange";
            public const string BitrateList = "BitrateList";
            public const string SmoothExplanation = "SmoothExplanation";
            public const string BtnRemeasure = "BtnRemeasure";
            public const string BtnConfirmRemeasure = "BtnConfirmRemeasure";
            public const string TxtCpu = "TxtCpu";
            public const string TxtCpuTotal = "TxtCpuTotal";
            public const string TxtFps = "TxtFps";

            #endregion Fields 
        }

        #endregion ElementName 

        #region VisualStateName (12)

        // These states fall into three groups. UpdateVisualState picks the percentage states, the
        // mouse and button handlers pick the expanded states, and UpdateDependencies picks the
        // stream-type states.
        private static class VisualStateName
        {
            #region Fields (12) 

            public const string BitratePercentage0 = "BitratePercentage0";
            public const string BitratePercentage20 = "BitratePercentage20";
            public const string BitratePercentage40 = "BitratePercentage40";
            public const string BitratePercentage60 = "BitratePercentage60";
            public const string BitratePercentage80= "BitratePercentage80";
            public const string BitratePercentageHD = "BitratePercentageHD";
            public const string BitrateExpanded = "BitrateExpanded";
            public const string BitrateCollapsed = "BitrateCollapsed";
            public const string ChangeBitrateExpanded = "ChangeBitrateExpanded";
            public const string RemeasureExpanded = "RemeasureExpanded";
            public const string Smooth = "Smooth";
            public const string Traditional = "Traditional";

            #endregion Fields 
        }
        #endregion VisualStateName 
        // Template parts stay null until OnApplyTemplate runs, and stay null afterwards if the
        // template lacks the part.
        private TextBlock txtMaxBitrate;
        private TextBlock txtBitrateValue;
        private TextBlock txtIspName;
        private Button btnChange;
        private Button btnRemeasure;
        private Button btnConfirmRemeasure;
    
        private ListBox bitrateList;
        private TextBlock smoothExplanation;
        private TextBlock measuredBitrate;
        private TextBlock txtCpu;
        private TextBlock txtCpuTotal;
        private TextBlock txtFps;
        // Created only outside design mode. It is started on mouse enter when analytics exist and
        // stopped on mouse leave, so CPU polling runs only while the panel is expanded.
        private DispatcherTimer cpuStatusTimer;
        // Stays null in design mode or if the Analytics constructor throws. Every reader checks
        // for null first, which turns the CPU readings off.
        private Analytics systemAnalytics;


        // Read as an ordered list in which index 0 is taken as the maximum. The change callback
        // fires only when the list reference is replaced, so adding to the existing list does not
        // recompute the state.
        public static readonly DependencyProperty BitratesProperty =
        DependencyProperty.Register("Bitrates", typeof(List<VideoBitrate>), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        // Shown as text in TxtMeasuredBitrate through a one-way binding.
        public static readonly DependencyProperty MeasuredBitrateProperty =
        DependencyProperty.Register("MeasuredBitrate", typeof(int), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));



        // May be set from outside. For a non-smooth stream with a valid selection,
        // UpdateVisualState overwrites it from the list. That write re-enters OnPropertyChanged,
        // and the recursion stops because the second pass writes an equal value, which raises no
        // further change callback.
        public static readonly DependencyProperty BitrateValueProperty =
        DependencyProperty.Register("BitrateValue", typeof(ulong), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty MaximumBitrateProperty =
        DependencyProperty.Register("MaximumBitrate", typeof(ulong), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        // A value of 0 means there is no HD threshold. When nonzero and BitrateValue reaches it,
        // the HD state wins over every percentage state.
        public static readonly DependencyProperty HighDefinitionBitrateProperty =
        DependencyProperty.Register("HighDefinitionBitrate", typeof(ulong), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty IspNameProperty =
        DependencyProperty.Register("IspName", typeof(string), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        // True selects the Smooth state and keeps BitrateValue and MaximumBitrate as set from
        // outside. False selects Traditional and derives both from Bitrates.
        public static readonly DependencyProperty IsSmoothProperty =
        DependencyProperty.Register("IsSmooth", typeof(bool), typeof(BitrateDetailsElement),
            new PropertyMetadata(OnPropertyChanged));

        // A value of -1 means no selection. It is bound two-way to the ListBox SelectedIndex, so a
        // user pick writes back here, fires OnPropertyChanged and recomputes the bitrate state.
        public static readonly DependencyProperty UserSelectedBitrateIndexProperty =
        DependencyProperty.Register(
           "UserSelectedBitrateIndex",
           typeof(int),
           typeof(BitrateDetailsElement),
           new PropertyMetadata(OnPropertyChanged));

        // This and the next two readings have no change callback, so updating them refreshes only
        // their bound text and never the visual state.
        public static DependencyProperty ProcessCpuUsageProperty = DependencyProperty.Register(
            "ProcessCpuUsage",
            typeof(double),
            typeof(BitrateDetailsElement),
            new PropertyMetadata((double)0));
        public static DependencyProperty TotalCpuUsageProperty = DependencyProperty.Register(
            "TotalCpuUsage",
            typeof(double),
            typeof(BitrateDetailsElement),
            new PropertyMetadata((double)0));

        public static DependencyProperty RenderedFramerateProperty = DependencyProperty.Register(
            "RenderedFramerate",
            typeof(double),
            typeof(BitrateDetailsElement),
            new PropertyMetadata((double)0));

        // Has no change callback and is not bound anywhere in this control.
        public static DependencyProperty CommonResourceProperty = DependencyProperty.Register(
           "CommonResource",
           typeof(ResourceWrapper),
           typeof(BitrateDetailsElement),
           new PropertyMetadata(null));


       #endregion Fields 

        #region Constructors (1) 

        // The property sets here already run OnPropertyChanged before any template is applied,
        // which is why OnApplyTemplate repeats both updates.
        public BitrateDetailsElement()
        {
            // Makes the control take its default style and template from the entry keyed by this
            // type.
            DefaultStyleKey = typeof(BitrateDetailsElement);

            // A single placeholder entry with bitrate 600, so the list is not empty before real
            // bitrates are assigned.
            VideoBitrate videoBitrate = new VideoBitrate()
            {
                Bitrate = 600,
                Name = "Laster..",
                Color = new SolidColorBrush(Color.FromArgb(255, 212, 74, 37))
            };
            List<VideoBitrate> list = new List<VideoBitrate>();
            list.Add(videoBitrate);
            Bitrates = list;
            // Starts with no selection, so UpdateVisualState leaves BitrateValue and
            // MaximumBitrate alone until an index in range is chosen.
            UserSelectedBitrateIndex = -1;

            // In the designer neither the timer nor the analytics object is created.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                cpuStatusTimer = new DispatcherTimer();
                cpuStatusTimer.Interval = TimeSpan.FromSeconds(1);
                cpuStatusTimer.Tick += new EventHandler(cpuStatusTimer_Tick);

                try
                {
                    // Construction can throw. The catch logs the failure and leaves
                    // systemAnalytics null, which turns off the CPU readings without failing the
                    // control.
                    systemAnalytics = new Analytics();
                }
                catch (Exception)
                {
                    Microsoft.SilverlightMediaFramework.Logging.Logger.Log(new Microsoft.SilverlightMediaFramework.Logging.DebugLog
                    {
                        Message = "Performance counter in Windows is blowing up Analytics",
                        Sender = this
                    });
                }
            }
        }

        // Runs once a second while the pointer is over the control and copies both load averages,
        // rounded to whole numbers, into the bound properties. Math.Round rounds halves to even,
        // so 12.5 shows as 12 and 13.5 as 14.
        void cpuStatusTimer_Tick(object sender, EventArgs e)
        {
            if (systemAnalytics != null)
            {
                ProcessCpuUsage = Math.Round(systemAnalytics.AverageProcessLoad);
                TotalCpuUsage = Math.Round(systemAnalytics.AverageProcessorLoad);
            }
        }
        #endregion Constructors 

        #region Properties (14) 

        [Category("Common Properties")]
        [Description("List of available bitrates for non smooth streaming")]
        public List<VideoBitrate> Bitrates
        {
            // Returns null only if null is assigned, because the constructor seeds a one-entry
            // list.
            get { return (List<VideoBitrate>)GetValue(BitratesProperty); }
            set { SetValue(BitratesProperty, value); }
        }

        [Category("Common Properties")]
        [Description("Measured bitrate")]
        public int MeasuredBitrate
        {
            get { return (int)GetValue(MeasuredBitrateProperty); }
            set { SetValue(MeasuredBitrateProperty, value); }
        }

        [Description("Bitrate value.")]
        [Category("Common Properties")]
        public ulong BitrateValue
        {
            get { return (ulong)GetValue(BitrateValueProperty); }
            set { SetValue(BitrateValueProperty, value); }
        }

        [Description("Maximum bitrate value.")]
        [Category("Common Properties")]
        public ulong MaximumBitrate
        {
            get { return (ulong)GetValue(MaximumBitrateProperty); }
            set { SetValue(MaximumBitrateProperty, value); }
        }

        [Description("High definition bitrate value.")]
        [Category("Common Properties")]
        public ulong HighDefinitionBitrate
        {
            get { return (ulong)GetValue(HighDefinitionBitrateProperty); }
            set { SetValue(HighDefinitionBitrateProperty, value); }
        }

        [Category("Common Properties")]
        [Description("Name of the user's internet service provider")]
        public string IspName
        {
            get { return (string)GetValue(IspNameProperty); }
            set { SetValue(IspNameProperty, value); }
        }

        [Category("Common Properties")]
        [Description("True if current video stream is smoothstream, false otherwise")]
        public bool IsSmooth
        {
            get { return (bool)GetValue(IsSmoothProperty); }
            set { SetValue(IsSmoothProperty, value); }
        }

        public int UserSelectedBitrateIndex
        {
            // Kept in step with the ListBox SelectedIndex through the two-way binding set up in
            // InitializeTemplateChildren.
            get { return (int)GetValue(UserSelectedBitrateIndexProperty); }
            set { SetValue(UserSelectedBitrateIndexProperty, value); }
        }

        public double ProcessCpuUsage
        {
            get { return (double)GetValue(ProcessCpuUsageProperty); }
            set { SetValue(ProcessCpuUsageProperty, value); }
        }
        public double TotalCpuUsage
        {
            get { return (double)GetValue(TotalCpuUsageProperty); }
            set { SetValue(TotalCpuUsageProperty, value); }
        }

        public double RenderedFramerate
        {
            get { return (double)GetValue(RenderedFramerateProperty); }
            set { SetValue(RenderedFramerateProperty, value); }
        }

        public ResourceWrapper CommonResource
        {
            get { return (ResourceWrapper)GetValue(CommonResourceProperty); }
            set { SetValue(CommonResourceProperty, value); }
        }


        #endregion Properties 

        #region Methods (7) 

        // Protected Methods (2) 
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Expands the panel, then reapplies the bitrate state so it reflects the latest
            // values.
            VisualStateManager.GoToState(this, VisualStateName.BitrateExpanded, true);
            UpdateVisualState();

            if (systemAnalytics != null)
            {
                // Reads the loads right away as well as starting the timer, so the expanded panel
                // does not show old numbers for the first second.
                cpuStatusTimer.Start();
                ProcessCpuUsage = Math.Round(systemAnalytics.AverageProcessLoad);
                TotalCpuUsage = Math.Round(systemAnalytics.AverageProcessorLoad);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Collapsing here also closes the change and remeasure sub-panels, because they share
            // the BitrateExpandedStates group.
            VisualStateManager.GoToState(this, VisualStateName.BitrateCollapsed, true);
            UpdateVisualState();
            // Stops polling once the panel is collapsed.
            cpuStatusTimer.Stop();
        }

        // Shared by eight properties, so any of them changing refreshes both the stream-type state
        // and the bitrate state.
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BitrateDetailsElement target = d as BitrateDetailsElement;
            target.UpdateDependencies();
            target.UpdateVisualState();
        }

        #region UI 

        // Binds each template part that was found to a property of this control, using the control
        // itself as the binding source. Every binding is one-way except the selected index. Must
        // run after GetTemplateChildren has filled the fields.
        private void InitializeTemplateChildren()
        {
            if (txtBitrateValue != null)
            {
                var bitrateValueBinding = new Binding("BitrateValue");
                bitrateValueBinding.Source = this;
                bitrateValueBinding.Mode = BindingMode.OneWay;
                // The binding turns the ulong into display text.
                txtBitrateValue.SetBinding(TextBlock.TextProperty, bitrateValueBinding);
            }

            if (txtMaxBitrate != null)
            {
                var maxBitrateBinding = new Binding("MaximumBitrate");
                maxBitrateBinding.Source = this;
                maxBitrateBinding.Mode = BindingMode.OneWay;
                txtMaxBitrate.SetBinding(TextBlock.TextProperty, maxBitrateBinding);
            }

            if (txtIspName != null)
            {
                var ispNameBinding = new Binding("IspName");
                ispNameBinding.Source = this;
                ispNameBinding.Mode = BindingMode.OneWay;
                txtIspName.SetBinding(TextBlock.TextProperty, ispNameBinding);
            }

            if (btnChange != null)
            {
                btnChange.Click += new RoutedEventHandler(btnChange_Click);
            }

            if (bitrateList != null)
            {
                var bitratesBinding = new Binding("Bitrates");
                bitratesBinding.Source = this;
                bitratesBinding.Mode = BindingMode.OneWay;
                // The ListBox shows the same list instance held in Bitrates.
                bitrateList.SetBinding(ListBox.ItemsSourceProperty, bitratesBinding);

                var selectedBitrateIndexBinding = new Binding("UserSelectedBitrateIndex");
                selectedBitrateIndexBinding.Source = this;
                selectedBitrateIndexBinding.Mode = BindingMode.TwoWay;
                // Two-way, so a pick in the list sets UserSelectedBitrateIndex, and setting the
                // property from code moves the list selection.
                bitrateList.SetBinding(ListBox.SelectedIndexProperty, selectedBitrateIndexBinding);

                // Collapses the panel after a pick.
                bitrateList.SelectionChanged += new SelectionChangedEventHandler(bitrateList_SelectionChanged);
            }

            if (measuredBitrate != null)
            {
                var measuredBitrateBinding = new Binding("MeasuredBitrate");
                measuredBitrateBinding.Source = this;
                measuredBitrateBinding.Mode = BindingMode.OneWay;
                measuredBitrate.SetBinding(TextBlock.TextProperty, measuredBitrateBinding);
            }

            if (btnRemeasure != null)
            {
                btnRemeasure.Click += new RoutedEventHandler(btnRemeasure_Click);
            }

            if (btnConfirmRemeasure != null)
            {
                btnConfirmRemeasure.Click += new RoutedEventHandler(btnConfirmRemeasure_Click);
            }

            if (txtCpu != null)
            {
                var cpuBinding = new Binding("ProcessCpuUsage");
                cpuBinding.Source = this;
                cpuBinding.Mode = BindingMode.OneWay;
                txtCpu.SetBinding(TextBlock.TextProperty, cpuBinding);
            }
            if (txtCpuTotal != null)
            {
                var cpuTotalBinding = new Binding("TotalCpuUsage");
                cpuTotalBinding.Source = this;
                cpuTotalBinding.Mode = BindingMode.OneWay;
                txtCpuTotal.SetBinding(TextBlock.TextProperty, cpuTotalBinding);
            }
            if (txtFps != null)
            {
                var renderedFramerateBinding = new Binding("RenderedFramerate");
                renderedFramerateBinding.Source = this;
                renderedFramerateBinding.Mode = BindingMode.OneWay;
                txtFps.SetBinding(TextBlock.TextProperty, renderedFramerateBinding);
            }

        }

        // Closes the change-bitrate panel by moving the expanded group back to collapsed. The
        // bitrate itself is updated through the selected-index binding, not here.
        void bitrateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VisualStateManager.GoToState(this, VisualStateName.BitrateCollapsed, true);
        }

        // Handlers are raised before the panel collapses.
        void btnConfirmRemeasure_Click(object sender, RoutedEventArgs e)
        {
            if (RetestBitrateRequested != null)
            {
                RetestBitrateRequested(this, new EventArgs());
            }
            VisualStateManager.GoToState(this, VisualStateName.BitrateCollapsed, true);
        }

        // Opens the confirmation step. The retest is requested only from btnConfirmRemeasure.
        void btnRemeasure_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, VisualStateName.RemeasureExpanded, true);
        }

        // Opens the list of bitrates to choose from.
        void btnChange_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, VisualStateName.ChangeBitrateExpanded, true);
        }

        // The order matters. Parts must be found before they can be bound, and the states are
        // pushed last because earlier property changes ran when there was no template to show
        // them.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            GetTemplateChildren();
            InitializeTemplateChildren();
            UpdateDependencies();
            UpdateVisualState();
        }
        #endregion UI 
        // A cast with 'as' gives null for a part that is missing or of another type, and the code
        // that follows skips null parts.
        private void GetTemplateChildren()
        {
            txtBitrateValue = GetTemplateChild(ElementName.TxtBitrateValue) as TextBlock;
            txtMaxBitrate = GetTemplateChild(ElementName.TxtMaxBitrate) as TextBlock;
            txtIspName = GetTemplateChild(ElementName.TxtIspName) as TextBlock;

            btnChange = GetTemplateChild(ElementName.BtnChange) as Button;

            bitrateList = GetTemplateChild(ElementName.BitrateList) as ListBox;

            smoothExplanation = GetTemplateChild(ElementName.SmoothExplanation) as TextBlock;

            measuredBitrate = GetTemplateChild(ElementName.TxtMeasuredBitrate) as TextBlock;

            btnRemeasure = GetTemplateChild(ElementName.BtnRemeasure) as Button;
            btnConfirmRemeasure = GetTemplateChild(ElementName.BtnConfirmRemeasure) as Button;

            txtCpu = GetTemplateChild(ElementName.TxtCpu) as TextBlock;
            txtCpuTotal = GetTemplateChild(ElementName.TxtCpuTotal) as TextBlock;
            txtFps = GetTemplateChild(ElementName.TxtFps) as TextBlock;
        }

        // Derives the bitrate and maximum when the stream is not smooth, then picks a percentage
        // state. The state name is the lower bound of its band. For Bitrates of 3000, 1500 and 600
        // with index 2, BitrateValue is 600 and MaximumBitrate is 3000, so 600/3000 is 0.20. That
        // is not below .20 but is below .40, giving BitratePercentage20. With
        // HighDefinitionBitrate at 2500 and index 0, 3000 is at least 2500, giving
        // BitratePercentageHD.
        private void UpdateVisualState()
        {
            try
            {
                // Skipped for smooth streams, for index -1, and for an index past the end, so the
                // derived values change only for a selection that is actually in the list.
                if (!IsSmooth && UserSelectedBitrateIndex >= 0 && UserSelectedBitrateIndex < Bitrates.Count)
                {
                    BitrateValue = (ulong)(Bitrates.Count == 0 ? 0 : Bitrates[UserSelectedBitrateIndex].Bitrate);
                    // The first entry is treated as the maximum, so the list must be ordered with
                    // the highest bitrate first for the percentage to stay at or below 1.
                    MaximumBitrate = (ulong)(Bitrates.Count == 0 ? 0 : Bitrates[0].Bitrate);
                }

                // Checked before the zero-maximum test, so the HD state can show even when no
                // maximum is known.
                if (HighDefinitionBitrate != 0 && BitrateValue >= HighDefinitionBitrate)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentageHD, true);
                    return;
                }

                // Avoids dividing by zero when no maximum is known.
                if (MaximumBitrate == 0)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentage0, true);
                    return;
                }

                // A ratio above 1, from a bitrate higher than the maximum, falls through to
                // BitratePercentage80.
                double percentage = (double)BitrateValue / (double)MaximumBitrate;
                if (percentage < .20)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentage0, true);
                    return;
                }

                if (percentage < .40)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentage20, true);
                    return;
                }

                if (percentage < .60)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentage40, true);
                    return;
                }

                if (percentage < .80)
                {
                    VisualStateManager.GoToState(this, VisualStateName.BitratePercentage60, true);
                    return;
                }

                // Reached for any ratio of .80 or more when the HD threshold is not met.
                VisualStateManager.GoToState(this, VisualStateName.BitratePercentage80, true);
            }
            catch (Exception)
            {

            }
        }

        // Sets only the stream-type group, and does so on every property change, not only when
        // IsSmooth changes.
        private void UpdateDependencies()
        {
            if (IsSmooth)
            {
                VisualStateManager.GoToState(this, VisualStateName.Smooth, true);
            }
            else
            {
                VisualStateManager.GoToState(this, VisualStateName.Traditional, true);
            }
        }

        #endregion Methods 
    }
}
