/*
 * Holds an order header and its lines, and fills the lines from the database by order number. A
 * caller creates an orderType and sets its header fields itself, then calls getorderLines. That
 * method runs one stored procedure, builds an orderLines object per returned row, appends each to
 * the orderLines list and sorts the list by line number. Nothing here computes the header totals.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvraNix.Members
{
    public class orderType
    {
        #region Static Definitions
        public int orderNum { get; set; }
        public string orderTypeCode { get; set; }
        public string orderStatus { get; set; }
        public string sourceSystem { get; set; }
        public string batchNum { get; set; }
        public DateTime orderDate { get; set; }
        public DateTime enteredDate { get; set; }
        public string enteredBy { get; set; }
        public int invoiceRef { get; set; }
        public int invoiceNum { get; set; }
        public DateTime invoiceDate { get; set; }
        public int NumLines { get; set; }
        public string orderNotes { get; set; }
        public decimal totalCharges { get; set; }
        public decimal totalPayments { get; set; }
        public decimal totalCredits { get; set; }

        /// <summary>
        /// Starts empty and is filled only by getorderLines; it is never cleared, so each call
        /// appends the rows again.
        /// </summary>
        public List<orderLines> orderLines = new List<orderLines>();
        #endregion

        #region functions
        public orderType()
        {
            
        }

        public void getorderLines(int orderNumber)
        {
            SqlConnection cnn = null;
            SqlDataReader rdr = null;
            //Get DB info
            imisDB db = new imisDB();
            try
            {
                cnn = new SqlConnection(db.ConnectionString);
                cnn.Open();
                SqlCommand cmd = new SqlCommand("DRALEFEN_getOrderLinesByID", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The number is sent as text, so the procedure receives a string such as "1042"
                // rather than an int.
                cmd.Parameters.AddWithValue("@OrderNum", orderNumber.ToString());
                rdr = cmd.ExecuteReader();
                // After the loop the list is sorted ascending by lineNum, so rows read as 3,1,2
                // end as 1,2,3; List.Sort is not stable, so lines sharing a number may swap.
                while (rdr.Read())
                {
                    orderLines line = new orderLines();
                    // Convert.ToInt32 and Convert.ToDecimal throw on a DBNull column, which stops
                    // the read with the list partly filled; null string columns become empty
                    // strings.
                    line.lineNum = Convert.ToInt32(rdr["LINE_NUMBER"]);
                    line.prodCode = rdr["PRODUCT_CODE"].ToString();
                    line.desc = rdr["DESCRIPTION"].ToString();
                    line.quantity_ordered = Convert.ToInt32(rdr["QUANTITY_ORDERED"]);
                    line.price = Convert.ToDecimal(rdr["UNIT_PRICE"]);
                    line.cost = Convert.ToDecimal(rdr["UNIT_COST"]);
                    orderLines.Add(line);                
                }

                //we want to sort the lines to get them in the right order
                this.orderLines.Sort((o1, o2) => o1.lineNum.CompareTo(o2.lineNum));
            }
            finally
            {
                // Runs even when the query throws; the connection is closed before the reader.
                if (cnn != null)
                    cnn.Close();
                if (rdr != null)
                    rdr.Close();
            }
        }

        #endregion
    
    }

    public class orderLines
    {
        #region Definitions
        public int lineNum { get; set; }
        public string prodCode { get; set; }
        public string desc { get; set; }
        public int quantity_ordered { get; set; }
        public decimal price { get; set; }
        public decimal cost { get; set; }
        #endregion

        #region functions

        public orderLines() { }
        /// <summary>
        /// Leaves quantity_ordered at 0, since this constructor takes no quantity.
        /// </summary>
        public orderLines(int _lineNum, string _prodCode, string _desc, decimal _price, decimal _cost)
        {
            lineNum = _lineNum;
            prodCode = _prodCode;
            desc = _desc;
            price = _price;
            cost = _cost;
        }
        #endregion

    }
}
