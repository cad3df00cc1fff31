using System.Linq;
using Brararia.AndroidApp.Extensions.Binding;
using EldeNo.Model;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// Base of the app's view models: a binding registration over one model.
    /// </summary>
    public class AndroidBaseViewModel : BindingRegistration
    {
        public AndroidBaseViewModel(BaseModel model) : base(model)
        {
        }

        /// <summary>
        /// Pushes the current value of every registered binding to its control again.
        /// </summary>
        public void NotifyAll()
        {
            if (UiElementRegistration == null)
                return;

            List<string> paths;
            lock (UiElementRegistration)
            {
                paths = UiElementRegistration.Select(x => x.PropertyPath).Distinct().ToList();
            }

            foreach (var path in paths)
                NotifyPropertyChanged(path);
        }
    }
}
