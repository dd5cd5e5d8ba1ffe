/*
 * Contract for image byte operations, scaling to a size and cropping a rectangle.
 */
namespace MineFriendsForms
{
	public interface IGraphics
	{
		byte[] ScaleImage(byte[] imageSource, float width, float height);
		byte[] CropImage(byte[] imageSource, int crop_x, int crop_y, int width, int height);
	}
}
