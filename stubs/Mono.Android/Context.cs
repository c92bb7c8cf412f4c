// Stand-in for the Mono.Android package: the context a renderer is created with.
namespace Android.Content
{
    /// <summary>The app context handed to renderers.</summary>
    public class Context
    {
    }
}
