/*
 * Keeps a list of UI bindings on a view model and pushes property values into them when the model
 * raises a change. RegisterProperty adds one entry per binding. The UnRegister methods drop
 * entries by binding id, by control property name, or all at once. NotifyPropertyChanged finds the
 * entries whose PropertyPath equals the changed name, gets the new value and writes it through
 * each entry's UiValue. Each access locks on the list object itself.
 */
using Brararia.AndroidApp.Helper;
using EldeNo.Model;
using EldeNo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brararia.AndroidApp.Extensions.Binding
{
    public class BindingRegistration : BaseViewModel
    {
        #region Konstruktor

        /// <summary>
        /// Default Konstruktor
        /// </summary>
        public BindingRegistration(BaseModel model) : base(model) { }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Null until the first registration, and set back to null by UnRegisterAllProperties();
        /// each method below checks for null first.
        /// </summary>
        protected List<UiElementRegistrations> UiElementRegistration { get; private set; }

        #endregion

        #region Methoden

        /// <summary>
        /// Löscht alle registrierten Bindungen
        /// </summary>
        public void UnRegisterAllProperties(int id)
        {
            if (this.UiElementRegistration == null)
                return;

            lock (this.UiElementRegistration)
            {
                // Removes every entry that carries this binding id; entries with other ids stay.
                this.UiElementRegistration.RemoveAll(x => x.BindingId == id);
            }
        }

        public void UnRegisterAllProperties()
        {
            if (this.UiElementRegistration == null)
                return;

            lock (this.UiElementRegistration)
            {
                this.UiElementRegistration.Clear();
                // Once the list is dropped, the next RegisterProperty starts a new one.
                this.UiElementRegistration = null;
            }
        }

        /// <summary>
        /// Löscht einzelne Eigenschaft-Bindungen
        /// </summary>
        public void UnRegisterSingleProperty(string controlPropertyIssue)
        {
            if (this.UiElementRegistration == null)
            {
                // With no list yet, an empty one is created and there is nothing to remove.
                this.UiElementRegistration = new List<UiElementRegistrations>();
                return;
            }

            lock (this.UiElementRegistration)
            {
                // Only the first entry with this control property name is removed. If none
                // matches, FirstOrDefault gives null and Remove leaves the list unchanged.
                this.UiElementRegistration.Remove(this.UiElementRegistration.FirstOrDefault(arg => arg.ControlPropertyIssue == controlPropertyIssue));
            }
        }

        /// <summary>
        /// Löscht einzelne Eigenschaft-Bindungen außer bestimmten
        /// </summary>
        /// <param name="controlPropertyIssue"></param>
        public void UnRegisterAllPropertiesExcept(string controlPropertyIssue)
        {
            if (this.UiElementRegistration == null)
            {
                this.UiElementRegistration = new List<UiElementRegistrations>();
                return;
            }

            lock (this.UiElementRegistration)
            {
                // Keeps only the entries for the given control property name, across all binding
                // ids.
                this.UiElementRegistration.RemoveAll(obj => obj.ControlPropertyIssue != controlPropertyIssue);
            }
        }

        /// <summary>
        /// Fügt eine notwendige Bindung im UiViewModel in eine Liste hinzu
        /// </summary>
        public void RegisterProperty(ref Binding binding, ref string controlPropertyIssue)
        {
            if (this.UiElementRegistration == null)
                this.UiElementRegistration = new List<UiElementRegistrations>();

            lock (this.UiElementRegistration)
            {
                // Each call adds a new entry, so registering the same binding twice makes it
                // update twice.
                this.UiElementRegistration.Add(new UiElementRegistrations()
                {
                    PropertyPath = binding.Path,
                    ControlPropertyIssue = controlPropertyIssue,
                    UiValue = binding.UIValue,
                    ExecuteValueChangeInUiThread = binding.ExecuteValueChangeInUiThread,
                    FireOnlyPropertyChange = binding.FireOnlyPropertyChange,
                    BindingId = binding.BindingId,
                    CompareValues = binding.CompareValues,
                    SourceValue = binding.SourceValue
                });
            }
        }

        #endregion

        #region Ereignisse

        /// <summary>
        ///     NotifyPropertyChanged("") = Alle
        ///     NotifyPropertyChanged(null) = Nichts im Threadsafe-UI
        /// </summary>
        /// <param name="propertyName"></param>
        public override void NotifyPropertyChanged(string propertyName)
        {
            // Plain subscribers are notified first, whatever the name. A null or empty name ends
            // here and reaches no registered control.
            base.NotifyPropertyChanged(propertyName);

            try
            {
                if (string.IsNullOrEmpty(propertyName)) return;

                if (this.UiElementRegistration == null) return;

                lock (this.UiElementRegistration)
                {
                    // Entries match by exact, case-sensitive comparison of the changed name with
                    // PropertyPath.
                    var uiElementRegistrationsToUpdate = this.UiElementRegistration.Where(x => x != null && propertyName.Equals(x.PropertyPath)).ToList();

                    if (!uiElementRegistrationsToUpdate.Any()) return;

                    try
                    {
                        foreach (var item in uiElementRegistrationsToUpdate)
                        {
                            // Such an entry is only signalled: UiValue gets null with the write
                            // flag, and no value is read from the model.
                            if (item.FireOnlyPropertyChange)
                            {
                                item.UiValue(null, true);
                                continue;
                            }

                            object newValue;
                            if (item.SourceValue == null)
                            {
                                // Without a SourceValue getter, the value is read by reflection
                                // from this object's public property of the changed name. A
                                // missing property throws and lands in the catch below, which
                                // skips the remaining entries.
                                var propertyInfo = this.GetType()?.GetProperty(propertyName) ?? throw new Exception($"could not find property:{propertyName} in:{this.GetType().Name}");

                                newValue = propertyInfo.GetValue(this, null);
                            }
                            else
                            {
                                newValue = item.SourceValue();
                            }

                            // This branch only posts the work, so the comparison and the write
                            // happen later on the UI thread, outside the lock.
                            if (item.ExecuteValueChangeInUiThread)
                            {
                                ThreadingUtil.RunOnUiThread(() =>
                                {
                                    // With CompareValues off, the value is written
                                    // unconditionally. Otherwise the control's current value is
                                    // first read with UiValue(null, false), and the new value is
                                    // written only when the two differ.
                                    if (!item.CompareValues)
                                    {
                                        item.UiValue(newValue, true);
                                        return;
                                    }

                                    if (item.UiValue(null, false) != newValue)
                                        item.UiValue(newValue, true);
                                });
                            }
                            else
                            {
                                // Here the comparison uses object.Equals, so a boxed 5 and a new
                                // boxed 5 count as equal and the write is skipped.
                                if (!item.CompareValues)
                                {
                                    item.UiValue(newValue, true);
                                }
                                else if (!object.Equals(item.UiValue(null, false), newValue))
                                {
                                    item.UiValue(newValue, true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from any entry is logged and ends the loop; the outer catch
                        // covers the lookup before it.
                        EldeNo.DebugUtil.LogError($"BindingRegistration->{nameof(NotifyPropertyChanged)}, for propertyName:" + propertyName + ", exception:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                EldeNo.DebugUtil.LogError($"BindingRegistration->{nameof(NotifyPropertyChanged)}, for propertyName:" + propertyName + ", exception:" + ex.Message);
            }
        }

        #endregion
    }
}
