/*
 * Tests server-side pieces that sit below the interface, each against a reset engine. It covers
 * the delta encoding that sends a client only changed player fields and dictionary entries. It
 * covers the encrypted save, which a second database instance reads back and refuses once one bit
 * of the file is flipped. It also checks that the local server refuses purchases that are not paid
 * for. The constructor calls Setup before every test, and the Engine collection stops these tests
 * from running in parallel with others in that collection, since they all share the engine's
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gravity;
using Gravity.DataBinding;
using Gravity.DOB;
using Lidgren.Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ServerTests
    {
        public ServerTests()
        {
            Setup();
        }

        /// <summary>
        /// A clean engine with the scene values the save codec needs and a network client for the sync buffers.
        /// </summary>
        public static void Setup()
        {
            EngineHost.Reset();
            // Each setup gets its own new temporary folder, so a save written by one test is not
            // found by the next.
            EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
            var go = new GameObject("EncryptionService");
            // The object stays inactive while the fields are filled and is activated only
            // afterwards, so the component's startup callbacks see the password, salts and sizes
            // rather than unset fields.
            go.SetActive(false);
            var encryption = go.AddComponent<EncryptionService>();
            encryption.password = "test password";
            encryption.passwordSalt = "test salt";
            encryption.ivPassword = "test iv";
            encryption.ivSalt = "test iv salt";
            encryption.keySize = 32;
            encryption.ivSize = 16;
            go.SetActive(true);
            // Later setups reuse the client made by the first one instead of initialising the
            // network core again.
            if (NetworkCore.Instance.Client == null)
            {
                NetworkCore.Instance.Init();
            }
        }

        [Fact]
        public void PlayerChangeReachesClientThroughDelta()
        {
            var player = new Player();
            var client = new PlayerMessage();
            // Reading the first buffer brings the client level with the player, so the next buffer
            // only has to carry the two fields set below.
            client.Deserialize(player.GetMessageBuffer());

            player.Diamond = 120;
            player.SelectedPet = "Pet_01";
            client.Deserialize(player.GetMessageBuffer());
            Assert.Equal(120, client.Diamond);
            Assert.Equal("Pet_01", client.SelectedPet);

            // Nothing changed since the last buffer, so nothing is sent.
            var fresh = new PlayerMessage();
            fresh.Deserialize(player.GetMessageBuffer());
            Assert.Equal(0, fresh.Diamond);
            Assert.Null(fresh.SelectedPet);
        }

        [Fact]
        public void DictionaryDeltaCarriesAddChangeAndRemoval()
        {
            var live = new Dictionary<int, MissionMessage>
            {
                { 1, new MissionMessage { MissionID = 1 } },
                { 2, new MissionMessage { MissionID = 2 } },
            };
            // The baseline is the sender's record of what the client holds, and writing a delta
            // brings it up to date. The same dictionary must therefore go to every Sync for one
            // client, or unchanged entries would be sent again.
            var baseline = new Dictionary<int, MissionMessage>();
            var client = new ObservableDictionary<int, MissionMessage>();
            Sync(live, baseline, client);
            // The entry object is kept to check later that a change updates it in place rather
            // than replacing it.
            var first = client[1];

            // One field of entry 1 changes, entry 2 is removed and entry 3 is added, so a single
            // delta carries all three kinds of change.
            live[1].CurrentValue = 7;
            live.Remove(2);
            live.Add(3, new MissionMessage { MissionID = 3, CurrentValue = 4 });
            Sync(live, baseline, client);

            Assert.Same(first, client[1]);
            Assert.Equal(7, client[1].CurrentValue);
            Assert.False(client.ContainsKey(2));
            Assert.Equal(4, client[3].CurrentValue);

            // The baseline caught up: a delta with no change carries three empty counts.
            var buffer = new NetBuffer();
            buffer.WriteMessageDictionaryDelta(live, baseline);
            // Each empty count takes four bytes: 3 × 4 = 12 bytes in all.
            Assert.Equal(3 * 4, buffer.LengthBytes);
        }

        [Fact]
        public void SaveIsReadBackByNewInstanceAndTamperedFileIsRefused()
        {
            var writer = NewDatabase();
            var player = new Player { Diamond = 4321 };
            // The writer's private playerDoc field is set by reflection before Update, so the
            // instance holds the same player it is asked to save.
            typeof(DatabaseService).GetField("playerDoc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(writer, player);
            writer.Update(player);
            // The pending save is written before the worker ends.
            writer.Shutdown();

            // A second instance, built through the non-public constructor, can only get 4321 from
            // the file the first one wrote.
            var reader = NewDatabase();
            Assert.Equal(4321, reader.LoadFromJson<Player>(reader.PlayerDocPath).Diamond);

            var bytes = File.ReadAllBytes(reader.PlayerDocPath);
            // Flipping the lowest bit of the middle byte changes the file by one bit, and the load
            // then returns null instead of a player.
            bytes[bytes.Length / 2] ^= 1;
            File.WriteAllBytes(reader.PlayerDocPath, bytes);
            Assert.Null(reader.LoadFromJson<Player>(reader.PlayerDocPath));
            reader.Shutdown();
        }

        [Fact]
        public void UnpaidPurchasesChangeNothing()
        {
            new LocalServer().Init();
            var server = LocalServerService.Instance;
            var database = DatabaseService.Instance;
            var shop = GameDataSet.Instance.shopItemDataDictionary;
            var player = database.FindPlayer();
            var replies = new List<InventoryResult>();
            // Every reply is recorded in order, so the assertion checks both the results and their
            // sequence. The id and error text are ignored.
            Action<InventoryResult, int, string> onReply = (result, id, error) => replies.Add(result);
            ClientService.Instance.ReplyBuyShopItemEvent += onReply;
            try
            {
                // A price of at least 1 keeps the balance of price minus one from going negative.
                // For a price of 20, the balance is set to 19, one short.
                var diamondItem = shop.First(p => p.Value.Currency == CurrencyType.Diamond && p.Value.DefaultPrice >= 1);
                player.Diamond = (long)diamondItem.Value.DefaultPrice - 1;
                // The player and inventory are serialised before the purchases, so any change to
                // either shows up as a different string afterwards.
                string before = player.ToJson() + database.FindInventory().ToJson();

                // Too few diamonds: refused (the code answers a diamond shortfall with NotEnoughRuble).
                server.BuyShopItem(diamondItem.Key);
                // Real money: the store answers unpaid on the next frame.
                server.BuyShopItem(shop.First(p => p.Value.Currency == CurrencyType.CNY).Key);
                // One frame is run so the store's deferred unpaid answer arrives before the
                // replies are checked.
                EngineHost.RunFrame();

                Assert.Equal(new[] { InventoryResult.NotEnoughRuble, InventoryResult.PurchaseFailed }, replies);
                Assert.Equal(before, player.ToJson() + database.FindInventory().ToJson());
            }
            finally
            {
                // The handler is removed even when an assertion fails, because
                // ClientService.Instance outlives this test.
                ClientService.Instance.ReplyBuyShopItemEvent -= onReply;
            }
        }

        /// <summary>
        /// Writes one delta of live against baseline and reads it straight into the client
        /// dictionary, in the way one network round trip would.
        /// </summary>
        private static void Sync(Dictionary<int, MissionMessage> live, Dictionary<int, MissionMessage> baseline, IDictionary<int, MissionMessage> client)
        {
            var buffer = new NetBuffer();
            buffer.WriteMessageDictionaryDelta(live, baseline);
            buffer.ReadMessageDictionaryDelta(client);
        }

        private static DatabaseService NewDatabase()
        {
            // The constructor is not public, so Activator is called with nonPublic true; each call
            // builds a separate instance rather than reusing DatabaseService.Instance.
            return (DatabaseService)Activator.CreateInstance(typeof(DatabaseService), true);
        }
    }
}
