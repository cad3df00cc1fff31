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
