/*
 * Holds plain payloads for system events, platform details and service mail.
 * ServerNetworkServiceProxy's SetPlatformInfo and SendServiceMail write PlatformInfo and
 * ServiceMailMessage whole.
 */
using Lidgren.Network;

namespace Gravity.DOB
{
	public class SystemEventMessage
	{
		public SystemEventType type;
		public string args;
	}

    public class PlatformInfo
    {
        public DevicePlatform devicePlatform;
        public string dataEyeID;
        public string channelID;
        public string clientVersionCode;
    }

	public class ServiceMailMessage
	{
		public string content;
		public string contact;
	}
}
