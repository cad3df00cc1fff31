using System.Linq;
using EldeNo.Tools;

namespace EldeNo.Model
{
    /// <summary>
    /// Base class for all application models. Stores all model properties via ModelDependencyProperty instances.
    /// WHen deriving from this class, you should define all model properties using the ModelDependencyProperty<>
    /// class. Just define them as readonly and public.
    /// </summary>
    public abstract class BaseModel : BaseNotifyPropertyChanged
    {

        /// <summary>
        /// Registers the passed model properties for the current model.
        /// This can be used to track dependant model properties.
        /// </summary>
        protected void RegisterProperties(params ModelDependencyProperty[] properties)
        {
            // Each passed property is told which model owns it, so a property is only tracked once
            // it is registered here; properties defined but never passed in are not registered by
            // this method.
            foreach(ModelDependencyProperty modelDependencyProperty in properties)
            {
                modelDependencyProperty.RegisterOwner(this);
            }
        }
    }
}
