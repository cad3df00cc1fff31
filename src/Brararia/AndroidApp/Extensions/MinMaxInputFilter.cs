using Android.Text;
using Java.Lang;

namespace Brararia.AndroidApp.Extensions
{
    /// <summary>
    /// Lets an edit through only when the whole text stays a whole number within min and max (an
    /// empty field is allowed).
    /// </summary>
    public class MinMaxInputFilter : Java.Lang.Object, IInputFilter
    {
        readonly int _min;
        readonly int _max;

        public MinMaxInputFilter(int min, int max)
        {
            _min = min;
            _max = max;
        }

        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var current = dest.ToString();
            var newText = current.Substring(0, dstart) + source.ToString().Substring(start, end - start) + current.Substring(dend);
            if (newText.Length == 0 || (int.TryParse(newText, out var value) && value >= _min && value <= _max))
                return null;

            // An empty replacement rejects the edit.
            return new Java.Lang.String(string.Empty);
        }
    }
}
