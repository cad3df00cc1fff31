using System;

namespace Brararia.AndroidApp.Extensions.Binding
{
    /// <summary>
    /// One stored binding in a view model, copied from a Binding when it is registered.
    /// </summary>
    public class UiElementRegistrations
    {
        public string PropertyPath { get; set; }

        public string ControlPropertyIssue { get; set; }

        /// <summary>
        /// Func has the Value of the Control and a Value if something happened in the UI if false its the current set value thats getting read from the Source
        /// </summary>
        public Func<object, bool, object> UiValue { get; set; }

        public bool CompareValues = true;

        public bool ExecuteValueChangeInUiThread = false;

        public bool FireOnlyPropertyChange = false;

        /// <summary>
        /// RegisterProperty always copies the Binding's id here, and that id defaults to -1.
        /// </summary>
        public int BindingId = default;

        public Func<object> SourceValue = null;
    }
}
