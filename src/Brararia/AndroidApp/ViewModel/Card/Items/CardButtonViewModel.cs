/*
 * Card item view model for a button. It exposes the icon and its hover and press colors from the
 * model, and wraps the model's Click in a command whose availability follows IsEnabled. Property
 * change notices are used to refresh the command state and the icon.
 */
using System;
using Brararia.AndroidApp.Bindings;
using EldeNo.Model.Card.CardItems;
using EldeNo.ComplexDataTypes;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    public class CardButtonViewModel : CardItemViewModel
    {
        readonly CardButtonModel _model;

        public RelayCommand ClickCommand { get; }

        /// <summary>
        /// Any icon text other than String.Empty shows the image.
        /// </summary>
        public bool ShowButtonImage => Icon != String.Empty;
        public string Icon => _model.Icon.Get();
        public BrarariaColor IconColor => _model.GetIconColor();
        public BrarariaColor ButtonBackgroundHover => _model.ButtonBackgroundHover;
        public BrarariaColor ButtonIconHover => _model.ButtonIconHover;
        public BrarariaColor ButtonTextHover => _model.ButtonTextHover;
        public BrarariaColor ButtonBackgroundPress => _model.ButtonBackgroundPress;
        public BrarariaColor ButtonIconPress => _model.ButtonIconPress;
        public BrarariaColor ButtonTextPress => _model.ButtonTextPress;

        public CardButtonViewModel(CardButtonModel model) : base(model)
        {
            _model = model;

            // The can-execute test reads IsEnabled each time it is asked, so it only updates when
            // CanExecuteChanged is raised below.
            ClickCommand = new RelayCommand(() => { model.Click(); },
                                            () => IsEnabled);
        }

        public override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            // Without this, a button bound to ClickCommand would keep its old enabled state after
            // IsEnabled changes.
            if (propertyName == nameof(IsEnabled))
                ClickCommand.RaiseCanExecuteChanged();
            // Re-announcing Icon makes views bound to Icon redraw it, picking up the new
            // IconColor.
            if (propertyName == nameof(IconColor))
                NotifyPropertyChanged(nameof(Icon));
        }
    }
}
