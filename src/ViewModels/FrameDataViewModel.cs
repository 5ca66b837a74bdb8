using System;
using System.ComponentModel;

namespace FirstFloor.ModernUI.App.ViewModels
{
    /// <summary>
    /// The DataContext of MainWindow's ModernFrame: Source is the page it shows.
    /// </summary>
    public class FrameDataViewModel : INotifyPropertyChanged
    {
        private Uri source;

        public event PropertyChangedEventHandler PropertyChanged;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
            }
        }
    }
}
