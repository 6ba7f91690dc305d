/*
 * Loads one member's profile, addresses, web-login state, order count and order history from the
 * IMIS database. A single stored procedure supplies it all, and its result sets must be read
 * strictly in sequence. The id constructor opens a connection from imisDB, fills the scalar
 * properties, then appends to addressList and orderList; Dealer calls it through base before
 * running its own query. Order headers and receivable transactions both become orderType entries,
 * which end up sorted newest first. The other two constructors touch no database, so the lists
 * stay empty and unset dates keep DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Diagnostics;

namespace EvraNix.Members
{
    public class Member
    {
        private string _ID;
        private string _Status;
        private string _Type;
        private DateTime _DateJoin;
        private DateTime _PaidThru;
        private DateTime _DateAdded;
        private DateTime _LastUpdated;
        private string _UpdatedBy;
        private string _FirstName;
        private string _MiddleName;
        private string _LastName;
        private string _Company;
        private string _COID;
        private string _City;
        private string _State;
        private string _ZipCode;
        private string _County;
        private string _Country;
        private string _WorkPhone;
        private string _HomePhone;
        private string _Fax;
        private string _Email;
        private string _WebSite;
        private DateTime _BirthDate;
        private string _Gender;
        /// <summary>
        /// Set only by the id constructor, from Company, COID and Type.
        /// </summary>
        private bool _isDealer;
        private bool _isClub;
        private int _totalOrderCount;
        private bool _hasPassword;
        private string _webLogin;
        private int _loginDisabled;
        private DateTime _lastLogin;
        private DateTime _expireDate;

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public DateTime JoinDate
        {
            get { return _DateJoin; }
            set { _DateJoin = value; }
        }

        /// <summary>
        /// Counts calendar years only: a JoinDate of 2019-12-31 read on 2020-01-01 gives 1. A
        /// member loaded with no JOIN_DATE keeps year 1, so the result is the current year minus 1.
        /// </summary>
        public int MemberLength
        {
            get
            {
                return DateTime.Now.Year - this.JoinDate.Year;
            }
        }


        public DateTime PaidThru
        {
            get { return _PaidThru; }
            set { _PaidThru = value; }
        }

        public DateTime DateAdded
        {
            get { return _DateAdded; }
            set { _DateAdded = value; }
        }

        public DateTime LastUpdated
        {
            get { return _LastUpdated; }
            set { _LastUpdated = value; }
        }

        public string UpdatedBy
        {
            get { return _UpdatedBy; }
            set { _UpdatedBy = value; }
        }


        public string FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

        public string MiddleName
        {
            get { return _MiddleName; }
            set { _MiddleName = value; }
        }

        public string LastName
        {
            get { return _LastName; }
            set { _LastName = value; }
        }


        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        public string COID
        {
            get { return _COID; }
            set { _COID = value; }
        }


        public string City
        {
            get { return _City; }
            set { _City = value; }
        }

        public string State
        {
            get { return _State; }
            set { _State = value; }
        }

        public string ZipCode
        {
            get { return _ZipCode; }
            set { _ZipCode = value; }
        }

        public string County
        {
            get { return _County; }
            set { _County = value; }
        }

        public string Country
        {
            get { return _Country; }
            set { _Country = value; }
        }

        public string WorkPhone
        {
            get { return _WorkPhone; }
            set { _WorkPhone = value; }
        }

        public string HomePhone
        {
            get { return _HomePhone; }
            set { _HomePhone = value; }
        }


        public string Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        public string Website
        {
            get { return _WebSite; }
            set { _WebSite = value; }
        }

        public DateTime BirthDate
        {
            get { return _BirthDate; }
            set { _BirthDate = value; }
        }

        public string Gender
        {
            get { return _Gender; }
            set { _Gender = value; }
        }

        /// <summary>
        /// True when the member row has a company or CO_ID and a type other than "C"; stays false
        /// for members built by the two lighter constructors.
        /// </summary>
        public bool isDealer
        {
            get { return _isDealer; }
            set { _isDealer = value; }
        }

        /// <summary>
        /// True when the member row has a company or CO_ID and the type is exactly "C".
        /// </summary>
        public bool isClub
        {
            get { return _isClub; }
            set { _isClub = value; }
        }

        /// <summary>
        /// Taken from the COUNT column of its own result set, not from orderList.Count. The two can
        /// differ, since order rows that fail to convert are skipped and receivable transactions
        /// are also added to the list.
        /// </summary>
        public int totalOrderCount
        {
            get { return _totalOrderCount; }
            set { _totalOrderCount = value; }
        }

        /// <summary>
        /// Records only whether a password exists; the password value itself is never kept on the
        /// object.
        /// </summary>
        public bool hasPassword
        {
            get { return _hasPassword; }
            set { _hasPassword = value; }
        }

        public string webLogin
        {
            get { return _webLogin; }
            set { _webLogin = value; }
        }

        public int loginDisabled
        {
            get { return _loginDisabled; }
            set { _loginDisabled = value; }
        }

        public DateTime lastLogin
        {
            get { return _lastLogin; }
            set { _lastLogin = value; }
        }

        /// <summary>
        /// Filled from EXPIRATION_DATE in the web-login set; stays DateTime.MinValue when that
        /// column is null or no login row exists.
        /// </summary>
        public DateTime expireDate
        {
            get { return _expireDate; }
            set { _expireDate = value; }
        }

        ////#########################  ADDRESS  #########################
        public List<addressType> addressList = new List<addressType>();



        ////#########################  ORDERS  #########################
       public List<orderType> orderList = new List<orderType>();

        /// <summary>
        /// Leaves every field at its default; Dealer's parameterless constructor reaches this one
        /// implicitly.
        /// </summary>
        public Member() { }


        /// <summary>
        /// Builds a lightweight member with only four fields set and no database call; isDealer,
        /// isClub and both lists keep their defaults.
        /// </summary>
        public Member (string _id, string _status, string _fname, string _lname)
        {
            this.ID = _id;
            this.Status = _status;
            this.FirstName = _fname;
            this.LastName = _lname;
        }


        /// <summary>
        /// Each NextResult advances to the next set returned by DRALEFEN_getbyID. The reads below
        /// must therefore follow the procedure's output order: member, addresses, web login, two
        /// ignored sets, order count, order headers, receivable transactions. Any exception outside
        /// the per-order catches is traced and rethrown, so the caller gets no object.
        /// </summary>
        public Member (string _id)
        {
            SqlConnection conn = null;
            SqlDataReader rdr = null;
            try
            {


                imisDB db = new imisDB();

                conn = new SqlConnection(db.ConnectionString);
                conn.Open();

                SqlCommand cmd = new SqlCommand("DRALEFEN_getbyID", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // This procedure takes its key as @ANAID, while Dealer's procedure takes @ID.
                cmd.Parameters.AddWithValue("@ANAID", _id);

                rdr = cmd.ExecuteReader();
                // With several member rows, each overwrites the previous and the last one wins;
                // with none, every property keeps its default.
                while (rdr.Read())
                {
                    ID = rdr["ID"].ToString();
                    Status = rdr["STATUS"].ToString();
                    Type = rdr["MEMBER_TYPE"].ToString();

                    Company = rdr["COMPANY"].ToString();
                    Website = rdr["WEBSITE"].ToString();
                    COID = rdr["CO_ID"].ToString();


                    // ToString on a DBNull column yields an empty string, so a missing COMPANY or
                    // CO_ID counts as empty here. Either value makes the member a club when
                    // MEMBER_TYPE is "C" and a dealer otherwise: CO_ID "123" with type "M" sets
                    // isDealer only.
                    if (Company != null && Company != "" && Type != "C")
                    {
                        this.isDealer = true;
                    }
                    if (COID != null && COID != "" && Type != "C")
                    {
                        this.isDealer = true;
                    }

                    if (Company != null && Company != "" && Type == "C")
                    {
                        this.isClub = true;
                    }
                    if (COID != null && COID != "" && Type == "C")
                    {
                        this.isClub = true;
                    }

                    FirstName = rdr["FIRST_NAME"].ToString();
                    MiddleName = rdr["MIDDLE_NAME"].ToString();
                    LastName = rdr["LAST_NAME"].ToString();

                    // Typed date reads are guarded by DBNull checks because GetDateTime throws on
                    // null, which would end the whole load through the outer catch.
                    if (rdr["PAID_THRU"] != System.DBNull.Value)
                    {
                        PaidThru = rdr.GetDateTime(rdr.GetOrdinal("PAID_THRU"));
                    }

                    if (rdr["JOIN_DATE"] != System.DBNull.Value)
                    {
                        JoinDate = rdr.GetDateTime(rdr.GetOrdinal("JOIN_DATE"));
                    }

                    if (rdr["BIRTH_DATE"] != System.DBNull.Value)
                    {
                        BirthDate = rdr.GetDateTime(rdr.GetOrdinal("BIRTH_DATE"));
                    }

                    City = rdr["CITY"].ToString();
                    Country = rdr["COUNTRY"].ToString();
                    County = rdr["COUNTY"].ToString();
                    ZipCode = rdr["ZIP"].ToString();
                    Email = rdr["EMAIL"].ToString();
                    WorkPhone = rdr["WORK_PHONE"].ToString();
                    HomePhone = rdr["HOME_PHONE"].ToString();
                    Fax = rdr["FAX"].ToString();

                    if (rdr["DATE_ADDED"] != System.DBNull.Value)
                    {
                        // This value goes through its string form, so Convert.ToDateTime parses it
                        // with the current culture.
                        DateAdded = Convert.ToDateTime(rdr["DATE_ADDED"].ToString());
                    }

                    if (rdr["LAST_UPDATED"] != System.DBNull.Value)
                    {
                        LastUpdated = Convert.ToDateTime(rdr["LAST_UPDATED"].ToString());
                    }
                    
                    UpdatedBy = rdr["UPDATED_BY"].ToString();

                }

                // Second set: one addressType per row, appended in the order the procedure returns
                // them.
                rdr.NextResult();
                while (rdr.Read())
                {
                    addressType address = new addressType();
                    address.Purpose = rdr["Purpose"].ToString();
                    address.Address1 = rdr["Address_1"].ToString();
                    address.Address2 = rdr["Address_2"].ToString();
                    address.Address3 = rdr["Address_3"].ToString();
                    address.City = rdr["City"].ToString();
                    address.State = rdr["State_Province"].ToString();
                    address.Zip = rdr["Zip"].ToString();
                    address.County = rdr["County"].ToString();
                    address.Country = rdr["Country"].ToString();
                    address.mailBarCode = rdr["Bar_code"].ToString();
                    address.Phone = rdr["Phone"].ToString();
                    address.Fax = rdr["Fax"].ToString();
                    address.TollFree = rdr["Toll_Free"].ToString();
                    // Only an exact 1 sets a flag; 0 or any other number leaves it false. A null
                    // here makes Convert.ToInt32 throw, ending the load through the outer catch.
                    if (Convert.ToInt32(rdr["Preferred_Mail"]) == 1)
                    {address.isPreferredMail = true;}
                    if (Convert.ToInt32(rdr["Preferred_Bill"]) == 1)
                    {address.isPreferredBill = true;}

                    if (rdr["LAST_UPDATED"] != System.DBNull.Value)
                    {
                        address.LastUpdated = Convert.ToDateTime(rdr["LAST_UPDATED"].ToString());
                    }

                    addressList.Add(address);
                }





                // Third set: web login; as with the member row, the last row's values are kept.
                rdr.NextResult();
                while (rdr.Read())
                {
                    webLogin = rdr["WEB_LOGIN"].ToString();

                    // PASSWORD counts as present only when it is both non-null and non-empty.
                    if (rdr["PASSWORD"] != System.DBNull.Value && rdr["PASSWORD"].ToString() != "")
                    {
                        this.hasPassword = true;
                    }

                    if (rdr["EXPIRATION_DATE"] != System.DBNull.Value)
                    {
                        expireDate = Convert.ToDateTime(rdr["EXPIRATION_DATE"].ToString());
                    }

                    if (rdr["LAST_LOGIN"] != System.DBNull.Value)
                    {
                        lastLogin = Convert.ToDateTime(rdr["LAST_LOGIN"].ToString());
                    }





                }

                // The fourth and fifth sets are read and discarded; dropping these NextResult
                // calls would shift every later set onto the wrong loop.
                rdr.NextResult();
                while (rdr.Read())
                { 
                }

                rdr.NextResult();
                while (rdr.Read())
                { 
                }



                rdr.NextResult();
                while (rdr.Read())
                {
                    // Only the last row's COUNT survives if more than one row is returned.
                    totalOrderCount = Convert.ToInt32(rdr["COUNT"]);
                }


                // Seventh set: order headers. Each row has its own try, so a row with a null
                // number or a bad date is traced and skipped while the rest still load.
                rdr.NextResult();
                while (rdr.Read())
                {

                    try
                    {
                        orderType order = new orderType();

                        //FROM ORDER_HEADER
                        order.orderNum = Convert.ToInt32(rdr["ORDER_NUMBER"]);
                        order.orderTypeCode = rdr["ORDER_TYPE_CODE"].ToString();
                        order.sourceSystem = rdr["SOURCE_SYSTEM"].ToString();
                        order.batchNum = rdr["BATCH_NUM"].ToString();
                        order.orderStatus = rdr["STATUS"].ToString();
                        if (rdr["ORDER_DATE"] != System.DBNull.Value)
                        {
                            order.orderDate = Convert.ToDateTime(rdr["ORDER_DATE"].ToString());
                        }
                        order.enteredBy = rdr["ENTERED_BY"].ToString();
                        if (rdr["ENTERED_DATE_TIME"] != System.DBNull.Value)
                        {
                            order.enteredDate = Convert.ToDateTime(rdr["ENTERED_DATE_TIME"].ToString());
                        }
                        // Convert.ToInt32 and Convert.ToDecimal throw on DBNull, which lands in
                        // the per-row catch and drops that order.
                        order.invoiceNum = Convert.ToInt32(rdr["INVOICE_NUMBER"]);
                        order.invoiceRef = Convert.ToInt32(rdr["INVOICE_REFERENCE_NUM"]);
                        if (rdr["INVOICE_DATE"] != System.DBNull.Value)
                        {
                            order.invoiceDate = Convert.ToDateTime(rdr["INVOICE_DATE"].ToString());
                        }
                        order.NumLines = Convert.ToInt32(rdr["NUMBER_LINES"]);
                        order.orderNotes = rdr["NOTES"].ToString();

                        order.totalCharges = Convert.ToDecimal(rdr["TOTAL_CHARGES"]);
                        order.totalPayments = Convert.ToDecimal(rdr["TOTAL_PAYMENTS"]);


                        //FROM ORDER_LINE
                        order.getorderLines(order.orderNum);

                        // getorderLines has already run, once per header and with orderNum set, by
                        // the time the order joins the list.
                        orderList.Add(order);
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(ex);
                    }


                }

                // Eighth set: receivable transactions, mapped onto the same orderType fields so
                // they sort with real orders. TRANS_NUMBER becomes invoiceNum, AMOUNT becomes
                // totalCharges and INVOICE_CHARGES becomes totalPayments, while orderNum keeps its
                // default.
                rdr.NextResult();
                while (rdr.Read())
                {

                    try
                    {
                        orderType order = new orderType();

                        //FROM AR_TRANS
                        order.orderTypeCode = rdr["PROD_TYPE"].ToString();
                        order.batchNum = rdr["BATCH_NUM"].ToString();
                        if (rdr["TRANSACTION_DATE"] != System.DBNull.Value)
                        {
                            order.orderDate = Convert.ToDateTime(rdr["TRANSACTION_DATE"].ToString());
                        }
                        order.enteredBy = rdr["ENTERED_BY"].ToString();
                        if (rdr["DATE_ENTERED"] != System.DBNull.Value)
                        {
                            order.enteredDate = Convert.ToDateTime(rdr["DATE_ENTERED"].ToString());
                        }

                        order.invoiceNum = Convert.ToInt32(rdr["TRANS_NUMBER"]);
                        order.invoiceRef = Convert.ToInt32(rdr["INVOICE_REFERENCE_NUM"]);
                        if (rdr["EFFECTIVE_DATE"] != System.DBNull.Value)
                        {
                            order.invoiceDate = Convert.ToDateTime(rdr["EFFECTIVE_DATE"].ToString());
                        }
                        order.orderNotes = rdr["ACTION_CODES"].ToString();
                        order.totalCharges = Convert.ToDecimal(rdr["AMOUNT"]);
                        order.totalPayments = Convert.ToDecimal(rdr["INVOICE_CHARGES"]);
                        order.totalCredits = Convert.ToDecimal(rdr["INVOICE_CREDITS"]);
                        // Each transaction gets exactly one line, built from its product code and
                        // description.
                        order.orderLines.Add(new orderLines(1, rdr["PRODUCT_CODE"].ToString(), rdr["DESCRIPTION"].ToString(), 0, 0));

                        orderList.Add(order);
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(ex);
                    }


                }


                // An ascending sort followed by Reverse gives newest first. An order with no date
                // keeps DateTime.MinValue and lands at the end; List.Sort is not stable, so orders
                // sharing a date have no fixed relative order.
                orderList.Sort(delegate(orderType o1, orderType o2)
                {
                    return o1.orderDate.CompareTo(o2.orderDate);
                });

                orderList.Reverse();
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the connection is closed even when the
                // rethrow above fires.
                if (conn != null)
                    conn.Close();
                if (rdr != null)
                    rdr.Close();
            }
        }
    }

}
