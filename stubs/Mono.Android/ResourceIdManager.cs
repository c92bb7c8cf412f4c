// Stand-in for the Mono.Android package: the resource-id hook the generated Resource class calls.
namespace Android.Runtime
{
    /// <summary>Fixes up resource ids; here the generated ids stand as they are.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
