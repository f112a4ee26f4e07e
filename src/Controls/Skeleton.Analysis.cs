using System.Windows.Controls;
namespace Profiler.Controls
{
    public class ProgressBar : UserControl { }
    public class FunctionList : UserControl { }
    public class TextBar : UserControl { }
    public class DrawCallSummary : UserControl { }
}
namespace Profiler
{
    public class FilteredFunctionList : UserControl { }
    public class TagsList : UserControl { }
}
