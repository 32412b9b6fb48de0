/*
 * Holds a caller-supplied SearchObject collection as Source, storing the same instance rather than
 * a copy.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MasterApp
{
    public class ViewModel
    {
        public ObservableCollection<SearchObject> Source { get; set; }
        public ViewModel(ObservableCollection<SearchObject> list)
        {
            Source = list;
        }
    }
}
