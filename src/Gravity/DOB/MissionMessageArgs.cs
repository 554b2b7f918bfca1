/*
 * Carries a list of mission ids, created empty in the constructor so callers can add ids without a
 * null check.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gravity.DOB
{
	public class MissionMessageArgs
	{
		public List<int> missionIDs;

		public MissionMessageArgs()
		{
			this.missionIDs = new List<int>();
		}
	}
}
