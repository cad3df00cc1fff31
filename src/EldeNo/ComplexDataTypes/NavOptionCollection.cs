/*
 * Builds the option list for a selection control from a map of integer values to texts, keeping a
 * parallel array of display texts plus conversions between list positions and values. The
 * constructor may add a leading entry with value -1, then adds the mapping entries in dictionary
 * order. IndexToValue and ValueToIndex translate between the two and return -1 when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using EldeNo.Dal;

namespace EldeNo.ComplexDataTypes
{
    public class NavOptionCollection
    {
        public string[] IndexedOptionsArray { get; private set; }

        private List<NavOption> _options = new List<NavOption>();
        public NavOptionCollection(Dictionary<int, string> optionMapping, int selectedValue, string addEmptyEntry = null)
        {
            // With no selection and no caption given, a "-" entry is added so the unset state has
            // a row; passing "" keeps an empty caption instead.
            if (selectedValue == -1 && addEmptyEntry == null)
                addEmptyEntry = "-";

            // add empty option for PullDownMenu without a selection
            if (addEmptyEntry != null)
                AddeNavOption(addEmptyEntry, -1);

            // first empty option for RadioButtons
            bool firstEmpty = true;

            foreach (var mapping in optionMapping)
            {
                // Blank texts are special: the first is kept as " ", later ones are dropped unless
                // selected. Example: {1:"A", 2:"", 3:" "} with selectedValue 3 gives "A", " ",
                // "[3]".
                if (mapping.Value.Trim() != "")
                    AddeNavOption(mapping.Value, mapping.Key);
                else
                {
                    if (firstEmpty)
                    {
                        AddeNavOption(" ", mapping.Key); // " " for empty option (but not selected value)
                        firstEmpty = false;
                    }
                    else
                    {
                        // for any option that is currently selected (not " ")
                        if (mapping.Key == selectedValue)
                            AddeNavOption("[" + mapping.Key.ToString() + "]", mapping.Key);
                    }
                }
            }

            // Built once from _options, so an array position is also a valid index for
            // IndexToValue.
            IndexedOptionsArray = new string[_options.Count];
            for (int i = 0; i < _options.Count; i++)
                IndexedOptionsArray[i] = _options[i].Text;
        }
        private void AddeNavOption(string text, int value)
        {
            _options.Add(new NavOption() { Value = value, Text = text });
        }
        /// <summary>
        /// An out-of-range index gives -1, the same value as the leading empty entry.
        /// </summary>
        public int IndexToValue(int index)
        {
            if (index < 0 || _options.Count <= index)
                return -1;

            return _options[index].Value;
        }


        /// <summary>
        /// Returns the first matching position, so if the mapping has a key of -1 as well as the
        /// empty entry, the empty entry wins.
        /// </summary>
        public int ValueToIndex(int value)
        {
            for (int i = 0; i < _options.Count; i++)
            {
                if (_options[i].Value == value)
                    return i;
            }

            return -1;
        }
    }
}
