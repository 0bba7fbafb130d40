// Engine stand-in: the NaughtyAttributes package (inspector attributes, no runtime behaviour). The game imports the
// namespace (WaypointsPath.cs) but uses none of its attributes; a namespace exists only through a type, so this holds
// the one attribute most used from it, as a no-op.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; private set; }
    }
}
