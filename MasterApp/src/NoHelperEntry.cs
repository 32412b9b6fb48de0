using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// An Entry whose platform renderer switches off the keyboard's suggestions and the input helper line.
    /// </summary>
    public class NoHelperEntry : Entry
    {
    }
}
