/*
 * Registers the application delegate under the name AppDelegate; it adds no behaviour.
 */
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
	}
}
