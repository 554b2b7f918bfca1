// Stands in for the libraries that src only imports and never uses (DOTween, Spine, Master Audio, Game Data
// Editor): their namespaces, empty.
namespace DG.Tweening
{
}

namespace Spine.Unity
{
}

namespace DarkTonic.MasterAudio
{
}

namespace GameDataEditor
{
}
