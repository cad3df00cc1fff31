/*
 * Shows a picture field whose bytes come from the record and cannot be edited. Loading copies
 * Value into PictureValue. While subscribed, any change to IsDirty throws, and reading DirtyValue
 * always throws.
 */
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Tools;

namespace EldeNo.Model.Card.CardItems
{
    public class CardPictureModel : CardFieldModel
    {
        public CardPictureModel(BrarariaPageModel pageModel, DalField dal)
            : base(pageModel, dal)
        {
            RegisterProperties(PictureValue);
        }

        public ModelDependencyProperty<byte[]> PictureValue = new ModelDependencyProperty<byte[]>(nameof(PictureValue));

        public override void LoadDataFromRecordModel()
        {
            base.LoadDataFromRecordModel();

            // A Value that is not a byte array gives a null picture.
            PictureValue.Set(Value as byte[]);
        }

        //  prevent from setting IsDirty/Queue
        void IsDirty_BeforePropertyChanged(object sender, BeforeModelDependencyPropertyChangedEventArgs<bool> e)
        {
            throw new System.Exception("DirtyValue is not supported on PictureField");
        }

        public override object DirtyValue
        {
            get
            {
                throw new System.Exception("DirtyValue is not supported on PictureField");
            }
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Once attached, this handler throws before any change to IsDirty takes effect.
            IsDirty.BeforePropertyChanged += IsDirty_BeforePropertyChanged;
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            IsDirty.BeforePropertyChanged -= IsDirty_BeforePropertyChanged;
        }

        public override void Destroy()
        {
            base.Destroy();

            PictureValue.Destroy();
        }
    }
}
