/*
 * Exposes an online page's colour settings to the Android UI. Each property reads the matching
 * BrarariaColor from the model's Sfa object on every access and keeps no copy of its own. The
 * constructor stores the model and also passes it to the PageViewModel base, which provides the
 * shared page members.
 */
using EldeNo.ComplexDataTypes;
using EldeNo.Model;

namespace Brararia.AndroidApp.ViewModel
{
    public class OnlinePageViewModel : PageViewModel
    {
        /// <summary>
        /// Every read goes through _model.Sfa, so a changed Sfa value is seen on the next read. If
        /// Sfa is null, this getter and each sibling getter throws.
        /// </summary>
        public BrarariaColor FrameTextColor
        {
            get
            {
                return _model.Sfa.FrameTextColor;
            }
        }
        public BrarariaColor FrameBackgroundColor
        {
            get
            {
                return _model.Sfa.FrameBackgroundColor;
            }
        }
        public BrarariaColor FrameButtonIconColor
        {
            get
            {
                return _model.Sfa.FrameButtonIconColor;
            }
        }
        public BrarariaColor FrameButtonIconHoverColor
        {
            get
            {
                return _model.Sfa.FrameButtonIconHoverColor;
            }
        }
        public BrarariaColor FrameButtonIconPressColor
        {
            get
            {
                return _model.Sfa.FrameButtonIconPressColor;
            }
        }
        public BrarariaColor FrameButtonIconDisableColor
        {
            get
            {
                return _model.Sfa.FrameButtonIconDisableColor;
            }
        }
        public BrarariaColor BodyBackgroundColor
        {
            get
            {
                return _model.Sfa.BodyBackgroundColor;
            }
        }
        public BrarariaColor BodyCaptionColor
        {
            get
            {
                return _model.Sfa.BodyCaptionColor;
            }
        }
        public BrarariaColor BodyBackgroundHoverColor
        {
            get
            {
                return _model.Sfa.BodyBackgroundHoverColor;
            }
        }
        public BrarariaColor BodyBackgroundPressColor
        {
            get
            {
                return _model.Sfa.BodyBackgroundPressColor;
            }
        }
        public BrarariaColor MenuBackgroundColor
        {
            get
            {
                return _model.Sfa.MenuBackgroundColor;
            }
        }
        public BrarariaColor MenuHeaderBackgroundColor
        {
            get
            {
                return _model.Sfa.MenuHeaderBackgroundColor;
            }
        }
        public BrarariaColor MenuHeaderTextColor
        {
            get
            {
                return _model.Sfa.MenuHeaderTextColor;
            }
        }
        public BrarariaColor BodyTabColor
        {
            get
            {
                return _model.Sfa.BodyTabColor;
            }
        }

        /// <summary>
        /// Declared after the properties that use it; it is assigned only in the constructor.
        /// </summary>
        readonly EldeNo.Model.OnlinePageModel _model;
        /// <summary>
        /// This class and the base each keep a reference to the same model object. The base holds
        /// it as a PageModel, and this class as an OnlinePageModel so it can reach Sfa.
        /// </summary>
        public OnlinePageViewModel(EldeNo.Model.OnlinePageModel model) : base(model)
        {
            _model = model;
        }
    }
}
