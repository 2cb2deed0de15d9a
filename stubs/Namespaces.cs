// Stand-in for the namespaces the game only imports: HOTween, Google Play Games, UnityAdapter and HaloSnap.
// A namespace exists for `using` only when it holds a type, so each holds one empty marker.
namespace Holoville.HOTween { internal static class Marker { } }
namespace GooglePlayGames { internal static class Marker { } }
namespace GooglePlayGames.BasicApi { internal static class Marker { } }
namespace UnityAdapter { internal static class Marker { } }
namespace HaloSnap { internal static class Marker { } }
