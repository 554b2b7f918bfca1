// Namespaces of the game that files import but whose types are not used here.
namespace Gravity.Code
{
}

namespace Gravity.IO
{
}

namespace Gravity.IOC
{
}

namespace Gravity.Network
{
}

namespace Gravity.EventManagement
{
}

namespace Gravity.Audio
{
}

namespace Gravity.PluginAPI
{
}

namespace Gravity.Platform.GooglePlay
{
}

namespace Core
{
}
