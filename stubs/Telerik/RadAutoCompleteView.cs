// Stands in for Telerik's RadAutoCompleteView: an Entry whose Suggestions are the ItemsSource
// items whose TextSearchPath property matches the typed Text by CompletionMode (ignoring case),
// once Text has SearchThreshold characters. On a phone the user picks one from the drop-down;
// here the host does, through SelectSuggestion(item), which raises SuggestionItemSelected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.Input.AutoComplete;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input.AutoComplete
{
    public enum CompletionMode
    {
        StartsWith,
        Contains
    }

    public class SuggestionItemSelectedEventArgs : EventArgs
    {
        public SuggestionItemSelectedEventArgs(object dataItem)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }
    }
}

namespace Telerik.XamarinForms.Input
{
    public class RadAutoCompleteView : Entry
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadAutoCompleteView), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string TextSearchPath { get; set; }

        public int SearchThreshold { get; set; } = 1;

        public CompletionMode CompletionMode { get; set; }

        // Height of the drop-down that shows the suggestions on a phone.
        public double SuggestionViewHeight { get; set; }

        public string Watermark
        {
            get => Placeholder;
            set => Placeholder = value;
        }

        public event EventHandler<SuggestionItemSelectedEventArgs> SuggestionItemSelected;

        public IReadOnlyList<object> Suggestions
        {
            get
            {
                var text = Text ?? "";
                if (ItemsSource == null || text.Length < SearchThreshold)
                    return new object[0];
                return ItemsSource.Cast<object>().Where(item =>
                {
                    var value = SearchTextOf(item);
                    return CompletionMode == CompletionMode.Contains
                        ? value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                        : value.StartsWith(text, StringComparison.OrdinalIgnoreCase);
                }).ToList();
            }
        }

        // The item's TextSearchPath property as text, as the drop-down shows it.
        public string SearchTextOf(object item)
        {
            return item?.GetType().GetProperty(TextSearchPath)?.GetValue(item)?.ToString() ?? "";
        }

        public void SelectSuggestion(object item)
        {
            SuggestionItemSelected?.Invoke(this, new SuggestionItemSelectedEventArgs(item));
        }
    }
}
