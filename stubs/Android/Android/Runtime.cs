// Stand-in for Mono.Android's resource support: the generated Resource classes call
// ResourceIdManager, and Android.Resource holds the system's own resource ids.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Nothing to update: no library resources are merged on this host.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int StatNotifyChat = 17301647;
        }
    }
}
