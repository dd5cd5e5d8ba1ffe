using SkiaSharp;

[assembly: Xamarin.Forms.Dependency(typeof(MineFriendsForms.Droid.Graphics))]
namespace MineFriendsForms.Droid
{
    /// <summary>
    /// Crops and scales PNG bytes to PNG bytes. Scaling takes the nearest pixel, so a skin's face keeps
    /// its colours.
    /// </summary>
    public class Graphics : IGraphics
    {
        public byte[] CropImage(byte[] imageSource, int crop_x, int crop_y, int width, int height)
        {
            using (var image = SKImage.FromEncodedData(imageSource))
            using (var cropped = image.Subset(SKRectI.Create(crop_x, crop_y, width, height)))
            using (var png = cropped.Encode(SKEncodedImageFormat.Png, 100))
                return png.ToArray();
        }

        public byte[] ScaleImage(byte[] imageSource, float width, float height)
        {
            using (var bitmap = SKBitmap.Decode(imageSource))
            using (var scaled = bitmap.Resize(new SKImageInfo((int)width, (int)height), new SKSamplingOptions(SKFilterMode.Nearest)))
            using (var image = SKImage.FromBitmap(scaled))
            using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
                return png.ToArray();
        }
    }
}
