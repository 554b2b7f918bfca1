/*
 * Implements ISystemUtility without a platform: clipboard writes are ignored, reads return an
 * empty string immediately, and the channel ID is fixed.
 */
using System;

namespace Gravity.Platform
{
    public class DummyUtility : ISystemUtility
    {
        public DummyUtility()
        {
        }
        
        public void SetClipboard(string text)
        {
        }

        public void GetClipboard(Action<string> callback)
        {
            callback.Invoke(string.Empty);
        }

        public string GetChannelID()
        {
            return "Test";
        }
    }
}
