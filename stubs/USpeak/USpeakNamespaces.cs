// Stand-in for the voice-chat plug-in's namespaces that src imports (the plug-in is not available here).
// Empty declarations are enough: they are compiled into the same assembly as the usings.
namespace MoPhoGames.USpeak.Core { }
namespace MoPhoGames.USpeak.Core.DLL { }
