using Lidgren.Network;

namespace Gravity.DOB
{
}
