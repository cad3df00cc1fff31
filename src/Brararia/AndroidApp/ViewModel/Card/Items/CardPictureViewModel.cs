using System.Linq;
using Android.Graphics;
using EldeNo;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    /// <summary>
    /// Picture field: the stored bytes and the bitmap decoded from them in the background.
    /// </summary>
    public class CardPictureViewModel : CardFieldViewModel
    {
        readonly CardPictureModel _model;
        readonly object _bitmapLock = new object();

        public CardPictureViewModel(CardPictureModel model) : base(model)
        {
            _model = model;
        }

        public byte[] PictureValue => _model.PictureValue.Get();

        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// Checksum of the bytes the bitmap was decoded from (0 = none).
        /// </summary>
        public int BitmapChecksum { get; private set; }

        public int ImageMaxHeight => _model.DalItem.ImageMaxHeight;

        public override string DisplayValueString => string.Empty;

        /// <summary>
        /// Decodes PictureValue and raises "Bitmap". Unchanged bytes are decoded again only when
        /// forced; a maximum size above 0 scales the picture down to fit.
        /// </summary>
        public void UpdateBitmap(bool force, int maxWidth = 0, int maxHeight = 0)
        {
            lock (_bitmapLock)
            {
                var bytes = PictureValue;
                var checksum = bytes == null || bytes.Length <= 1 ? 0 : bytes.Aggregate(17, (sum, b) => unchecked(sum * 31 + b));
                if (!force && checksum == BitmapChecksum)
                    return;

                Bitmap bitmap = null;
                try
                {
                    if (checksum != 0)
                        bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);

                    if (bitmap != null && maxWidth > 0 && maxHeight > 0 && (bitmap.Width > maxWidth || bitmap.Height > maxHeight))
                    {
                        var scale = System.Math.Min((double)maxWidth / bitmap.Width, (double)maxHeight / bitmap.Height);
                        bitmap = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);
                    }
                }
                catch (System.Exception e)
                {
                    DebugUtil.LogError($"CardPictureViewModel->UpdateBitmap, field:{FieldName}, exception:{e.Message}");
                    bitmap = null;
                }

                Bitmap = bitmap;
                BitmapChecksum = checksum;
            }
            NotifyPropertyChanged(nameof(Bitmap));
        }

        public override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            // The card view shows only Bitmap, so a new picture is decoded here; list cells decode
            // with their own size when PictureValue changes.
            if (propertyName == nameof(PictureValue) && _model.ParentPage is CardPageModel)
                TaskUtil.Run(() => UpdateBitmap(false));
        }
    }
}
