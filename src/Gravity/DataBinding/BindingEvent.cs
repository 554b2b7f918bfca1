/*
 * Keeps an ordered list of (sender, property name) callbacks and calls each of them, in the order
 * they were added, when Invoke runs.
 */
using System;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
	public class BindingEvent
	{
		List<Action<object, string>> actionList = null;
		public BindingEvent ()
		{
			actionList = new List<Action<object, string>>();
		}

		public void Add(Action<object, string> action)
		{
			if (action == null) { return ; }
			actionList.Add (action);
		}
		public void Remove(Action<object, string> action)
		{
			if (action == null) { return ; }
			actionList.Remove (action);
		}

		public void Invoke(object sender, string propertyName)
		{
			// Count is re-read on every pass, so a callback added during Invoke is also called in
			// that same pass.
			for (int ix = 0; ix  < actionList.Count; ++ix) {
				Action<object, string> act = actionList [ix];
				act.Invoke (sender, propertyName);
			}
		}
	}
}
