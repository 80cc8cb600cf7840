using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Rules: paying an energy cost string with attached energy (EnergyFulfillmentHelper), also as the server answers them, and the
    // published energy order (EnergySorting).
    public class EnergyFulfillmentTests
    {
        // "yyn+0": one letter per cost pip (y paid, n unpaid), then the extra energy.
        private static string Pay(string cost, string attached)
        {
            var result = EnergyFulfillmentHelper.CalculateSatisfiedEnergy_Greedy(
                EnergyFulfillmentHelper.ConvertCostStringToList(cost), EnergyFulfillmentHelper.GetAttachedEnergyList(attached), out int extra);
            return string.Concat(result.Select(r => r.Value ? "y" : "n")) + "+" + extra;
        }

        [Fact]
        public void CostStringsAndAttachedEnergyParseIntoTypesAndCounts()
        {
            Assert.Equal(new[] { new KeyValuePair<EnergyType, int>(EnergyType.Grass, 2), new KeyValuePair<EnergyType, int>(EnergyType.Colorless, 1) },
                EnergyFulfillmentHelper.ConvertCostStringToList("{G}{C}{G}"));
            var attached = EnergyFulfillmentHelper.GetAttachedEnergyList("{R}{W|P}{Y}{L}{N}{x}");
            Assert.Equal(new[] { EnergyType.Fire }, attached[0]);
            Assert.Equal(new[] { EnergyType.Water, EnergyType.Psychic }, attached[1]);
            Assert.Equal(new[] { EnergyType.Lightning, EnergyType.Fairy, EnergyType.Dragon, EnergyType.Unknown }, attached.Skip(2).Select(a => a.Single()));
        }

        [Fact]
        public void TypedCostsTakeMatchingEnergyFirstAndColorlessTakesTheRest()
        {
            Assert.Equal("yyy+0", Pay("{G}{G}{C}", "{G}{G}{R}"));
            Assert.Equal("ynn+0", Pay("{G}{C}{C}", "{G}"));
            // A typed cost is not paid by colorless energy; the surplus is reported as extra.
            Assert.Equal("ny+2", Pay("{R}{C}", "{C}{C}{C}"));
            // Energy that can be one of several types pays a typed cost only when single energy did not.
            Assert.Equal("yy+0", Pay("{W}{P}", "{W|P}{W}"));
            Assert.Equal("yy+0", Pay("{W}{C}", "{W}{W|P}"));
        }

        // The attack cost and attached energy as the server answers them for a card of its match (CardInfo): a Lightning
        // attack is paid by Lightning energy, not by Fighting.
        [Fact]
        public void ServerCostAndAttachedEnergyPayALightningAttackOnlyWithLightning()
        {
            var server = StandInServer.LocalServer.Instance;
            var board = server.Matches.Lookup[server.Matches.Create("starter-deck", "Casual", "Standard").matchId].GetBoardState();
            var cards = board.GetAllPlayer1Cards();
            var fox = cards.First(c => c.cardSourceID == "st1_1");
            var info = RainierClientSDK.CardInfo.Get(fox.entityID);
            var dash = info.allPossibleUsable.Single(a => a.actionName == "Spark Dash");
            board.Place(cards.First(c => c.cardSourceID == "st1_7"), fox.currentPos, fox);
            Assert.Equal("ny+0", Pay(info.GetAttackEnergyCost(dash), info.totalEnergy));
            board.Place(cards.First(c => c.cardSourceID == "st1_5"), fox.currentPos, fox);
            Assert.Equal("yy+0", Pay(info.GetAttackEnergyCost(dash), info.totalEnergy));
        }

        [Fact]
        public void EnergyTypesSortInPublishedOrder()
        {
            Assert.Equal(new[] { EnergyType.Grass, EnergyType.Fire, EnergyType.Fairy, EnergyType.Metal, EnergyType.Dragon, EnergyType.Colorless, EnergyType.Any },
                EnergySorting.SortByPublishedOrder(new[] { EnergyType.Any, EnergyType.Colorless, EnergyType.Metal, EnergyType.Fairy, EnergyType.Dragon, EnergyType.Fire, EnergyType.Grass }));
        }
    }
}
