/*
 * Bit flags for package categories, combined with | into one int. Each named member other than
 * None is a distinct power of two from 1 to 2048. For example, ExemptAD | MonthlyCard is 1 | 64 =
 * 65, and HasFlag finds both.
 */
using System;

using Newtonsoft.Json;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{	
	/// <summary>
	/// ◊‘∂®“Â¿Ò∞¸◊‘”–±Í÷æŒª(◊‘∂Ø…˙≥…)<br />
	/// 0, // None
	/// 1, // ExemptAD
	/// 2, // OneRMBGiftBag
	/// 4, // CompensateGift
	/// 8, // FatherGiftBag
	/// 16, // GoldCharacter
	/// 32, // UnlimitedChallenge
	/// 64, // MonthlyCard
	/// 128, // HallowmasGiftBag
	/// 256, // ChristmasGiftBag
	/// 512, // ThanksgivingGiftBag
	/// 1024, // NewSpringSale
	/// 2048, // NewSpringDiscounts
	/// </summary>
	[IgnoreEnumValidation]
	[Flags]
	public enum PackageCategoryFlag : int
	{
		None = 0,
		ExemptAD = 1,
		OneRMBGiftBag = 2,
		CompensateGift = 4,
		FatherGiftBag = 8,
		GoldCharacter = 16,
		UnlimitedChallenge = 32,
		MonthlyCard = 64,
		HallowmasGiftBag = 128,
		ChristmasGiftBag = 256,
		ThanksgivingGiftBag = 512,
		NewSpringSale = 1024,
		/// <summary>
		/// A new category needs the next unused bit, 4096, so it does not overlap an existing flag.
		/// </summary>
		NewSpringDiscounts = 2048,
	}

}
