using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MasterApp.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionViewElement : ContentView
    {
        /// <summary>
        /// Set only by the model constructor; the parameterless constructor leaves it null and
        /// never calls InitializeComponent, so a tap or border call on such an instance fails.
        /// </summary>
        public SimpleTableModel section;
        public SectionViewElement()
        {
   
        }

        public SectionViewElement(SimpleTableModel model)
        {
          
           
            InitializeComponent();
            section = model;
            Title.Text = model.Title;
            Text.Text = model.Text;
        }

        public void sectionClicked(object sender, EventArgs e)
        {
            //Click on section
            // Receivers read strings as title then text, and the single long as the section ID;
            // the bool and double arrays stay empty.
            // Subscribers must match the "SectionClicked" key and the object/MessagingModel type
            // pair exactly, or they never receive it.
            MessagingCenter.Send<object, MessagingModel>(this, "SectionClicked", new MessagingModel(new bool[0], new string[] { section.Title, section.Text }, new long[] { section.SectionID }, new double[0]));

        }

        public void showImageBorder(bool show)
        {
            //show border around the picture
            if (show)
            {
                ImageBorder.BackgroundColor = Constants.colorOBMETRASelected;
            }
            else
            {
                ImageBorder.BackgroundColor = Color.Transparent;
            }
        }
    }
}
