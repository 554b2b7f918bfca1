/*
 * A coroutine wait that keeps yielding until real time passes the end fixed at construction, so
 * Time.timeScale does not affect it. Because Reset does nothing, an instance cannot be restarted.
 */
using System.Collections;
using UnityEngine;

namespace Gravity.DOB
{
	public class WaitForRealSeconds : IEnumerator
	{
		public WaitForRealSeconds(float seconds)
		{
			end = Time.realtimeSinceStartup + seconds;
		}

		public object Current
		{
			get
			{
				return null;
			}
		}

		public bool MoveNext()
		{
			return Time.realtimeSinceStartup < end;
		}

		public void Reset() { }

		private float end;
	}
}
