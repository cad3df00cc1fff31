/*
 * Wires a view, dialog, view holder, activity, fragment or card view to a view-model property
 * through one shared registration step. The overloads differ only in their receiver, which is not
 * used; the Binding alone carries everything. BaseRegister fills in the path and registers the
 * binding with its source. Unless ReadInitValue is false, it then pushes the current property
 * value into the control once.
 */
using System;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls;
using Brararia.AndroidApp.ViewLayer.LoginPage;

namespace Brararia.AndroidApp.Extensions.Binding
{
    public static class BindingExtensions
    {
        public static void SetBinding(this View control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this Dialog control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this RecyclerView.ViewHolder control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this BindingActivity control, string controlPropertyRealName, Binding binding)
        {
            // Only a BindingId of 0, the default of int, is rejected; the -1 that Binding starts
            // with passes.
            if (binding.BindingId == default)
                throw new Java.Lang.Exception($"{nameof(binding.BindingId)} cannot be null");

            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this StageViewHolder control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this CardItemView control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        public static void SetBinding(this CardPageTabFragment control, string controlPropertyRealName, Binding binding)
        {
            BaseRegister(controlPropertyRealName, binding);
        }

        private static void BaseRegister(string controlPropertyRealName, Binding binding)
        {
            // Without an explicit Path, the control property name doubles as the source property
            // name.
            if (string.IsNullOrEmpty(binding.Path))
                binding.Path = controlPropertyRealName;

            binding.Source.RegisterProperty(ref binding, ref controlPropertyRealName);

            if(!binding.ReadInitValue)
                return;

            // The second argument, true, tells UIValue to write the given value into the control
            // rather than read from it.
            binding.UIValue(GetProperty(ref binding), true);
        }

        private static object GetProperty(ref Binding binding)
        {
            // A SourceValue getter takes precedence. Otherwise the value is read by reflection
            // from a public property of the source named by Path, and a missing or write-only
            // property throws a Java exception.
            if (binding.SourceValue == null)
            {
                var type = binding.Source.GetType();
                var propertyInfo = type.GetProperty(binding.Path);

                if (propertyInfo == null)
                    throw new Java.Lang.Exception("BindingExtensions: GetValue, something went wrong, propertyName:" + binding.Path + " doesnt exist in:" + type.FullName);

                if(!propertyInfo.CanRead)
                    throw new Java.Lang.Exception("BindingExtensions: GetValue, cannot read value of propertyName:" + binding.Path + " in:" + type.FullName);

                return propertyInfo.GetValue(binding.Source, null);
            }
            else
            {
                return binding.SourceValue();
            }
        }
    }
}
