/*
 * Extends a member with dealer data. The base id constructor loads the member record first. A
 * second query on the IMIS database then reads the company sort key and whether stars are tracked.
 * When tracking is on, the dealer passes itself to stars.initStarsValues. Unless it was itself
 * built as a related dealer, it also loads each related dealer as a new Dealer with relatedStars
 * set, which keeps that recursion one level deep.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;

namespace EvraNix.Members
{
    public class Dealer : Member
    {
        private string _CompSort;

        public string compSort
        {
            get { return _CompSort; }
            set { _CompSort = value; }
        }

        /// <summary>
        /// True for a dealer created as another dealer's related dealer; such a dealer skips
        /// loading its own related dealers.
        /// </summary>
        private bool _relatedStars;

        public bool relatedStars
        {
            get { return _relatedStars; }
            set { _relatedStars = value; }
        }


        public Stars stars = new Stars();
       
        public Dealer() { }

        /// <summary>
        /// Opens its own connection after base(_id) has finished its member load, so each Dealer
        /// makes two database trips, plus a full Dealer load for every related dealer.
        /// </summary>
        public Dealer(string _id, bool _relatedStars = false) : base (_id)
        {
            relatedStars = _relatedStars;
            SqlConnection conn = null;
            SqlDataReader rdr = null;
            try
            {


                imisDB db = new imisDB();

                conn = new SqlConnection(db.ConnectionString);
                conn.Open();

                SqlCommand cmd = new SqlCommand("DRALEFEN_getDealerbyID", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", _id);

                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // If several rows come back, the last one's value is the one kept.
                    compSort = rdr["COMPANY_SORT"].ToString();
                }

                rdr.NextResult();
                while (rdr.Read())
                {
                    stars.trackStars = rdr.GetBoolean(rdr.GetOrdinal("trackStars"));
                }

                // In a class, this cannot be passed by ref, so a local copy is handed to
                // initStarsValues.
                Dealer self;
                if (this.stars.trackStars)
                {
                    self = this;
                    stars.initStarsValues(ref self);
                    

                    rdr.NextResult();
                    // relatedStars is checked before Read, so a related dealer never reads this
                    // set and never recurses further.
                    while (!this.relatedStars && rdr.Read())
                    {
                        stars.relatedDealers.Add(new Dealer(rdr["ID"].ToString(), true));
                    }

                }

                // For a top-level tracked dealer this calls initStarsValues a second time, now
                // with relatedDealers filled.
                if (!this.relatedStars && stars.trackStars)
                {
                    self = this;
                    stars.initStarsValues(ref self);
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                if (rdr != null)
                    rdr.Close();
            }
		}
    }
}
