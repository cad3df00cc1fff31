// The generated resource ids live in the package's namespace; the app writes them as Resource.*.
global using Resource = com.anveonav.anveomobile.Resource;

namespace Brararia.AndroidApp
{
    /// <summary>
    /// Derives from the generated Android resource class without adding members, so shared code can
    /// refer to the resource IDs through this type.
    /// </summary>
    public class ResourceMapper : com.anveonav.anveomobile.Resource
    {
    }
}
