// Stand-in for WPF's System.Windows.Application: no WPF application runs here, so Current is null.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
    }
}
