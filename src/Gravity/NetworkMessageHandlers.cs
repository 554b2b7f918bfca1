/*
 * Maps each ushort message code to one delegate. Registering a code again replaces its old
 * handler, and looking up a code with no handler returns null.
 */
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

namespace Gravity
{
	public class NetworkMessageHandlers
	{
        private static readonly ILogger logger = new UnityLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

        Dictionary<ushort, NetworkMessageDelegate> handlers = new Dictionary<ushort, NetworkMessageDelegate> ();

        public NetworkMessageHandlers ()
		{
		}

        public void RegisterHandler (ushort msgType, NetworkMessageDelegate handler)
        {
            // A null handler is logged and ignored, so any handler already registered for the code
            // stays in place.
            if (handler == null)
            {
                logger.Error("Handler is null");
                return;
            }
            // Removing first lets Add succeed, so the newest registration for a code wins.
            if (this.handlers.ContainsKey (msgType))
            {
                logger.Warn("Replace replace {0}", msgType);
                this.handlers.Remove (msgType);
            }

            logger.Trace("RegisterHandler msgType: {0} handler {1}", msgType, handler.Method.Name);
            this.handlers.Add (msgType, handler);
        }

        public void UnregisterHandler (ushort msgType)
        {
            if (this.handlers.ContainsKey (msgType) == false)
            {
                logger.Warn ("Unregistered msgType " + msgType);
                return;
            }
            logger.Trace("UnregisterHandler msgType: {0}", msgType);
            this.handlers.Remove (msgType);
        }

		/// <summary>
		/// Calls Dictionary.Add directly, so a code already present throws ArgumentException, and
		/// entries copied before it stay added.
		/// </summary>
		public void AddHandlers(NetworkMessageHandlers newHandlers)
		{
			foreach (KeyValuePair<ushort, NetworkMessageDelegate> entry in newHandlers.handlers)
			{
				handlers.Add (entry.Key, entry.Value);
			}
		}

        /// <summary>
        /// Returns null for an unknown code, so callers must check the result before invoking it.
        /// </summary>
        public NetworkMessageDelegate GetHandler (ushort msgType)
        {
            if (handlers.ContainsKey (msgType))
            {
                return handlers [msgType];
            }
            return null;
        }
    }
}
