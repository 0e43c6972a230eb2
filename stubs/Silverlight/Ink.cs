// Stand-in for Silverlight's System.Windows.Ink: the parts import the namespace and use none of it.
using System;

namespace System.Windows.Ink
{
    /// <summary>Ink strokes (nothing here draws or collects ink); the namespace is imported by the parts.</summary>
    public sealed class Stroke : DependencyObject
    {
    }
}
