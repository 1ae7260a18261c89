// Stand-in for outside libraries whose namespaces the game's files import with a `using` line while
// nothing from them is used: I2 Localization, Master Audio, Modern UI Pack, Vectrosity, Lean Touch,
// the Karting microgame, PDF Renderer, GPM's JSON lib, ROSBridgeLib, Google.ProtocolBuffers, Decal,
// Nostalgia, WordMountainGames, SharpZipLib and Unity's AOT attributes. A namespace of another assembly
// exists for the compiler only through a type in it, so each holds one internal placeholder class.
// Plain stand-in: nothing to run.
namespace I2.Loc { internal static class NamespacePlaceholder { } }
namespace DarkTonic.MasterAudio { internal static class NamespacePlaceholder { } }
namespace Michsky.UI.ModernUIPack { internal static class NamespacePlaceholder { } }
namespace Vectrosity { internal static class NamespacePlaceholder { } }
namespace Lean.Touch { internal static class NamespacePlaceholder { } }
namespace KartGame.KartBehaviours { internal static class NamespacePlaceholder { } }
namespace Paroxe.PdfRenderer { internal static class NamespacePlaceholder { } }
namespace Gpm.Common.ThirdParty.json.lib { internal static class NamespacePlaceholder { } }
namespace ROSBridgeLib { internal static class NamespacePlaceholder { } }
namespace Google.ProtocolBuffers { internal static class NamespacePlaceholder { } }
namespace Google.ProtocolBuffers.Collections { internal static class NamespacePlaceholder { } }
namespace Decal { internal static class NamespacePlaceholder { } }
namespace Nostalgia.NUI { internal static class NamespacePlaceholder { } }
namespace WordMountainGames { internal static class NamespacePlaceholder { } }
namespace ICSharpCode.SharpZipLib.Zip { internal static class NamespacePlaceholder { } }
namespace AOT { internal static class NamespacePlaceholder { } }
