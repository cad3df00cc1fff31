/*
 * Field model for text-like inputs. The constructor turns the field layout into flags for numeric,
 * multiline, color-picker or launchable fields. User edits go through SetTextValue, which keeps
 * the typed text, compares its database form with the previous one and marks the field dirty.
 * Validation then uses DirtyValue, the parsed form. Loading from the record converts Value to
 * display text without dirtying the field. Mail, phone and URL fields also keep a launchable Uri
 * in step with the text. After a failed validation, the typed text stays and the error message is
 * exposed.
 */
using System;
using System.Text;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using EldeNo.Queueing;
using EldeNo.Tools;
using EldeNo.Translation;
using static EldeNo.Dal.Page.ElementFieldEnums;

namespace EldeNo.Model.Card.CardItems {
    public class CardTextModel : CardFieldModel {
        public readonly ModelDependencyProperty<string> ValidateErrorMessage = new ModelDependencyProperty<string>(nameof(ValidateErrorMessage)).SetDefault(null);
        public readonly ModelDependencyProperty<Uri> LaunchUri = new ModelDependencyProperty<Uri>(nameof(LaunchUri)).SetDefault(null);

        public readonly bool AllowMultiline;
        public readonly bool IsNumeric;
        public readonly bool HasLaunchUri;
        public readonly bool IsColorPicker;
        public readonly string Icon;
        private string _textValue;

        public CardTextModel(BrarariaPageModel parentPage, DalField dal) : base(parentPage, dal) {
            // Makes the base error dialog skip Reset, so the user's text survives a rejected
            // validation.
            KeepsUserValueOnFailedValidate = true;

            RegisterProperties(ValidateErrorMessage, LaunchUri);

            // Layouts not listed here leave every flag false and Icon null.
            switch (DalField.FieldLayout) {
                case FieldLayout.Integer:
                case FieldLayout.Decimal:
                    IsNumeric = true;
                    break;
                case FieldLayout.EMail:
                    Icon = "mail";
                    HasLaunchUri = true;
                    break;
                case FieldLayout.Phone:
                    Icon = "phone";
                    HasLaunchUri = true;
                    break;
                case FieldLayout.Url:
                    Icon = "link";
                    HasLaunchUri = true;
                    break;
                case FieldLayout.TextArea:
                    AllowMultiline = true;
                    break;
                case FieldLayout.ColorPicker:
                    IsColorPicker = true;
                    break;
            }
        }
        void UpdateLaunchUri() {
            if (!HasLaunchUri) {
                return;
            }
            var v = GetTextValue();
            Uri uri = null;
            if (!string.IsNullOrWhiteSpace(v)) {
                switch (DalField.FieldLayout) {
                    case FieldLayout.EMail:
                        if (!Uri.TryCreate("mailto:" + v.Replace("mailto:", ""), UriKind.Absolute, out uri)) {
                            uri = null;
                        }
                        break;
                    case FieldLayout.Url:
                        if (!v.Contains("://")) {
                            v = "http://" + v;
                        }
                        if (!Uri.TryCreate(v, UriKind.Absolute, out uri)) {
                            uri = null;
                        }
                        break;
                    case FieldLayout.Phone:
                        if (!Uri.TryCreate("tel:" + v.Replace("tel:", ""), UriKind.Absolute, out uri)) {
                            uri = null;
                        }
                        break;
                }
            }
            LaunchUri.Set(uri);
        }

        public override object DirtyValue => ConvertToDbValue(GetTextValue());

        public string GetTextValue() {
            return _textValue;
        }

        /// <summary>
        /// For numeric fields, parsing may throw; SetTextValue catches this and reverts.
        /// </summary>
        object ConvertToDbValue(string value) {
            if (IsNumeric) {
                return DataBaseTranslation.ParseNumber(value);
            }
            return value;
        }

        /// <summary>
        /// A byte[] is decoded as UTF-8. A double or int is formatted with DecimalPrecisionEdit, a
        /// long is returned unformatted, and null gives an empty string. Any other type throws
        /// InvalidCastException, which Init reports as a type mismatch.
        /// </summary>
        string ConvertToDisplayValue(object value) {
            if (value is byte[]) {
                var bytes = (byte[])value;
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            } else if (IsNumeric) {
                double number;
                if (Value is double) {
                    number = (double)Value;
                } else if (Value is int) {
                    number = Convert.ToDouble((int)Value);
                } else if (Value is long) {
                    return Value.ToString();
                } else if (Value == null) {
                    return "";
                } else {
                    throw new InvalidCastException("Can't parse this number");
                }
                return DataBaseTranslation.FormatNumber(number, DalField.DecimalPrecisionEdit);
            } else if (Value != null) {
                return Value.ToString();

            } else {
                return ("");
            }
        }

        public void SetTextValue(string value, bool setDirty = true) {
            // Any earlier validation error is cleared as soon as the text changes.
            ValidateErrorMessage.Set(null);
            var oldDbValue = _textValue == null ? null : ConvertToDbValue(_textValue);
            object newDbValue = value;
            try {
                newDbValue = ConvertToDbValue(value);
            } catch (Exception) {
                AppModel.Singleton.Dialogs.ShowSimpleError($"Error parsing number '{value}' please enter a valid number");
                SetTextValue(_textValue);
                return;
            }
            _textValue = value;
            // A load (setDirty false) always notifies and refreshes the Uri. A user edit marks the
            // field dirty only when the database form differs, so for numeric fields two texts
            // that parse to the same number leave the field clean.
            if (!setDirty || !newDbValue.Equals(oldDbValue)) {
                if (setDirty) {
                    IsDirty.Set(true);
                }
                NotifyPropertyChanged("TextValue");
                if (HasLaunchUri) {
                    UpdateLaunchUri();
                }
            } else {
                NotifyPropertyChanged("TextValue");
            }
        }

        /// <summary>
        /// Exposes the protected base step: a dirty field is queued for validation, and a clean one
        /// is reset to the record value.
        /// </summary>
        public void ValidateExplicitInQueueIfNecessary() {
            ValidateInQueueIfNecessary();
        }

        protected override void SetValidateError(string message) {
            base.SetValidateError(message);
            // Stored after the base has paused the queue and shown the dialog; the next
            // SetTextValue clears it.
            ValidateErrorMessage.Set(message);
        }

        public override void LoadDataFromRecordModel() {
            base.LoadDataFromRecordModel();
            // Passing false keeps a reload from marking the field dirty.
            SetTextValue(ConvertToDisplayValue(Value), false);
        }

        public override void Destroy() {
            base.Destroy();
            ValidateErrorMessage.Destroy();
            LaunchUri.Destroy();
        }
    }
}
