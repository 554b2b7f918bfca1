/*
 * Clipboard and channel-ID helpers, with clipboard reads returned through a callback.
 */
using System;

namespace Gravity.Platform
{
    public interface ISystemUtility
    {
        void SetClipboard(string text);
        void GetClipboard(Action<string> callback);
        string GetChannelID();
    }
}
