// Stand-in for Xamarin.Mac's CoreGraphics namespace: the rectangle that views are made with.
// Nothing is drawn or laid out here, so it keeps nothing.
namespace CoreGraphics
{
	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height)
		{
		}
	}
}
