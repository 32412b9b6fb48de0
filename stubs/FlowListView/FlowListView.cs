// Stands in for DLToolkit's FlowListView: one view per item of FlowItemsSource, built from
// FlowColumnTemplate with the item as BindingContext, laid out in as many columns as
// FlowColumnMinWidth fits into the width. A tap on an item's view sets FlowLastTappedItem and
// runs FlowItemTappedCommand with the item. The item views are this layout's Children.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : FlexLayout
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
            propertyChanged: (b, o, n) => ((FlowListView)b).Build());
        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView), null);
        public static readonly BindableProperty FlowLastTappedItemProperty = BindableProperty.Create(nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d,
            propertyChanged: (b, o, n) => ((FlowListView)b).SetColumns());

        public FlowListView()
        {
            Direction = FlexDirection.Row;
            Wrap = FlexWrap.Wrap;
            AlignItems = FlexAlignItems.Start;
            AlignContent = FlexAlignContent.Start;
        }

        // The real one makes sure the linker keeps this assembly; there is nothing to set up here.
        public static void Init()
        {
        }

        public IList FlowItemsSource
        {
            get => (IList)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public ICommand FlowItemTappedCommand
        {
            get => (ICommand)GetValue(FlowItemTappedCommandProperty);
            set => SetValue(FlowItemTappedCommandProperty, value);
        }

        public object FlowLastTappedItem
        {
            get => GetValue(FlowLastTappedItemProperty);
            set => SetValue(FlowLastTappedItemProperty, value);
        }

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        // List look settings that the XAML sets; the items here are plain views without rows or
        // separators, so they change nothing.
        public int RowHeight { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public bool HasUnevenRows { get; set; }

        void OnItemsSourceChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Build();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        void Build()
        {
            Children.Clear();
            if (FlowItemsSource == null || FlowColumnTemplate == null)
                return;
            foreach (var item in FlowItemsSource)
            {
                var view = (View)FlowColumnTemplate.CreateContent();
                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => OnItemTapped(item);
                view.GestureRecognizers.Add(tap);
                Children.Add(view);
            }
            SetColumns();
        }

        void OnItemTapped(object item)
        {
            FlowLastTappedItem = item;
            if (FlowItemTappedCommand?.CanExecute(item) == true)
                FlowItemTappedCommand.Execute(item);
        }

        // Each item gets an equal share of the width: as many columns as FlowColumnMinWidth fits.
        void SetColumns()
        {
            int columns = Width > 0 && FlowColumnMinWidth > 0 ? System.Math.Max(1, (int)(Width / FlowColumnMinWidth)) : 1;
            foreach (var view in Children)
                SetBasis(view, new FlexBasis(1f / columns, true));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            SetColumns();
        }
    }
}
