/*
 * Works out a dealer's star count for one year from order dollars and activity records.
 * initStarsValues drives it: it defaults the target year, then fills payment totals from the
 * dealer's already loaded orders through getDollars. It then reads activity stars and the 18/91
 * flag from two result sets through getValues, repeats both steps for each related dealer, and
 * adds their dollars to the main dealer's. Only then are the dollar-based stars converted by the
 * static calc methods, and every category is summed into totalStars.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvraNix.Members
{
    /// <summary>
    /// A dealer's stars member holds per-category star counts, the dollar totals they come from,
    /// and the related dealers whose dollars are pooled into this one's.
    /// </summary>
    public class Stars
    {

        public bool trackStars { get; set; }
        /// <summary>
        /// Only its Year part is compared against invoice and activity dates; DateTime.MinValue
        /// means unset and is replaced by the current date in initStarsValues.
        /// </summary>
        public DateTime useYear { get; set; }
        public int totalStars { get; set; }
        /*  ADV Stars */
        public int advStars { get; set; }
        public decimal advPayments { get; set; }
        public decimal advOwe { get; set; }
        /*   Sponsorship Stars */
        public int sponsorStars { get; set; }
        public decimal sponsorPayments { get; set; }
        public decimal sponsorOwe { get; set; }

        /*   Donation Stars */
        public int currentDonationStars { get; set; }
        public decimal currentDonPayments { get; set; }
        public int lifetimeDonationStars { get; set; }
        public decimal lifetimeDonateDollars { get; set; }


        public int mem1891Stars { get; set; }
        public int memberLengthStars { get; set; }
        public int lifeMemStars { get; set; }
        /*  Educational Stars */
        public int tresTriviaStars { get; set; }
        public int instructorStars { get; set; }
        public int exhibitStars { get; set; }
        public int judgeStars { get; set; }
        public int authorStars { get; set; }
        public int editorStars { get; set; }
        public int districtRepStars { get; set; }

        /*  Misc Stars */
        public int promotesDRALEFENStars { get; set; }
        public int miscStars { get; set; }
        public int hotelStayStars { get; set; }
        public int sundayStayStars { get; set; }
        public int summerConvLengthStars { get; set; }

        /// <summary>
        /// Read only from the main dealer's Stars; the related dealers' own relatedDealers lists
        /// are never walked.
        /// </summary>
        public List<Dealer> relatedDealers = new List<Dealer>();


        private DateTime dt = DateTime.Now;


        public Stars() {}

        /// <summary>
        /// Sums payments from dealer.orderList, which must already hold orders with their lines,
        /// since nothing is read from the database here. Each total is reset before its pass, so
        /// the four passes don't leak into each other.
        /// </summary>
        private void getDollars(ref Dealer dealer)
        {
            decimal total = 0;
            decimal owe = 0;
            //get details from orders!
            //advPayments
            foreach (orderType ord in dealer.orderList)
            {
                // Only the year is compared, so an order invoiced in any month of the use year
                // counts.
                if (dealer.stars.useYear.Year == ord.invoiceDate.Year)
                {
                    foreach (orderLines line in ord.orderLines)
                    {
                        // Contains is case-sensitive, so "adv" does not match. The break makes an
                        // order with several ADV lines add its totals once, and the amounts added
                        // are the whole order's payments and charges, not the line's.
                        if (line.prodCode.Contains("ADV"))
                        {
                            total += ord.totalPayments;
                            owe += ord.totalCharges;
                            break;
                        }
                    }
                }
            }
            dealer.stars.advPayments = total;
            //sponsorPayments
            total = 0;
            owe = 0;
            foreach (orderType ord in dealer.orderList)
            {
                if (dealer.stars.useYear.Year == ord.invoiceDate.Year)
                {
                    foreach (orderLines line in ord.orderLines)
                    {
                        if (line.prodCode.Contains("SPON"))
                        {
                            total += ord.totalPayments;
                            owe += ord.totalCharges;
                            break;
                        }
                    }
                }
            }
            dealer.stars.sponsorPayments = total;
            // Amount still owed for sponsorship: charges of 3000 with payments of 2000 give 1000,
            // and an overpayment gives a negative number.
            dealer.stars.sponsorOwe = owe - total;

            //currentDonPayments
            total = 0;
            owe = 0;
            foreach (orderType ord in dealer.orderList)
            {
                if (dealer.stars.useYear.Year == ord.invoiceDate.Year)
                {
                    // Donations are picked by the order's type code rather than by its lines, so
                    // product codes play no part here.
                    if (ord.orderTypeCode.Contains("GIFT"))
                    {
                        total += ord.totalPayments;
                        owe += ord.totalCharges;
                    }
                }
            }
            dealer.stars.currentDonPayments = total;

            //lifetimeDonateDollars
            total = 0;
            owe = 0;
            // The lifetime pass drops the year test and sums GIFT payments across every order in
            // the list.
            foreach (orderType ord in dealer.orderList)
            {
                if (ord.orderTypeCode.Contains("GIFT"))
                {
                    total += ord.totalPayments;
                    owe += ord.totalCharges;
                }

            }
            dealer.stars.lifetimeDonateDollars = total;
        }

        /// <summary>
        /// Reads two result sets from one stored procedure call for dealer.ID: first activity rows
        /// with a star value, then 18/91 transactions. Rows outside the use year are skipped in
        /// both.
        /// </summary>
        private void getValues(ref Dealer dealer)
        {
            SqlConnection cnn = null;
            SqlDataReader rdr = null;
            try
            {
                //Get DB info
                imisDB db = new imisDB();
                cnn = new SqlConnection(db.ConnectionString);
                cnn.Open();
                SqlCommand cmd = new SqlCommand("DRALEFEN_getDealerValues", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", dealer.ID);
                rdr = cmd.ExecuteReader();
                DateTime dt;
                // miscStars is reset because Education Misc rows add to it. The other activity
                // fields are overwritten instead, so with two Exhibitor rows in the year the later
                // row's STARVALUE wins. Fields with no matching row keep whatever value they held.
                dealer.stars.miscStars = 0;
                
                while (rdr.Read())
                {
                    dt = Convert.ToDateTime(rdr["DATE"]);
                    if (dealer.stars.useYear.Year == dt.Year)
                    {
                        string wp = rdr["WORK_PROVIDED"].ToString();
                        // Work types must match exactly, including case and spacing; any other
                        // value is ignored.
                        switch (wp)
                        {
                            case "Seminar Instructor":
                                dealer.stars.instructorStars = Convert.ToInt32(rdr["STARVALUE"]);
                                break;
                            case "Exhibitor":
                                dealer.stars.exhibitStars = Convert.ToInt32(rdr["STARVALUE"]);
                                break;
                            case "Exhibit Judge":
                                dealer.stars.judgeStars = Convert.ToInt32(rdr["STARVALUE"]);
                                break;
                            case "Treasure Trivia Stop":
                                dealer.stars.tresTriviaStars = Convert.ToInt32(rdr["STARVALUE"]);
                                break;
                            case "Contributing Editor":                     
                                dealer.stars.editorStars = Convert.ToInt32(rdr["STARVALUE"]);
                                break;
                            case "Education Misc":
                                // An Education Misc row whose Title contains Trivia replaces
                                // tresTriviaStars. Every other such row adds to the running total,
                                // so rows of 1 and 2 give miscStars 3.
                                if (rdr["Title"].ToString().Contains("Trivia"))
                                    dealer.stars.tresTriviaStars = Convert.ToInt32(rdr["STARVALUE"]);
                                else
                                    dealer.stars.miscStars = Convert.ToInt32(rdr["STARVALUE"]) + dealer.stars.miscStars;                               
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Moves to the second result set; its rows need only a TRANSACTION_DATE column.
                rdr.NextResult();
                //get the 18/91 award
                while (rdr.Read())
                {
                    dt = Convert.ToDateTime(rdr["TRANSACTION_DATE"]);
                    if (dealer.stars.useYear.Year == dt.Year)
                    {
                        // One transaction in the year sets the flag to 1, and further ones don't
                        // raise it; it is not reset to 0 when none match.
                        dealer.stars.mem1891Stars = 1;
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure, such as a bad date or a null STARVALUE, is rethrown as
                // NotImplementedException carrying the original exception text; the finally block
                // still closes the connection.
                throw new NotImplementedException("Error:" + ex.ToString());
            }
            finally
            {
                if (cnn != null)
                    cnn.Close();
                if (rdr != null)
                    rdr.Close();
            }
        }

        /* Functions to determine stars values */

        public static int calcAdvStars(decimal totalADVPayment){
            // Rounds the thousands to the nearest whole number with ties to even: 2500 gives 2,
            // 3500 gives 4, and 12600 gives 13, which is capped at 12.
            int stars = System.Convert.ToInt32(totalADVPayment / 1000);
            if (stars > 12)
                return 12;
            else
                return stars;
        }

        public static int calcSponStars(decimal totalPayment)
        {
            // Uses the same rounding with no cap: 1499 gives 1, 1500 gives 2 and 2500 gives 2.
            return System.Convert.ToInt32(totalPayment / 1000);
        }

        public static int calcDonateStars(decimal totalPayment)
        {
            // Reaching 1000 gives a base of 2, and each further thousand, rounded half to even,
            // adds one: 999 gives 0, 1000 gives 2, and 3600 gives 2 + 3 = 5.
            int returnStar = 0;
            if (totalPayment >= 1000)
            {
                returnStar = 2;
            }
            if (totalPayment > 1000)
            {
                returnStar += System.Convert.ToInt32((totalPayment - 1000) / 1000);
            }
            return returnStar;
        }

        public static int calcLifetimeDonateStars(decimal totalPayment)
        {

            // Tiers use strict greater-than, so exactly 25000 gives 1 and 25001 gives 2; anything
            // above 200000 gives 8.
            if (totalPayment > 500000)
                return 8;
            else if (totalPayment > 200000)
                return 8;
            else if (totalPayment > 100000)
                return 5;
            else if (totalPayment > 50000)
                return 3;
            else if (totalPayment > 25000)
                return 2;
            else if (totalPayment > 5000)
                return 1;
            else
                return 0;
        }

        #region main function
        /// <summary>
        /// Call once per calculation: getDollars first recomputes the main dealer's totals, then
        /// related-dealer dollars are added on top of them.
        /// </summary>
        public void initStarsValues(ref Dealer dealer)
        {
            // An unset year means the current year is used.
            if (dealer.stars.useYear == DateTime.MinValue)
            {
                dealer.stars.useYear = DateTime.Now;
            }

            //get values to help determine star count
            getDollars(ref dealer);
            //do SQL query to get references
            getValues(ref dealer);

            //deal with the family members and their contributions
            //get all your values!
            Dealer d;            
            // Each related dealer is filtered by its own stars.useYear, not the main dealer's, and
            // an unset year there is not defaulted.
            foreach (var rel in dealer.stars.relatedDealers)
            {
                d = rel;
                getDollars(ref d);
                getValues(ref d);
                // Only the four dollar totals are pooled; a related dealer's activity stars stay
                // on its own record and don't reach the main total.
                dealer.stars.advPayments = d.stars.advPayments + dealer.stars.advPayments;
                dealer.stars.sponsorPayments = d.stars.sponsorPayments + dealer.stars.sponsorPayments;
                dealer.stars.currentDonPayments = d.stars.currentDonPayments + dealer.stars.currentDonPayments;
                dealer.stars.lifetimeDonateDollars = d.stars.lifetimeDonateDollars + dealer.stars.lifetimeDonateDollars;
                // This sums the related dealer's star fields as they stand, since its dollar-based
                // star fields are not recalculated here.
                d.stars.totalStars = d.stars.advStars + d.stars.sponsorStars + d.stars.currentDonationStars + d.stars.lifetimeDonationStars + 
                    d.stars.mem1891Stars + d.stars.memberLengthStars + d.stars.lifeMemStars + d.stars.tresTriviaStars + d.stars.instructorStars + 
                    d.stars.exhibitStars + d.stars.judgeStars + d.stars.authorStars + d.stars.editorStars + d.stars.districtRepStars +
                    d.stars.promotesDRALEFENStars + d.stars.hotelStayStars + d.stars.sundayStayStars + d.stars.summerConvLengthStars + d.stars.miscStars;            
            }

            //we need to then recalculate the starts for advStars, sponsorstars, lifetime donations and currentDonations
            dealer.stars.advStars = calcAdvStars(dealer.stars.advPayments);
            // The dollar-based stars come from the pooled totals, so main ADV payments of 4000
            // plus a relative's 3000 give calcAdvStars(7000) = 7.
            dealer.stars.sponsorStars = calcSponStars(dealer.stars.sponsorPayments);
            dealer.stars.lifetimeDonationStars = calcLifetimeDonateStars(dealer.stars.lifetimeDonateDollars);
            dealer.stars.currentDonationStars = calcDonateStars(dealer.stars.currentDonPayments);            

            // Categories never set in this class, such as memberLengthStars or hotelStayStars,
            // enter the sum with whatever value the caller left in them, 0 by default.
            dealer.stars.totalStars = dealer.stars.advStars + dealer.stars.sponsorStars + dealer.stars.currentDonationStars + dealer.stars.lifetimeDonationStars +
                dealer.stars.mem1891Stars + dealer.stars.memberLengthStars + dealer.stars.lifeMemStars + dealer.stars.tresTriviaStars + dealer.stars.instructorStars +
                dealer.stars.exhibitStars + dealer.stars.judgeStars + dealer.stars.authorStars + dealer.stars.editorStars + dealer.stars.districtRepStars +
                dealer.stars.promotesDRALEFENStars + dealer.stars.hotelStayStars + dealer.stars.sundayStayStars + dealer.stars.summerConvLengthStars + dealer.stars.miscStars;  

        }

        #endregion

    }
}
