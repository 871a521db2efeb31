#pragma warning disable 1591

namespace PT.UI.Windows {
    public partial class App : System.Windows.Application {
    }
}

#pragma warning restore 1591
