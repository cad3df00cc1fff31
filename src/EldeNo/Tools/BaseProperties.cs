/*
 * Plain name and value pair holding any object.
 */
namespace EldeNo.Tools
{
    public class BaseProperties
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
