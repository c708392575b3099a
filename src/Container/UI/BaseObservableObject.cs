using System.ComponentModel;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Base of the view models: tells the bindings which property changed.
    /// </summary>
    public abstract class BaseObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
