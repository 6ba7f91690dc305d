using EvraNix.Members;
using Xunit;

namespace EvraNix.Tests
{
    public class StarsTests
    {
        [Fact]
        public void StarCountsFollowThePaymentRules()
        {
            // advertising: a star a thousand, rounded, at most 12
            Assert.Equal(0, Stars.calcAdvStars(400m));
            // 2600 gives 3, so 2.6 rounds up to the nearest star rather than down.
            Assert.Equal(3, Stars.calcAdvStars(2600m));
            Assert.Equal(12, Stars.calcAdvStars(12000m));
            Assert.Equal(12, Stars.calcAdvStars(20000m));

            // sponsorship: a star a thousand, no cap
            Assert.Equal(20, Stars.calcSponStars(20000m));

            // donations: none under 1000, 2 at 1000, then one more a thousand
            Assert.Equal(0, Stars.calcDonateStars(999m));
            Assert.Equal(2, Stars.calcDonateStars(1000m));
            // 3000 gives 2 for the first thousand plus one for each later thousand.
            Assert.Equal(4, Stars.calcDonateStars(3000m));

            // lifetime donations: tiers over 5000, 25000, 50000, 100000 and 200000
            Assert.Equal(0, Stars.calcLifetimeDonateStars(5000m));
            // Tier bounds are exclusive: exactly 5000 earns nothing, and one more earns the first
            // star.
            Assert.Equal(1, Stars.calcLifetimeDonateStars(5001m));
            Assert.Equal(2, Stars.calcLifetimeDonateStars(25001m));
            Assert.Equal(3, Stars.calcLifetimeDonateStars(50001m));
            // Tiers award 1, 2, 3, 5 and 8 stars, not one per tier.
            Assert.Equal(5, Stars.calcLifetimeDonateStars(100001m));
            Assert.Equal(8, Stars.calcLifetimeDonateStars(200001m));
            Assert.Equal(8, Stars.calcLifetimeDonateStars(600000m));
        }
    }
}
