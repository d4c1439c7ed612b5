// Stand-in for Silverlight namespaces the project's files import without using a type from them.
namespace System.Windows.Ink
{
    internal static class NamespaceAnchor
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal static class NamespaceAnchor
    {
    }
}
