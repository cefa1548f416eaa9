// Stand-in for plug-ins the game only imports (MiniJSON, Prime31, MalteseDll, com.dB.Maltese,
// StringUtils): nothing of them is used. A namespace reaches another assembly only through a type
// in it, so each holds one empty internal class.
namespace MiniJSON { internal static class Imported { } }
namespace Prime31 { internal static class Imported { } }
namespace MalteseDll { internal static class Imported { } }
namespace com.dB.Maltese { internal static class Imported { } }
namespace StringUtils { internal static class Imported { } }
