#pragma warning disable 1591

namespace PT.UI.Windows {
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged {
    }
}

#pragma warning restore 1591
