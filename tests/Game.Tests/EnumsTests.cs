using System.Linq;
using Gravity.DOB;
using Xunit;

namespace Game.Tests
{
    public class EnumsTests
    {
        [Fact]
        public void IntsTheCodeCastsLandOnTheNamedMembers()
        {
            // LocalServerService: (CardSlotItem)(1 << cardIndex); RateGameController pairs card i with Slot A..E.
            var slots = new[] { CardSlotItem.SlotA, CardSlotItem.SlotB, CardSlotItem.SlotC, CardSlotItem.SlotD, CardSlotItem.SlotE };
            for (int i = 0; i < slots.Length; i++)
            {
                Assert.Equal(slots[i], (CardSlotItem)(1 << i));
            }
            // GamePlayStateController: (LevelStarNumber)StarCount.
            var stars = new[] { LevelStarNumber.None, LevelStarNumber.One, LevelStarNumber.Two, LevelStarNumber.Three };
            for (int n = 0; n < stars.Length; n++)
            {
                Assert.Equal(stars[n], (LevelStarNumber)n);
            }
        }

        [Fact]
        public void TriggerTutorialStateBitsDoNotOverlap()
        {
            // One saved uint holds the bits of TutorialManager, AvaterViewModel, MainMenuCardController and the intro (16384).
            uint[] bits =
            {
                (uint)TutorialFlag.DragMoveBlock, (uint)TutorialFlag.DragMoveBlockA,
                (uint)TriggerTutorialFlagBits.CharacterItem, (uint)TriggerTutorialFlagBits.CharacterItemAdHand,
                1u << (int)Operation.CompleteStory, 16384u,
            };
            Assert.All(bits, b => Assert.Equal(1, System.Numerics.BitOperations.PopCount(b)));
            Assert.Equal(bits.Length, bits.Distinct().Count());
        }
    }
}
