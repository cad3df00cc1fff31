/*
 * Relays each PropertyChanged event of the wrapped model as this view model's own change
 * notification with the same property name, attaching in Subscribe and detaching in Unsubscribe.
 */
using System.ComponentModel;
using EldeNo.Model;
using EldeNo.Tools;


namespace EldeNo.ViewModel
{
    public class BaseViewModel : BaseNotifyPropertyChanged
	{
		BaseModel Model { get; }

		protected BaseViewModel(BaseModel model)
		{
			Model = model;
		}

		protected override void Subscribe()
		{
			base.Subscribe();

			Model.PropertyChanged += Model_PropertyChanged;
		}

		protected override void Unsubscribe()
		{
			base.Unsubscribe();

			Model.PropertyChanged -= Model_PropertyChanged;
		}

		void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(e.PropertyName);
		}
	}
}
