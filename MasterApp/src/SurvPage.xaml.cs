using System;
using Xamarin.Forms;
using MasterApp.Resources;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;


using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Application = Xamarin.Forms.Application;

namespace MasterApp
{
    public partial class SurvPage : Xamarin.Forms.ContentPage, Xamvvm.IBasePage<SurvPageModel>
    {
        public SurvPage()
        {
            InitializeComponent();
            SetTextes();

            NavigationPage.SetHasNavigationBar(this, false);

            MessagingCenter.Subscribe<Object, MessagingModel>(this, "OrientationChange", (sender, args) =>
			{
				this.SetLayout(args.doubles[0], args.doubles[1]);
			});
        }


		void SetTextes(){
            searchButton.Text = AppResource.Search;
            abortButton.Text = AppResource.Abort;
		}

        void SetLayout(double width, double height)
        {
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            if(width<640)
            {
                gridRow.Height = height-200;
            }
            else 
            {
                if(DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    if(safeAreaInsets.Bottom>0 && width>height)
                        width= width - 88;
                }
                double firstColumnWidth = width*0.35;
                double secondColumnWidth = 126; 
                double thirdColumnWidth = width - firstColumnWidth - secondColumnWidth - 46; 
                sectionsContainerColDef.Width = firstColumnWidth;
                pageIconsContainerColDef.Width = secondColumnWidth;
                pagesContainerColDef.Width = thirdColumnWidth;
                gridRow.Height = height-190;
            }            
        }    

		protected override void OnAppearing()
        {
            base.OnAppearing();   
            SetLayout(Application.Current.MainPage.Width, Application.Current.MainPage.Height); 
        }
    }
}
