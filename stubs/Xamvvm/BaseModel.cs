// Stands in for Xamvvm's BaseModel / BasePageModel: property storage that raises PropertyChanged.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamvvm
{
    public interface IBasePageModel
    {
    }

    public class BaseModel : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetField<T>([CallerMemberName] string propertyName = null)
        {
            return fields.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        protected void SetField<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(GetField<T>(propertyName), value))
                return;
            fields[propertyName] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class BasePageModel : BaseModel, IBasePageModel
    {
    }
}
