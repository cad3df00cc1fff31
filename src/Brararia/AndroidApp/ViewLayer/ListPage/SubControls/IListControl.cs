/*
 * Contract for a list-row control identified by a field name: it shows or hides its view, applies
 * values through a passed action, and binds to a card item view model.
 */
namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    using System;
    using Brararia.AndroidApp.ViewModel.Card.Items;

    public interface IListControl
    {
        string FieldName();

        void SetUiValue(Action setValueAction);

        void HideView();

        void ShowView();

        void BindProperties(
            CardItemViewModel viewModel,
            Action<Action> delegateInitProperties);

        void UnbindProperties();
    }
}
