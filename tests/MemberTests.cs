/*
 * Seeds a member's name, addresses, web login, orders with lines and an AR transaction, then
 * checks what the Member constructor loads from them. Another test checks that a load with a bad
 * address throws, and that a load whose order line has no price still returns. Neither load may
 * keep a connection open. A third checks that an unknown ID gives an empty member rather than an
 * exception.
 */
using System;
using System.Linq;
using EvraNix.Members;
using Xunit;

namespace EvraNix.Tests
{
    public class MemberTests
    {
        [Fact]
        public void MemberLoadsProfileAddressesLoginAndOrders()
        {
            // Deletes come first so reruns start clean. Order lines are inserted out of number
            // order, and the AR transaction is dated between the two orders, so the sorting below
            // is tested.
            Db.Run(new imisDB().ConnectionString, @"
                DELETE FROM Name WHERE ID = 'T101';
                DELETE FROM Name_Address WHERE ID = 'T101';
                DELETE FROM Name_Security WHERE ID = 'T101';
                DELETE FROM Orders WHERE ST_ID = 'T101';
                DELETE FROM Order_Lines WHERE ORDER_NUMBER IN (91011, 91012);
                DELETE FROM Trans WHERE ST_ID = 'T101';
                INSERT INTO Name (ID, STATUS, MEMBER_TYPE, COMPANY, FIRST_NAME, LAST_NAME, JOIN_DATE, PAID_THRU, CITY, EMAIL)
                    VALUES ('T101', 'A', 'R', 'Smith Coins', 'Ann', 'Smith', '2001-05-01', '2027-12-31', 'Dayton', 'ann@example.com');
                INSERT INTO Name_Address (ID, Purpose, Address_1, City, State_Province, Zip, Preferred_Mail, Preferred_Bill)
                    VALUES ('T101', 'Home', '1 Elm St', 'Dayton', 'OH', '45402', 1, 0);
                INSERT INTO Name_Address (ID, Purpose, Address_1, City, State_Province, Zip, Preferred_Mail, Preferred_Bill)
                    VALUES ('T101', 'Shop', '9 Main St', 'Dayton', 'OH', '45403', 0, 1);
                INSERT INTO Name_Security (ID, WEB_LOGIN, PASSWORD) VALUES ('T101', 'asmith', 'secret');
                INSERT INTO Orders (ORDER_NUMBER, ST_ID, ORDER_TYPE_CODE, STATUS, ORDER_DATE, INVOICE_NUMBER, INVOICE_REFERENCE_NUM,
                    INVOICE_DATE, NUMBER_LINES, TOTAL_CHARGES, TOTAL_PAYMENTS)
                    VALUES (91011, 'T101', 'MEM', 'C', '2025-01-10', 501, 501, '2025-01-10', 2, 60, 60);
                INSERT INTO Orders (ORDER_NUMBER, ST_ID, ORDER_TYPE_CODE, STATUS, ORDER_DATE, INVOICE_NUMBER, INVOICE_REFERENCE_NUM,
                    INVOICE_DATE, NUMBER_LINES, TOTAL_CHARGES, TOTAL_PAYMENTS)
                    VALUES (91012, 'T101', 'SHOP', 'C', '2026-06-01', 502, 502, '2026-06-01', 3, 125.5, 100);
                INSERT INTO Order_Lines VALUES (91011, 2, 'BOOK', 'Guide', 1, 20, 5);
                INSERT INTO Order_Lines VALUES (91011, 1, 'DUES', 'Dues', 1, 40, 0);
                INSERT INTO Order_Lines VALUES (91012, 3, 'PIN', 'Pin', 2, 5, 1);
                INSERT INTO Order_Lines VALUES (91012, 1, 'COIN', 'Coin', 1, 100, 70);
                INSERT INTO Order_Lines VALUES (91012, 2, 'CASE', 'Case', 1, 15.5, 4);
                INSERT INTO Trans (ST_ID, TRANS_NUMBER, PROD_TYPE, TRANSACTION_DATE, INVOICE_REFERENCE_NUM, EFFECTIVE_DATE,
                    AMOUNT, INVOICE_CHARGES, INVOICE_CREDITS, PRODUCT_CODE, DESCRIPTION)
                    VALUES ('T101', 7001, 'PAY', '2025-09-15', 501, '2025-09-15', 60, 60, 0, 'PAYMENT', 'Check');");

            Member m = new Member("T101");

            Assert.Equal("Ann", m.FirstName);
            Assert.Equal("Smith Coins", m.Company);
            Assert.Equal(new DateTime(2001, 5, 1), m.JoinDate);
            Assert.True(m.isDealer);
            Assert.False(m.isClub);
            // Addresses are sorted here so the check does not depend on the order they load in.
            Assert.Equal(new[] { "Home", "Shop" }, m.addressList.Select(a => a.Purpose).OrderBy(p => p));
            Assert.True(m.addressList.Single(a => a.Purpose == "Home").isPreferredMail);
            Assert.False(m.addressList.Single(a => a.Purpose == "Shop").isPreferredMail);
            Assert.Equal("asmith", m.webLogin);
            // webLogin and hasPassword both come from the Name_Security row seeded above.
            Assert.True(m.hasPassword);
            // Counts the two Orders rows only, while orderList also holds the Trans row and so has
            // three entries.
            Assert.Equal(2, m.totalOrderCount);

            // orders and the AR transaction, newest first; each order's lines by line number
            Assert.Equal(new[] { 502, 7001, 501 }, m.orderList.Select(o => o.invoiceNum));
            // Lines seeded as 3, 1, 2 come back as 1 COIN, 2 CASE, 3 PIN.
            Assert.Equal(new[] { "COIN", "CASE", "PIN" }, m.orderList[0].orderLines.Select(l => l.prodCode));
            Assert.Equal(125.5m, m.orderList[0].totalCharges);
            // Invoice 501 is last, dated 2025-01-10; its lines, seeded 2 then 1, come back DUES,
            // BOOK.
            Assert.Equal(new[] { "DUES", "BOOK" }, m.orderList[2].orderLines.Select(l => l.prodCode));
            // The transaction appears as entry 7001, its TRANS_NUMBER, dated 2025-09-15 between
            // the two orders, with one line whose code is PAYMENT.
            Assert.Equal("PAYMENT", m.orderList[1].orderLines.Single().prodCode);
        }

        [Fact]
        public void FailedLoadIsThrownAndNoLoadKeepsAConnection()
        {
            // T102's order line has no price, and T103's address has no Preferred_Mail or
            // Preferred_Bill values.
            Db.Run(new imisDB().ConnectionString, @"
                DELETE FROM Name WHERE ID IN ('T102', 'T103');
                DELETE FROM Name_Address WHERE ID = 'T103';
                DELETE FROM Orders WHERE ST_ID = 'T102';
                DELETE FROM Order_Lines WHERE ORDER_NUMBER = 91021;
                INSERT INTO Name (ID, STATUS, LAST_NAME) VALUES ('T102', 'A', 'Price');
                INSERT INTO Orders (ORDER_NUMBER, ST_ID, ORDER_TYPE_CODE, INVOICE_NUMBER, INVOICE_REFERENCE_NUM, NUMBER_LINES,
                    TOTAL_CHARGES, TOTAL_PAYMENTS) VALUES (91021, 'T102', 'SHOP', 601, 601, 1, 10, 10);
                INSERT INTO Order_Lines (ORDER_NUMBER, LINE_NUMBER, PRODUCT_CODE, QUANTITY_ORDERED) VALUES (91021, 1, 'COIN', 1);
                INSERT INTO Name (ID, STATUS, LAST_NAME) VALUES ('T103', 'A', 'Flags');
                INSERT INTO Name_Address (ID, Purpose, Address_1) VALUES ('T103', 'Home', '2 Elm St');");

            // an address without its preferred flags fails the load; an order line without a price fails in getorderLines
            Db.AssertKeepsNoConnection(() =>
            {
                // The missing preferred flags surface as an InvalidCastException thrown out of the
                // constructor.
                Assert.Throws<InvalidCastException>(() => new Member("T103"));
                // Expected to return normally, since an exception here would fail the check, which
                // runs both loads four times and compares open connections.
                new Member("T102");
            });
        }

        [Fact]
        public void UnknownIdGivesAnEmptyMember()
        {
            // No Name row exists for this ID, and the constructor still returns without throwing.
            Member m = new Member("NO-SUCH-ID");

            // ID stays null, and both lists are empty rather than null.
            Assert.Null(m.ID);
            Assert.Empty(m.addressList);
            Assert.Empty(m.orderList);
            Assert.Equal(0, m.totalOrderCount);
        }
    }
}
