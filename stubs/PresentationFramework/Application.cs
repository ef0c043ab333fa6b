// Stand-in for WPF's System.Windows.Application (the host app): only the assembly the host runs from.
using System.Reflection;

namespace System.Windows
{
    public class Application
    {
        private static Assembly _resourceAssembly;

        // As in WPF: the entry assembly unless the host sets it.
        public static Assembly ResourceAssembly
        {
            get => _resourceAssembly ?? Assembly.GetEntryAssembly();
            set => _resourceAssembly = value;
        }
    }
}
