using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The grid of a capture module's files (photos, videos, recordings): one cell per shot, as many
    /// 150-wide columns as the screen holds.
    /// </summary>
    public class ImageGridView : Grid
    {
        public void fillGrid(Shot[] shots, EventHandler<MR.Gestures.LongPressEventArgs> longPressed, EventHandler<MR.Gestures.TapEventArgs> tapped)
        {
            Children.Clear();
            int columns = Math.Max(1, (int)(Application.Current.MainPage.Width / 150));

            for (int i = 0; i < shots.Length; i++)
            {
                // The modules read the tapped cell's picture, its path and its capture time (the
                // file_label, by which they find the result entry) back from the cell's children.
                var cell = new MR.Gestures.StackLayout { Padding = new Thickness(2) };
                cell.Children.Add(new CachedImage { Source = shots[i].Source, Aspect = Aspect.AspectFill, HeightRequest = 100 });
                cell.Children.Add(new Label { Text = shots[i].Title, FontSize = 12, TextColor = shots[i].Uploaded ? Constants.successColor : Constants.neutralColor });
                cell.Children.Add(new Label { Text = shots[i].Path, ClassId = "uri_label", IsVisible = false });
                cell.Children.Add(new Label { Text = shots[i].Title, ClassId = "file_label", IsVisible = false });
                cell.LongPressing += longPressed;
                cell.Tapped += tapped;
                Children.Add(cell, i % columns, i / columns);
            }
        }
    }
}
