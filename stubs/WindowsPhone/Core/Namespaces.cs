// Stand-in for Silverlight namespaces the project's files name in usings without taking a member from them (one marker type each).
namespace System.Windows.Ink
{
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Input
{
    public sealed class InputScope
    {
    }
}

namespace System.Windows.Media.Animation
{
    public sealed class Storyboard
    {
    }
}
