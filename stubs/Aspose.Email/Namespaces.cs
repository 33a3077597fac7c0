// Stand-in for namespaces of the mail API that the program imports but takes nothing from
// (Aspose.Email.Mime, Aspose.Email.Exchange, Aspose.Email.Tools.Search). A namespace with no type
// is not in the assembly at all, hence one empty marker type in each.
namespace Aspose.Email.Mime
{
	internal static class NamespaceMarker
	{
	}
}

namespace Aspose.Email.Exchange
{
	internal static class NamespaceMarker
	{
	}
}

namespace Aspose.Email.Tools.Search
{
	internal static class NamespaceMarker
	{
	}
}
