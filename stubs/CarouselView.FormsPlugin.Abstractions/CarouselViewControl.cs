// Stand-in for CarouselView.FormsPlugin's CarouselViewControl (a swipeable pager whose native
// renderer draws the pages and page indicators). Here every page is built and held in a row.
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>Holds, in a horizontal StackLayout as its Content, one view made from
    /// <see cref="ItemTemplate"/> per item of <see cref="ItemsSource"/> (its BindingContext).</summary>
    public class CarouselViewControl : ContentView
    {
        /// <summary>Bindable property of <see cref="ItemsSource"/>.</summary>
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null, true);
        /// <summary>Bindable property of <see cref="ItemTemplate"/>.</summary>
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null, true);
        /// <summary>Bindable property of <see cref="InterPageSpacing"/>.</summary>
        public static readonly BindableProperty InterPageSpacingProperty = Create(nameof(InterPageSpacing), typeof(int), 0, true);
        /// <summary>Bindable property of <see cref="ShowIndicators"/>.</summary>
        public static readonly BindableProperty ShowIndicatorsProperty = Create(nameof(ShowIndicators), typeof(bool), false);
        /// <summary>Bindable property of <see cref="IndicatorsTintColor"/>.</summary>
        public static readonly BindableProperty IndicatorsTintColorProperty = Create(nameof(IndicatorsTintColor), typeof(Color), Color.Default);
        /// <summary>Bindable property of <see cref="CurrentPageIndicatorTintColor"/>.</summary>
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), Color.Default);

        readonly StackLayout pages = new StackLayout { Orientation = StackOrientation.Horizontal };

        /// <summary>Creates an empty carousel.</summary>
        public CarouselViewControl() => this.Content = this.pages;

        /// <summary>The items, one page each.</summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>The template of a page; its BindingContext is the item.</summary>
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>Space between pages.</summary>
        public int InterPageSpacing { get => (int)GetValue(InterPageSpacingProperty); set => SetValue(InterPageSpacingProperty, value); }
        /// <summary>Whether the page dots show (the stand-in draws none).</summary>
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        /// <summary>Color of the page dots.</summary>
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        /// <summary>Color of the current page's dot.</summary>
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }

        static BindableProperty Create(string name, System.Type type, object value, bool rebuild = false) =>
            BindableProperty.Create(name, type, typeof(CarouselViewControl), value,
                propertyChanged: rebuild ? (b, o, n) => ((CarouselViewControl)b).Rebuild() : (BindableProperty.BindingPropertyChangedDelegate)null);

        void Rebuild()
        {
            this.pages.Spacing = this.InterPageSpacing;
            this.pages.Children.Clear();
            if (this.ItemsSource == null || this.ItemTemplate == null)
            {
                return;
            }

            foreach (var item in this.ItemsSource)
            {
                var view = (View)this.ItemTemplate.CreateContent();
                view.BindingContext = item;
                this.pages.Children.Add(view);
            }
        }
    }
}
