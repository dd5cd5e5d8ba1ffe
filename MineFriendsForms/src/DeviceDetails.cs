/*
 * Plain holder for a device's width and height, both stored as doubles with no range checks.
 */
namespace MineFriendsForms
{
	public class DeviceDetails
	{
		private double _deviceWidth;
		private double _deviceHeight;

		public double DeviceWidth
		{
			get {return _deviceWidth;}
			set { _deviceWidth = value; }
		}

		public double DeviceHeight
		{
			get {return _deviceHeight;}
			set { _deviceHeight = value; }
		}

	}
}
