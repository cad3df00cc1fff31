/*
 * Base model for items placed on a page. It registers the focus, caption, border, web-view data
 * and up-to-date properties, and exposes styling read from the Sfa collection that the constructor
 * builds. On card pages, the text and background colors switch between focus and read-only
 * variants depending on HasFocus and IsEnabled, and a focus change notifies both colors so views
 * re-read them. Focusing an item on a card page clears focus from the page's other items and
 * selects the item's tab. Subscribe and Unsubscribe attach and detach the same handlers as a pair,
 * and Destroy releases the properties and the page references.
 */
using System;
using System.Linq;
using System.ComponentModel;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Script.Sfa;
using EldeNo.Tools;


namespace EldeNo.Model.Card.CardItems {
    /// <summary>
    /// Shared base class for card item models such as CardFieldModel and CardSectionModel
    /// </summary>
    public abstract class CardItemModel : BaseModel {
        public readonly ModelDependencyProperty<bool> HasFocus = new ModelDependencyProperty<bool>(nameof(HasFocus));
        public readonly ModelDependencyProperty<byte[]> WebViewData = new ModelDependencyProperty<byte[]>(nameof(WebViewData));
        public readonly ModelDependencyProperty<bool> DrawBorder = new ModelDependencyProperty<bool>(nameof(DrawBorder));
        public readonly ModelDependencyProperty<string> Caption = new ModelDependencyProperty<string>(nameof(Caption));
        public readonly ModelDependencyProperty<bool> IsCaptionVisible = new ModelDependencyProperty<bool>(nameof(IsCaptionVisible));
        /// <summary>
        /// Starts false; CardFieldModel sets it from record data or from online field updates.
        /// </summary>
        public readonly ModelDependencyProperty<bool> DataIsUpToDate = new ModelDependencyProperty<bool>(nameof(DataIsUpToDate)).SetDefault(false);

        public readonly SfaFieldCollection Sfa;
        public BrarariaPageModel ParentPage { get; private set; }
        public BaseModel OwnerModel { get; set; }
        public bool IsVisible => Sfa.Visible;
        /// <summary>
        /// Only card pages vary the color. Example: an enabled, focused item whose Sfa.TextColor is
        /// set but not SfaValuePerScriptCall returns ContentTextFocusColor; when
        /// SfaValuePerScriptCall is true, the script-provided Sfa.TextColor wins. A null
        /// Sfa.TextColor skips both branches and is returned as null.
        /// </summary>
        public BrarariaColor TextColor {
            get {
                if (ParentPage is CardPageModel) {
                    if (IsEnabled && HasFocus.Get() && Sfa.TextColor != null) {
                        return Sfa.TextColor.SfaValuePerScriptCall ? Sfa.TextColor : Sfa.ContentTextFocusColor;
                    }
                    if (!IsEnabled && Sfa.TextColor != null) {
                        return Sfa.TextColor.SfaValuePerScriptCall ? Sfa.TextColor : Sfa.ContentTextReadonlyColor;
                    }
                }
                return Sfa.TextColor;
            }
        }

        /// <summary>
        /// Unlike TextColor, this is always the raw Sfa value, with no focus or read-only variant.
        /// </summary>
        public BrarariaColor TextColorList => Sfa.TextColor;

        public double FontSize => Sfa.FontSize;

        public BrarariaFontStyle FontStyle => Sfa.FontStyle;

        public BrarariaColor BodyFieldBorderColor => Sfa.BodyFieldBorderColor;

        public BrarariaColor LabelColor => Sfa.LabelColor;

        public bool EditViewVisible => Sfa.EditViewVisible;

        public BrarariaColor ContentBackgroundSelectedColor => Sfa.ContentBackgroundSelectedColor;

        public BrarariaColor ContentTextSelectedColor => Sfa.ContentTextSelectedColor;

        /// <summary>
        /// Uses the same selection as TextColor with the background variants, so a disabled item on
        /// a card page gets ContentBackgroundReadonlyColor.
        /// </summary>
        public BrarariaColor BackgroundColor {
            get {
                if (ParentPage is CardPageModel) {
                    if (IsEnabled && HasFocus.Get() && Sfa.BackgroundColor != null) {
                        return Sfa.BackgroundColor.SfaValuePerScriptCall ? Sfa.BackgroundColor : Sfa.ContentBackgroundFocusColor;
                    }
                    if (!IsEnabled && Sfa.BackgroundColor != null) {
                        return Sfa.BackgroundColor.SfaValuePerScriptCall ? Sfa.BackgroundColor : Sfa.ContentBackgroundReadonlyColor;
                    }
                }
                return Sfa.BackgroundColor;
            }
        }

        public BrarariaColor BackgroundColorList => Sfa.BackgroundColor;

        public BrarariaColor AssistButtonBackgroundHover => Sfa.AssistButtonBackgroundHover;

        public BrarariaColor AssistButtonIconHover => Sfa.AssistButtonIconHover;

        public BrarariaColor AssistButtonBackgroundPress => Sfa.AssistButtonBackgroundPress;

        public BrarariaColor AssistButtonIconPress => Sfa.AssistButtonIconPress;

        public BrarariaColor AssistButtonIconDisabled => Sfa.AssistButtonIconDisabled;

        public BrarariaColor AssistButtonIcon => Sfa.AssistButtonIcon;

        public DalItem DalItem { get; }

        public CardItemModel EditableListMainModelForLinkedWithPreviousModel { get; set; }

        public bool HasEditableListMainModelForLinkedWithPreviousModel => (EditableListMainModelForLinkedWithPreviousModel != null);
        
        /// <summary>
        /// Reads the linked model without a null check, so check
        /// HasEditableListMainModelForLinkedWithPreviousModel first; the linked model is null until
        /// it is assigned.
        /// </summary>
        public string EditableListMainModelForLinkedWithPreviousModelFieldName {
            get {
                return EditableListMainModelForLinkedWithPreviousModel.DalItem.FieldName;
            }
        }

        /// <summary>
        /// Turns false once the page starts closing or Destroy clears ParentPage; CardFieldModel
        /// also requires that no validation is running.
        /// </summary>
        public virtual bool IsEnabled => Sfa.Enabled && ParentPage != null && !ParentPage.IsClosing.Get();

        public double Height => Sfa.Height;

        /// <summary>
        /// True when the field to move to on Enter is this same field.
        /// </summary>
        public bool SelfFocusOnEnter() {
            return DalItem.FieldName == DalItem.OnEnterNextFieldName;
        }


        public CardItemModel(BrarariaPageModel parentPage, DalItem dal) {
            ParentPage = parentPage;
            DalItem = dal;
            Sfa = new SfaFieldCollection(dal, this);
            Caption.SetDefault(dal.Caption);
            var listPageModel = ParentPage as ListPageModel;
            // Example: a field with AddCaption on a table-layout list page gets no caption, while
            // on a card page or a non-table list it does; buttons show their caption wherever
            // AddCaption is set.
            IsCaptionVisible.SetDefault((dal is DalButton || listPageModel == null || listPageModel.IsTableLayout == false) && dal.AddCaption);
            RegisterProperties(HasFocus, Caption, IsCaptionVisible, DataIsUpToDate, DrawBorder, WebViewData);
        }

        void HasFocusOnAfterPropertyChanged(object sender, AfterModelDependencyPropertyChangedEventArgs<bool> e) {
            //notify color because templater needs to decide which color-scheme to use depending on focus/enabled control state.       
            NotifyPropertyChanged(nameof(TextColor));
            NotifyPropertyChanged(nameof(BackgroundColor));
        }

        protected override void Subscribe() {
            base.Subscribe();
            if (ParentPage != null) {
                ParentPage.PropertyChanged += ParentPage_IsClosing_PropertyChanged;
            }
            HasFocus.AfterPropertyChanged += HasFocusOnAfterPropertyChanged;

        }

        protected override void Unsubscribe() {
            base.Unsubscribe();
            if (ParentPage != null) {
                ParentPage.PropertyChanged -= ParentPage_IsClosing_PropertyChanged;
            }

            HasFocus.AfterPropertyChanged -= HasFocusOnAfterPropertyChanged;
        }

        void ParentPage_IsClosing_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (ParentPage == null) {
                return;
            }
            // Only enabled items need the notification, because with Sfa.Enabled false, IsEnabled
            // is false whatever the closing state.
            if (e.PropertyName == ParentPage.IsClosing.DefaultName && Sfa.Enabled) {
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// HasFocus is set before the other items are cleared. The page then records this field
        /// name and switches to the tab index of the item's grandparent in the layout.
        /// </summary>
        public void SetHasFocus(bool val) {
            HasFocus.Set(val);
            if (ParentPage is CardPageModel cardPageModel && val) {
                RemoveFocus(cardPageModel);
                cardPageModel.LastInteractedItemModelFieldName = DalItem.FieldName;
                cardPageModel.SelectedTab.Set(DalItem.Parent.Parent.TabIndex);
            }
        }

        private void RemoveFocus(CardPageModel cardPageModel) {
            try {
                // Items sharing this item's FieldName are skipped and keep their focus. Any
                // exception is logged and swallowed, so items not yet visited may stay focused.
                foreach (var itemModel in cardPageModel.GetAllItemModels().Where(x => x.DalItem.FieldName.Equals(DalItem.FieldName) == false)) {
                    itemModel.HasFocus.Set(false);
                }
            } catch (Exception e) {
                DebugUtil.LogError($"CardItemModel->RemoveFocus, exception:{e.Message}, stack:{e.StackTrace}");
            }
        }

        public override void Destroy() {
            base.Destroy();
            Caption.Destroy();
            HasFocus.Destroy();
            WebViewData.Destroy();
            DrawBorder.Destroy();
            IsCaptionVisible.Destroy();
            DataIsUpToDate.Destroy();
            // With ParentPage cleared, IsEnabled reports false and the closing handler returns
            // early.
            ParentPage = null;
            OwnerModel = null;
        }

        public int ItemIndex => DalItem.ItemIndex;
    }
}
