/*
 * Carries the settings of one binding from SetBinding to the view model: the source, the property
 * path, the UI read/write function, an optional value getter, and the flags that
 * BindingRegistration copies into its entry.
 */
using Brararia.AndroidApp.ViewModel;
using System;

namespace Brararia.AndroidApp.Extensions.Binding
{
    public class Binding
    {
        public AndroidBaseViewModel Source { get; set; }

        public string Path { get; set; }

        public bool ReadInitValue = true;

        public Func<object, bool, object> UIValue { get; set; }

        public Func<object> SourceValue { get; set; }

        public int BindingId = -1;

        public bool CompareValues = true;

        public bool ExecuteValueChangeInUiThread = false;

        public bool FireOnlyPropertyChange = false;
    }
}
