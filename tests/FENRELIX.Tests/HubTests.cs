using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using Xunit;

namespace FENRELIX.Tests
{
    // The hub screens' rules over ProgressManager's counters (Lost and Found purchases, Shrine idols, Memorial vigils).
    [Collection("Graphics")]
    public class HubTests : IDisposable
    {
        private readonly App m_app;
        /// <summary>
        /// A fresh folder per test instance, so runs never read each other's Enemies.xml.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "fenrelix-hub-" + Guid.NewGuid().ToString("N"));

        public HubTests()
        {
            Directory.CreateDirectory(m_dir);
            // ProgressManager's counters stamp each change with App's clock (App.getTime): give them an App that was never
            // run (its Time is 0), as no game runs here.
            m_app = App.SingletonApp;
            App.SingletonApp = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
            // Both counter sets are cleared before and after each test. Money, spending and
            // invoked idols are static state that other tests would otherwise see.
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.GENERAL);
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.UPGRADE_RANKS);
        }

        public void Dispose()
        {
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.GENERAL);
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.UPGRADE_RANKS);
            Directory.Delete(m_dir, true);
            App.SingletonApp = m_app;
        }

        // Job: the Lost and Found (ItemPurchaseScreen.makePurchase) buys through ProgressHelper.attemptPurchase: with too
        // little money the purchase is refused and nothing is taken; with enough, the cost is taken and counted as spent.
        [Fact]
        public void PurchaseWithTooLittleMoneyIsRefused()
        {
            ProgressHelper.depositMoney(50);

            Assert.False(ProgressHelper.canAfford(80));
            Assert.Equal(ProgressHelper.PurchaseResult.NOT_ENOUGH_MONEY, ProgressHelper.attemptPurchase(80));
            Assert.Equal(50, ProgressHelper.getMoney());
            Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY_SPENT));

            // Paying exactly the balance (50 of 50) succeeds, so a cost equal to the money counts
            // as affordable.
            Assert.Equal(ProgressHelper.PurchaseResult.SUCCESS, ProgressHelper.attemptPurchase(50));
            Assert.Equal(0, ProgressHelper.getMoney());
            Assert.Equal(50, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY_SPENT));
        }

        // Job: an idol invoked at the Shrine (its UPGRADE_RANKS counter set, as EnemyUpgradeScreen does) is counted among
        // the active ones and raises the XP multiplier by its ScoreValueMultiplier; the idols come from 1_BaseAttacker's
        // upgrades, read by UnitData's own reader.
        [Fact]
        public void EquippedIdolIsCountedAndRaisesTheXpMultiplier()
        {
            string file = Path.Combine(m_dir, "Enemies.xml");
            File.WriteAllText(file,
                "<Units>\n" +
                "  <Npc Name=\"1_BaseAttacker\">\n" +
                "    <Upgrade Name=\"Idol_Test_A\"><Rank ScoreValueMultiplier=\"0.5\"/></Upgrade>\n" +
                "    <Upgrade Name=\"Idol_Test_B\"><Rank ScoreValueMultiplier=\"0.25\"/></Upgrade>\n" +
                "  </Npc>\n" +
                "</Units>\n");
            // The test units go to the front of the shared list, so they are found ahead of any
            // already loaded. The finally block takes exactly these back out.
            List<UnitData> units = GameDataManager.getUnitData();
            List<UnitData> read = UnitData.readUnitXml(file);
            units.InsertRange(0, read);
            try
            {
                Assert.Equal(0, ProgressHelper.getNumEnemyUpgradesActive());
                Assert.Equal(1f, ProgressHelper.calcXpMultiplier());

                ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, "Idol_Test_A", 1);

                Assert.Equal(1, ProgressHelper.getNumEnemyUpgradesActive());
                // 1 + 0.5 from Idol_Test_A. Idol_Test_B's 0.25 is not added because its counter
                // was never set.
                Assert.Equal(1.5f, ProgressHelper.calcXpMultiplier());
            }
            finally
            {
                foreach (UnitData unit in read)
                {
                    units.Remove(unit);
                }
            }
        }

        // Job: the Memorial (QuestProgressScreen) shows each vigil's progress: the money-spent vigil counts what the
        // purchases spent, and is complete only once the spending reaches its goal.
        [Fact]
        public void MoneySpentVigilCountsPurchases()
        {
            // Find gives null if no MoneySpentQuest is registered, and the next line would then
            // throw.
            Quest vigil = QuestManager.getAllQuests().Find(delegate(Quest quest) { return quest is MoneySpentQuest; });
            Assert.Equal(0, vigil.getCurrentValue());

            // Exactly the goal is deposited. The purchase of goal + 1 is refused and counts
            // nothing; goal - 1 is spent and leaves 1.
            ProgressHelper.depositMoney(vigil.GoalValue);
            ProgressHelper.attemptPurchase(vigil.GoalValue + 1);
            ProgressHelper.attemptPurchase(vigil.GoalValue - 1);

            Assert.Equal(vigil.GoalValue - 1, vigil.getCurrentValue());
            Assert.False(vigil.isComplete());

            // The last coin brings spending to exactly the goal, which counts as complete.
            ProgressHelper.attemptPurchase(1);
            Assert.Equal(vigil.GoalValue, vigil.getCurrentValue());
            Assert.True(vigil.isComplete());
        }
    }
}
