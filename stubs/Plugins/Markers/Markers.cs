// Stand-ins for namespaces the game only imports and never uses (JsonFx, SimpleJSON, MiniJSON, Spine,
// DarkTonic.MasterAudio, P31RestKit): an empty marker type makes each namespace exist.
namespace JsonFx.Json { internal class _Marker { } }
namespace JsonFx.Serialization { internal class _Marker { } }
namespace SimpleJSON { internal class _Marker { } }
namespace MiniJSON { internal class _Marker { } }
namespace Spine { internal class _Marker { } }
namespace DarkTonic.MasterAudio { internal class _Marker { } }
namespace P31RestKit { internal class _Marker { } }
namespace P31RestKit.R { internal class _Marker { } }
