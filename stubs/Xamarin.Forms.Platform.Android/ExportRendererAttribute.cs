// Stand-in for the Xamarin.Forms.Platform.Android package: the assembly attribute that registers a renderer.
using System;

namespace Xamarin.Forms
{
    /// <summary>Registers <see cref="Target"/> as the renderer of <see cref="Handler"/>.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }

        public Type Target { get; }
    }
}
