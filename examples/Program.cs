/*
 * Prints a member's profile, addresses and orders with their lines. For a dealer it then prints
 * the star counts, which a separate Dealer object loads for the same ID. Finally it records the
 * lookup through trackVerify. Each object loads its data in its constructor, so the printing only
 * reads fields.
 */
using System;
using EvraNix.Members;

namespace EvraNix.Example
{
    // Looks up a member as the members' web site does: mono MemberLookup.exe ID
    class Program
    {
        static void Main(string[] args)
        {
            // Without an argument the example looks up ID 1001.
            string id = args.Length > 0 ? args[0] : "1001";
            Member member = new Member(id);
            Console.WriteLine("Member {0}: {1} {2}, {3}", member.ID, member.FirstName, member.LastName, member.Company);
            foreach (addressType address in member.addressList)
            {
                Console.WriteLine("  {0}: {1}, {2} {3} {4}{5}", address.Purpose, address.Address1, address.City, address.State,
                    address.Zip, address.isPreferredMail ? " (mail)" : "");
            }

            Console.WriteLine("  {0} orders, newest first:", member.totalOrderCount);
            foreach (orderType order in member.orderList)
            {
                Console.WriteLine("  {0:yyyy-MM-dd} #{1} {2}: charges {3:0.00}, paid {4:0.00}", order.orderDate, order.invoiceNum,
                    order.orderTypeCode, order.totalCharges, order.totalPayments);
                foreach (orderLines line in order.orderLines)
                {
                    Console.WriteLine("      {0}. {1} {2} x{3} at {4:0.00}", line.lineNum, line.prodCode, line.desc, line.quantity_ordered, line.price);
                }
            }

            // The Dealer is built only for a dealer, and it runs its own load for the same ID
            // rather than reusing the Member.
            if (member.isDealer)
            {
                Stars stars = new Dealer(id).stars;
                Console.WriteLine("Dealer stars ({0}): advertising {1}, sponsorship {2}, donations {3}, lifetime donations {4}, 18/91 {5},",
                    stars.trackStars ? "tracked" : "not tracked", stars.advStars, stars.sponsorStars, stars.currentDonationStars,
                    stars.lifetimeDonationStars, stars.mem1891Stars);
                Console.WriteLine("  instructor {0}, exhibitor {1}, judge {2}, trivia {3}, editor {4}, misc {5}: total {6}", stars.instructorStars,
                    stars.exhibitStars, stars.judgeStars, stars.tresTriviaStars, stars.editorStars, stars.miscStars, stars.totalStars);
            }

            // Stores a search row with user "example", search type "member" and the ID as the
            // searched text, in the table that LogTests reads back.
            new EvraNix.Tools.Tools().trackVerify("example", "member", id);
        }
    }
}
