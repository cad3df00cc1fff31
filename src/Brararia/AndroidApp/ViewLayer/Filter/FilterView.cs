/*
 * Builds the editor shown for one filter field and pairs it with an action that writes the edited
 * values back into the filter model. GetFilterView picks the editor from the field's layout: two
 * numeric boxes, one text box, two date or time buttons, a spinner of options, or a check box;
 * other layouts give null. Edits stay in the widgets or in captured local variables until the
 * caller invokes updateModel, so the model changes only at that moment. Date and time buttons come
 * from CreateDateTimeFilterView, which reports each pick through a callback into those locals.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.ListPage.SubControls;
using EldeNo;
using EldeNo.Model.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using FieldLayout = EldeNo.Dal.Page.ElementFieldEnums.FieldLayout;


namespace Brararia.AndroidApp.ViewLayer.Filter
{
    /// <summary>
    /// Holds the editor view together with the action that copies its state into the model; both
    /// are filled in by GetFilterView.
    /// </summary>
    class FilterView
    {
        public View view;
        public Action updateModel;

        public static FilterView GetFilterView(Context context, FilterFieldBaseModel filterFieldModel)
        {
            switch (filterFieldModel.DalField.FieldLayout)
            {
                case FieldLayout.Decimal:
                case FieldLayout.Integer:

                    //setup numeric elements with one or two filter values
                    var editText1 = new EditText(context).ExtendImeOptionsWithNoExtractUiAndNoFullscreen().MakeEditTextNumeric(true, true);
                    // The two boxes edit FilterFieldOneValue and FilterFieldTwoValue respectively.
                    var editText2 = new EditText(context).ExtendImeOptionsWithNoExtractUiAndNoFullscreen().MakeEditTextNumeric(true, true);

                    AndroidHelper.SetDefaultInputFieldPaddingsWithoutScaling(editText1, editText2);
                    SetupEditText(editText1, editText2);

                    // Null model values show as empty boxes; other values show in their ToString
                    // form.
                    editText1.Text = filterFieldModel.FilterFieldOneValue != null ? filterFieldModel.FilterFieldOneValue.ToString() : "";
                    editText2.Text = filterFieldModel.FilterFieldTwoValue != null ? filterFieldModel.FilterFieldTwoValue.ToString() : "";

                    var container = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                    // Both boxes have weight 1 and so share the row width equally, with a 10 pixel
                    // spacer between them.
                    container.AddView(editText1, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1f));
                    container.AddView(new CellSpaceHolder(container.Context), new LinearLayout.LayoutParams(10, ViewGroup.LayoutParams.MatchParent));
                    container.AddView(editText2, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1f));

                    return new FilterView
                    {
                        view = container,
                        updateModel = () =>
                        {
                            // An empty box writes null, so clearing a box removes that value; any
                            // other text is stored as a string, not as a number.
                            filterFieldModel.FilterFieldOneValue = editText1.Text != "" ? editText1.Text : null;
                            filterFieldModel.FilterFieldTwoValue = editText2.Text != "" ? editText2.Text : null;
                        }
                    };

                case FieldLayout.TextField:
                case FieldLayout.TextArea:
                case FieldLayout.LinkedDropDown:

                    //setup text elements with one filter values
                    var editText = new EditText(context).ExtendImeOptionsWithNoExtractUiAndNoFullscreen();

                    AndroidHelper.SetDefaultInputFieldPaddingsWithoutScaling(editText);
                    SetupEditText(editText);

                    editText.Text = filterFieldModel.FilterFieldOneValue != null ? filterFieldModel.FilterFieldOneValue.ToString() : "";

                    return new FilterView
                    {
                        view = editText,
                        updateModel = () =>
                        {
                            // Unlike the numeric case, the text is written as it is, so a cleared
                            // box stores an empty string rather than null.
                            filterFieldModel.FilterFieldOneValue = editText.Text;
                        }
                    };
                case FieldLayout.Date:
                case FieldLayout.Time:
                case FieldLayout.DateTime:

                    //setup date time elements with one or two filter values
                    var showDate = filterFieldModel.DalField.FieldLayout == FieldLayout.DateTime || filterFieldModel.DalField.FieldLayout == FieldLayout.Date;
                    // DateTime shows both date and time pickers, Date only the date picker, and
                    // Time only the time picker.
                    var showTime = filterFieldModel.DalField.FieldLayout == FieldLayout.DateTime || filterFieldModel.DalField.FieldLayout == FieldLayout.Time;

                    // The first value is taken as it is when it is a DateTime and parsed when it
                    // is a string. Otherwise, or when parsing fails, it becomes the EmptyDateTime
                    // marker, which the button shows as no filter.
                    DateTime dateTimeFilterFieldOneValue =
                        (filterFieldModel.FilterFieldOneValue is DateTime ? ((DateTime)filterFieldModel.FilterFieldOneValue) :
                        (filterFieldModel.FilterFieldOneValue as string != null ?
                        (DateTime.TryParse((filterFieldModel.FilterFieldOneValue as string), out var parsedOne) ? parsedOne : PlatformVariables.EmptyDateTime)
                        : PlatformVariables.EmptyDateTime));

                    // Holds the picked value until updateModel runs. It starts as the converted
                    // value, so applying without a pick writes a string value back as a DateTime.
                    object dateTimeFilterFieldOneValueTempStore = dateTimeFilterFieldOneValue;

                    var context1DateView = CreateDateTimeFilterView(context, showDate, showTime, dateTimeFilterFieldOneValue,
                        v =>
                        {
                            // A pick equal to the empty marker is stored as null.
                            dateTimeFilterFieldOneValueTempStore = v is DateTime time && time == PlatformVariables.EmptyDateTime ? null : v;
                        });

                    // Same conversion for the second value.
                    DateTime dateTimeFilterFieldTwoValue =
                        (filterFieldModel.FilterFieldTwoValue is DateTime ? ((DateTime)filterFieldModel.FilterFieldTwoValue) :
                        (filterFieldModel.FilterFieldTwoValue as string != null ?
                        (DateTime.TryParse((filterFieldModel.FilterFieldTwoValue as string), out var parsedTwo) ? parsedTwo : PlatformVariables.EmptyDateTime)
                        : PlatformVariables.EmptyDateTime));

                    object dateTimeFilterFieldTwoValueTempStore = dateTimeFilterFieldTwoValue;

                    var context2DateView = CreateDateTimeFilterView(context, showDate, showTime, dateTimeFilterFieldTwoValue,
                        v =>
                        {
                            dateTimeFilterFieldTwoValueTempStore = v is DateTime time && time == PlatformVariables.EmptyDateTime ? null : v;
                        });

                    var text = new TextView(context) { Text = "-" };

                    FilterView filterView = new FilterView()
                    {
                        view = new LinearLayout(context) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent) },
                        updateModel = () =>
                        {
                            //update model with new filter values
                            filterFieldModel.FilterFieldOneValue =
                            dateTimeFilterFieldOneValueTempStore is DateTime time && time == PlatformVariables.EmptyDateTime ? null : dateTimeFilterFieldOneValueTempStore;


                            // The empty marker is turned into null here as well, because the
                            // stores start from the converted DateTime and not from the picker
                            // callback.
                            filterFieldModel.FilterFieldTwoValue =
                            dateTimeFilterFieldTwoValueTempStore is DateTime time1 && time1 == PlatformVariables.EmptyDateTime ? null : dateTimeFilterFieldTwoValueTempStore;
                        }
                    };

                    ((LinearLayout)filterView.view).AddView(context1DateView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));
                    ((LinearLayout)filterView.view).AddView(text, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));
                    ((LinearLayout)filterView.view).AddView(context2DateView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));

                    return filterView;
                case FieldLayout.DropDown:

                    //setup drop down elements with one filter value and matching filter object(options)
                    var spinnerView = new Spinner(context);

                    AndroidHelper.SetDefaultInputFieldPaddingsWithoutScaling(spinnerView);
                    spinnerView.SetBackgroundColor(Color.White);

                    //setup filter object with drop down elements
                    var filterViewDropDown = new FilterView
                    {
                        view = spinnerView
                    };

                    //add all options wit the id and the value
                    var options = new Dictionary<int, string>();
                    // Key -1 is the first entry and stands for no selection; an OptionMapping key
                    // of -1 would make Add throw.
                    options.Add(-1, Brararia.AppTranslation.DataBaseTextConstant.FIELDVALUENODATEORTIME);
                    foreach (var item in filterFieldModel.DalField.OptionMapping)
                    {
                        options.Add(item.Key, item.Value);
                    }

                    //get the filter id from model filter value
                    //if value is null then filter id is set to -1
                    //-1 is no case
                    int filterDropDownIdOptionValue = -1;

                    // Only an int value selects an option; null, strings and other types leave -1,
                    // which selects the first entry.
                    if (filterFieldModel.FilterFieldOneValue is int)
                    {
                        filterDropDownIdOptionValue = Convert.ToInt32(filterFieldModel.FilterFieldOneValue);
                    }

                    //alle options mapping index -1 because of up to list values for the spinner are initialized
                    int spinnerIndex = 0;
                    int indexIterator = 0;

                    // The index is found by walking the same dictionary that the adapter labels
                    // come from, so positions line up. Example: OptionMapping {5: A, 7: B} with
                    // value 7 gives entries -1, 5, 7, so spinnerIndex is 2; a value that is not
                    // present keeps index 0.
                    foreach (var item in options)
                    {
                        if (item.Key == filterDropDownIdOptionValue)
                        {
                            spinnerIndex = indexIterator;
                        }
                        indexIterator++;
                    }

                    //setup spinner adapter with the string values
                    var spinnerOptions = new List<string>(options.Values);

                    var adapter = new ArrayAdapter<string>(context,
                        Android.Resource.Layout.SimpleSpinnerItem, spinnerOptions.ToArray());
                    adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                    spinnerView.Adapter = adapter;

                    spinnerView.SetSelection(spinnerIndex);

                    //add model update function with updated options values
                    filterViewDropDown.updateModel = () =>
                    {
                        // The loop counts the selected position down to find the entry at that
                        // position; with selection 2 in the example above, the third entry writes
                        // key 7. The no-selection entry writes an empty string rather than null.
                        // After the match the counter goes negative, so nothing more is written.
                        int selectedIndexOption = spinnerView.SelectedItemPosition;
                        foreach (var item in options)
                        {
                            if (selectedIndexOption == 0)
                            {

                                if (item.Key == -1)
                                {
                                    filterFieldModel.FilterFieldOneValue = "";
                                }
                                else
                                {
                                    filterFieldModel.FilterFieldOneValue = item.Key;
                                }
                            }
                            selectedIndexOption--;
                        }
                    };

                    return filterViewDropDown;
                case FieldLayout.Checkbox:

                    //setup checkbox element with one value
                    var checkBoxElement = new CheckBox(context);

                    // Only the int 1 checks the box; any other value, including null, leaves it
                    // unchecked.
                    if (filterFieldModel.FilterFieldOneValue is int selectedInt)
                    {
                        checkBoxElement.Checked = selectedInt == 1;
                    }

                    // Keeps the stored value until the box is toggled, so applying without touching
                    // it leaves the filter as it was, and unchecking writes 0 rather than clearing the
                    // filter.
                    object checkBoxFilterFieldOneValueTempStore = filterFieldModel.FilterFieldOneValue ?? "";
                    // The handler is attached after Checked is set, so the initial state is not
                    // treated as a toggle and the stored value stays unchanged.
                    checkBoxElement.CheckedChange += (sender, e) =>
                        {
                            checkBoxFilterFieldOneValueTempStore = (object)(e.IsChecked ? 1 : 0);
                        };

                    return new FilterView
                    {
                        updateModel = () =>
                        {
                            filterFieldModel.FilterFieldOneValue = checkBoxFilterFieldOneValueTempStore;
                        },
                        view = checkBoxElement
                    };

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Makes each given box single-line with a white background.
        /// </summary>
        private static void SetupEditText(params EditText[] views)
        {
            foreach (var item in views)
            {
                item.SetSingleLine();
                item.SetBackgroundColor(Color.White);
            }
        }

        /// <summary>
        /// Returns a button that shows the current value and opens a picker on click; each picked
        /// value goes to setValue, and the button text is then refreshed. The formatter is chosen
        /// once from showDate and showTime, and GetFilterView always sets at least one of them.
        /// </summary>
        private static Button CreateDateTimeFilterView(Context context, bool showDate, bool showTime, DateTime date, Action<object> setValue)
        {
            var buttonView = new Button(context);
            buttonView.DeactivateTextWithAllCapitalLetters();

            Action<DateTime> updateButtonView = null;

            if (showDate && showTime)
            {
                updateButtonView = v =>
                {
                    // All three formatters show the EmptyDateTime marker as the translated
                    // no-filter text.
                    if (v == PlatformVariables.EmptyDateTime)
                    {
                        buttonView.Text = AppTranslation.StaticTranslationContract.GetStaticTranslation(AppTranslation.StaticTranslationContract.OverridableConstants.NO_FILTER);
                    }
                    else
                    {
                        buttonView.Text = v.ToString();
                    }
                };
            }
            else if (showDate)
            {
                updateButtonView = v =>
                {
                    if (v == PlatformVariables.EmptyDateTime)
                    {
                        buttonView.Text = AppTranslation.StaticTranslationContract.GetStaticTranslation(AppTranslation.StaticTranslationContract.OverridableConstants.NO_FILTER);
                    }
                    else
                    {
                        // Date-only filters show the short date; the time-only branch below shows
                        // TimeOfDay.
                        buttonView.Text = v.Date.ToShortDateString();
                    }
                };
            }
            else if (showTime)
            {
                updateButtonView = v =>
                {
                    if (v == PlatformVariables.EmptyDateTime)
                    {
                        buttonView.Text = AppTranslation.StaticTranslationContract.GetStaticTranslation(AppTranslation.StaticTranslationContract.OverridableConstants.NO_FILTER);
                    }
                    else
                    {
                        buttonView.Text = v.TimeOfDay.ToString();
                    }
                };
            }

            //show context datetimepicker
            //setup updateValue function with formatted date
            updateButtonView?.Invoke(date);

            buttonView.Click += delegate
            {
                // An empty value opens the picker at the current time instead of at the marker.
                DateTime dateToDisplay = (date == PlatformVariables.EmptyDateTime) ? DateTime.Now : date;

                AndroidHelper.ShowDateTimePicker(context, showDate, showTime, dateToDisplay, (obj) =>
                {
                    if (showDate && showTime)
                    {
                        setValue?.Invoke(obj);
                    }
                    else if (showDate)
                    {
                        // Date-only filters pass only the date part, with the time at midnight;
                        // the combined and time-only cases pass the full picked value.
                        setValue?.Invoke(obj.Date);
                    }
                    else if (showTime)
                    {
                        setValue?.Invoke(obj);
                    }

                    // The button text is refreshed from the full picked value after setValue has
                    // run.
                    updateButtonView?.Invoke(obj);
                });
            };

            // The text is left-aligned, and the button gets the selectable item background.
            buttonView.Gravity = GravityFlags.Left;
            buttonView.SetItemBackgroundSelectable();
            return buttonView;
        }
    }
}
