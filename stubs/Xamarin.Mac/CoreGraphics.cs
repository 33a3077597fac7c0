// Stand-in for Xamarin.Mac's CoreGraphics namespace: the rectangle that views are made with.
// Nothing is drawn here, so it only holds its four numbers.
namespace CoreGraphics
{
	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}
}
