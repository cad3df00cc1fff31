/*
 * Models a field shown as a button that opens its value as a mail, web or phone link. Click queues
 * a function on the page, not a Uri, so the link is built from Value when the page runs it. Icon
 * and icon color start from the layout and are registered so scripts can change them. Hover, press
 * and disabled colors come straight from the layout.
 */
using EldeNo.Dal.Page;
using EldeNo.ComplexDataTypes;
using EldeNo.Model.BrarariaPage;
using EldeNo.Tools;
using System;

namespace EldeNo.Model.Card.CardItems
{
    public class CardLaunchButtonModel : CardFieldModel, IButtonModelExtension
    {
        private readonly DalLaunchButton _dal;

        public CardLaunchButtonModel(BrarariaPageModel pageModel, DalLaunchButton dal)
            : base(pageModel, dal)
        {
            _dal = dal;
            Icon.Set(dal.Icon);
            IconColor.Set(dal.IconColor);

            RegisterProperties(Icon, IconColor);
        }

        /// <summary>
        /// Always empty, because this button runs no script action.
        /// </summary>
        public string ClickActionCode { get; } = "";

        /// <summary>
        /// Builds the link from Value according to FieldLayout. It yields null when Value is not a
        /// string, is blank, has another layout, or the built text does not parse as an absolute
        /// URI.
        /// </summary>
        private Uri GetLaunchUri
        {
            get
            {
                var text = Value as string;
                Uri uri = null;
                if (text != null && !String.IsNullOrWhiteSpace(text))
                {
                    switch (_dal.FieldLayout)
                    {
                        case ElementFieldEnums.FieldLayout.EMail:
                            // Any mailto: already in the text is removed before one is added, so
                            // the prefix is never doubled.
                            if (!Uri.TryCreate("mailto:" + text.Replace("mailto:", ""), UriKind.Absolute, out uri))
                                uri = null;
                            break;
                        case ElementFieldEnums.FieldLayout.Url:
                            if (!text.Contains("://"))
                                text = "http://" + text;
                            if (!Uri.TryCreate(text, UriKind.Absolute, out uri))
                                uri = null;
                            break;
                        case ElementFieldEnums.FieldLayout.Phone:
                            // Works like the mail case, so both "tel:123" and "123" become
                            // "tel:123".
                            if (!Uri.TryCreate("tel:" + text.Replace("tel:", ""), UriKind.Absolute, out uri))
                                uri = null;
                            break;
                    }
                }

                return uri;
            }
        }

        /// <summary>
        /// The dirty value is the raw Value, with no conversion.
        /// </summary>
        public override object DirtyValue
        {
            get { return Value; }
        }

        /// <summary>
        /// Icon, that can be set by Script
        /// </summary>
        public readonly ModelDependencyProperty<string> Icon = new ModelDependencyProperty<string>(nameof(Icon));
        public readonly ModelDependencyProperty<BrarariaColor> IconColor = new ModelDependencyProperty<BrarariaColor>(nameof(IconColor));

        public string GetIcon()
        {
            return Icon.Get();
        }

        public BrarariaColor GetIconColor()
        {
            return IconColor.Get();
        }

        public BrarariaColor ButtonBackgroundHover { get { return _dal.ButtonBackgroundHover; } }
        public BrarariaColor ButtonIconHover { get { return _dal.ButtonIconHover; } }
        public BrarariaColor ButtonTextHover { get { return _dal.ButtonTextHover; } }
        public BrarariaColor ButtonBackgroundPress { get { return _dal.ButtonBackgroundPress; } }
        public BrarariaColor ButtonIconPress { get { return _dal.ButtonIconPress; } }
        public BrarariaColor ButtonTextPress { get { return _dal.ButtonTextPress; } }
        public BrarariaColor ButtonBackgroundDisabled { get { return _dal.ButtonBackgroundDisabled; } }
        public BrarariaColor ButtonIconDisabled { get { return _dal.ButtonIconDisabled; } }
        public BrarariaColor ButtonTextDisabled { get { return _dal.ButtonTextDisabled; } }

        public void Click()
        {
            // The lambda delays building the link until the page runs it, so it uses Value as it
            // is at that moment.
            this.ParentPage.EnqueueLaunchUriOnPage(() => GetLaunchUri);
        }

        /// <summary>
        /// Destroys both script-settable properties after the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            Icon.Destroy();
            IconColor.Destroy();
        }
    }
}
