/*
 * A reusable Xamarin.Forms view shows a label and an image, and its tap gesture carries a callback
 * string as the command parameter. The three-argument constructor fills these in and then
 * subscribes to "OrientationChange" messages, which resize the image for each message.
 */
namespace MasterApp {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class NavItemView : global::Xamarin.Forms.ContentView {

        public NavItemView() {
			this.InitializeComponent();

            
        }

        public NavItemView(string text, string url, string callback) {
            this.InitializeComponent();
            // Any exception from SetParameters is caught and dropped, so the orientation
            // subscription below still runs.
            try
            {
                SetParameters(text, url, callback);
            }catch (Exception e)
            {

            }
            MessagingCenter.Subscribe<object, MessagingModel>(this, "OrientationChange", (sender, args) =>
            {
                // The message's doubles array needs at least one element.
                setLayout(args.doubles[0]);
            });
        }

        public void SetTextParameter(string text)
        {
            TextLabel.Text = text;
        }

        public void SetParameters(string text, string url, string callback)
        {
          
            TextLabel.Text = text;
            image.Source = url;
            gesture.CommandParameter = callback;
            


        }

        public void setLayout(double width)
        {
            // A page height of 600 gives the compact 24/40 sizes; 680 or more gives 60/80.
            if (Application.Current.MainPage.Height < 680)
            {
                image.HeightRequest = 24;
                imageContainer.HeightRequest = 40;
            }
            else
            {
                image.HeightRequest = 60;
                imageContainer.HeightRequest = 80;
            }
        }
    }
}
