/*
 * Seeds dealers straight into the membership database and checks how Dealer turns their orders,
 * related dealers, work rows and awards into star counts. Each test first wipes every row its
 * dealer ID has in the seven tables it touches, so reruns start from the same data. Other tests
 * check that a load failing on bad data throws and keeps no connection, and that an untracked
 * dealer counts no star.
 */
using System;
using EvraNix.Members;
using Xunit;

namespace EvraNix.Tests
{
    public class DealerTests
    {
        /// <summary>
        /// The current year, read once; seeded rows are dated in it, except one donation two years
        /// back that counts only toward lifetime stars.
        /// </summary>
        static readonly string Year = DateTime.Now.Year.ToString();

        static string Order(int number, string id, string typeCode, string product, decimal payment, string year)
        {
            return string.Format(@"
                INSERT INTO Orders (ORDER_NUMBER, ST_ID, ORDER_TYPE_CODE, STATUS, ORDER_DATE, INVOICE_NUMBER, INVOICE_REFERENCE_NUM,
                    INVOICE_DATE, NUMBER_LINES, TOTAL_CHARGES, TOTAL_PAYMENTS)
                    VALUES ({0}, '{1}', '{2}', 'C', '{4}-03-01', {0}, {0}, '{4}-03-01', 1, {3}, {3});
                INSERT INTO Order_Lines VALUES ({0}, 1, '{5}', '{5}', 1, {3}, 0);", number, id, typeCode, payment, year, product);
        }

        /// <summary>
        /// Order_Lines is deleted before Orders because its rows are found through the Orders
        /// subquery; the sort name is DEALER plus the ID, which the tests expect back as compSort.
        /// </summary>
        static void Seed(string id, bool trackStars, string rows)
        {
            Db.Run(new imisDB().ConnectionString, string.Format(@"
                DELETE FROM Order_Lines WHERE ORDER_NUMBER IN (SELECT ORDER_NUMBER FROM Orders WHERE ST_ID = '{0}');
                DELETE FROM Orders WHERE ST_ID = '{0}';
                DELETE FROM Name WHERE ID = '{0}';
                DELETE FROM Dealer_Stars WHERE ID = '{0}';
                DELETE FROM Related_Dealers WHERE ID = '{0}';
                DELETE FROM Dealer_Work WHERE ID = '{0}';
                DELETE FROM Trans WHERE ST_ID = '{0}';
                INSERT INTO Name (ID, STATUS, MEMBER_TYPE, COMPANY, COMPANY_SORT, LAST_NAME) VALUES ('{0}', 'A', 'R', 'Dealer {0}', 'DEALER {0}', 'Dealer');
                INSERT INTO Dealer_Stars (ID, trackStars) VALUES ('{0}', {1});", id, trackStars ? 1 : 0) + rows);
        }

        [Fact]
        public void DealerCountsItsStarsWithItsRelatedDealersPayments()
        {
            // T201 and T202 list each other as related; an order with two advertising or sponsorship lines counts once
            Seed("T202", true, Order(92021, "T202", "SHOP", "ADV-QTR", 1000m, Year) +
                "INSERT INTO Related_Dealers (ID, RELATED_ID) VALUES ('T202', 'T201');");
            Seed("T201", true,
                Order(92011, "T201", "SHOP", "ADV-PAGE", 2600m, Year) +
                Order(92012, "T201", "SHOP", "SPON-BANQUET", 3000m, Year) +
                Order(92013, "T201", "GIFT", "DONATE", 1500m, Year) +
                Order(92014, "T201", "GIFT", "DONATE", 5000m, (DateTime.Now.Year - 2).ToString()) + string.Format(@"
                INSERT INTO Related_Dealers (ID, RELATED_ID) VALUES ('T201', 'T202');
                INSERT INTO Order_Lines VALUES (92011, 2, 'ADV-BACK', 'ADV-BACK', 1, 0, 0);
                INSERT INTO Order_Lines VALUES (92012, 2, 'SPON-BADGE', 'SPON-BADGE', 1, 0, 0);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Seminar Instructor', 'Grading', 2);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Exhibitor', 'Table 12', 1);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Exhibit Judge', 'Copper', 1);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Treasure Trivia Stop', 'Stop 3', 1);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Contributing Editor', 'Column', 3);
                INSERT INTO Dealer_Work VALUES ('T201', '{0}-04-01', 'Education Misc', 'Coin talk', 2);
                INSERT INTO Trans (ST_ID, TRANS_NUMBER, PROD_TYPE, TRANSACTION_DATE, INVOICE_REFERENCE_NUM, EFFECTIVE_DATE,
                    AMOUNT, INVOICE_CHARGES, INVOICE_CREDITS, PRODUCT_CODE, DESCRIPTION)
                    VALUES ('T201', 92015, 'AWARD', '{0}-05-01', 92015, '{0}-05-01', 0, 0, 0, '18/91', '18/91 award');", Year));

            Dealer d = new Dealer("T201");

            Assert.Equal("DEALER T201", d.compSort);
            Assert.Equal("T202", Assert.Single(d.stars.relatedDealers).ID);
            // Advertising adds the related dealer's order to this one's: 2600 + 1000 = 3600,
            // giving 4 stars where 2600 alone gives 3.
            Assert.Equal(3600m, d.stars.advPayments);
            Assert.Equal(4, d.stars.advStars);
            Assert.Equal(3, d.stars.sponsorStars);
            // This year's 1500 donation gives 2 stars; 1500 plus the older 5000 is 6500, over
            // 5000, for 1 lifetime star.
            Assert.Equal(2, d.stars.currentDonationStars);
            Assert.Equal(1, d.stars.lifetimeDonationStars);
            Assert.Equal(new[] { 2, 1, 1, 1, 3, 2, 1 }, new[] { d.stars.instructorStars, d.stars.exhibitStars, d.stars.judgeStars,
                d.stars.tresTriviaStars, d.stars.editorStars, d.stars.miscStars, d.stars.mem1891Stars });
            // 4 advertising + 3 sponsorship + 2 donation + 1 lifetime + 10 from the six work rows
            // + 1 from the 18/91 award = 21.
            Assert.Equal(21, d.stars.totalStars);
            // T202 sees the same 3600 because each dealer lists the other as related.
            Assert.Equal(3600m, new Dealer("T202").stars.advPayments);
        }

        [Fact]
        public void FailedDealerLoadIsThrownAndKeepsNoConnection()
        {
            Seed("T204", true, string.Format("INSERT INTO Dealer_Work VALUES ('T204', '{0}-04-01', 'Exhibitor', 'Table 1', NULL);", Year));

            // A work row with a NULL star count makes the load throw; the check repeats the
            // failing load and fails if open connections to the server grow.
            Db.AssertKeepsNoConnection(() => Assert.Throws<NotImplementedException>(() => new Dealer("T204")));
        }

        [Fact]
        public void DealerWithoutTrackStarsCountsNoStar()
        {
            Seed("T203", false, Order(92031, "T203", "SHOP", "ADV-PAGE", 5000m, Year));

            Dealer d = new Dealer("T203");

            Assert.Equal("DEALER T203", d.compSort);
            Assert.False(d.stars.trackStars);
            // With trackStars off, the 5000 advertising order adds no payment and no star, though
            // the name fields still load.
            Assert.Equal(0m, d.stars.advPayments);
            Assert.Equal(0, d.stars.totalStars);
        }
    }
}
