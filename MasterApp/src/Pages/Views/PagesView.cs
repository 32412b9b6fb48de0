using Xamarin.Forms;

namespace MasterApp.Pages.Views
{
    /// <summary>
    /// The list of a survey's pages (SurveyNavView's "openPages"), completed ones marked; a tapped
    /// page's name is sent as "PageViewSelected" and SurvPageModel switches to it.
    /// </summary>
    public class PagesView : ScrollView
    {
        public PagesView(SurveyPageModel[] pages)
        {
            var list = new StackLayout { Spacing = 1, BackgroundColor = Color.White };
            foreach (SurveyPageModel p in pages)
            {
                // SurvPageModel sizes the array by all pages and fills only the visible ones.
                if (p == null)
                    continue;
                var row = new Label { Text = (p.Completed ? "✓ " : "") + p.Name, FontSize = 18, Padding = new Thickness(10), BackgroundColor = p.Completed ? Constants.successColor : Constants.neutralColor, TextColor = Color.White };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => MessagingCenter.Send<object, string>(this, "PageViewSelected", p.Name);
                row.GestureRecognizers.Add(tap);
                list.Children.Add(row);
            }
            Content = list;
        }
    }
}
