/*
 * A free reward slot: its ID, a cooldown TimeSpan and the rewards it lists.
 */
using System;
using System.Collections.Generic;
using Gravity.ExcelSerializer;
using UnityEngine;

namespace Gravity.DOB
{
	public class FreeRewardItem
	{
		public string ItemID;
		[DisplayName("CD时间")]
		public TimeSpan CountDown;
		[DisplayName("奖励")]
		public List<Reward> RewardList;
	}
}
