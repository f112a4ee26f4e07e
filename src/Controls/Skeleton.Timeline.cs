using System.Windows.Controls;
namespace Profiler.Controls
{
    public class FunctionSearch : UserControl { }
    public class DetailedFunctionView : UserControl { }
    public class DetailedInstanceView : UserControl { }
}
