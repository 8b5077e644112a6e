// Stand-in for the devtodev analytics SDK: only the types the game names.
namespace DevToDev
{
	public class PushMessage { }
	public class ActionButton { }
}

namespace DevToDev.Analytics
{
	/// <summary>Holds the namespace the game imports; nothing calls it.</summary>
	internal static class NamespaceHolder { }
}
