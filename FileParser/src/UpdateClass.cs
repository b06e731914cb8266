using System.ComponentModel;

namespace FileParser
{
    /// <summary>
    /// Base of the classes a view binds to: OnPropertyChanged tells the view that a property
    /// changed, and an empty name tells it that all of them did.
    /// </summary>
    public class UpdateClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
