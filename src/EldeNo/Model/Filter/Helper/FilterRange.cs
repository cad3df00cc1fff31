/*
 * Lower and upper bound of one field's filter; either may be null.
 */
namespace EldeNo.Model.Filter.Helper
{
    public class FilterRange
    {
        public object FromRange { get; set; }
        public object ToRange { get; set; }
    }
}
