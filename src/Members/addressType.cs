/*
 * Holds one address row for a member. The Member id constructor creates one per row of its address
 * result set, copies each column into these properties and adds the object to addressList. Every
 * property is plain get/set storage with no checks, so values arrive as the database's text forms.
 */
using System;

namespace EvraNix.Members
{
    public class addressType
    {
        private string _Purpose;
        private string _Address1;
        private string _Address2;
        private string _Address3;
        private string _City;
        /// <summary>
        /// Filled from the State_Province column.
        /// </summary>
        private string _State;
        private string _Zip;
        private string _County;
        private string _Country;
        /// <summary>
        /// Filled from the Bar_code column.
        /// </summary>
        private string _mailBarCode;
        private string _Phone;
        private string _TollFree;
        private string _Fax;
        /// <summary>
        /// Stays DateTime.MinValue when LAST_UPDATED is null.
        /// </summary>
        private DateTime _LastUpdated;
        /// <summary>
        /// Set true only when Preferred_Mail is exactly 1; nothing ever sets it back to false.
        /// </summary>
        private bool _isPreferredMail;
        /// <summary>
        /// Set true only when Preferred_Bill is exactly 1.
        /// </summary>
        private bool _isPreferredBill;

        /// <summary>
        /// Free text copied from the Purpose column; nothing here checks or restricts its values.
        /// </summary>
        public string Purpose
        {
            get { return _Purpose; }
            set { _Purpose = value; }
        }

        public string Address1
        {
            get { return _Address1; }
            set { _Address1 = value; }
        }

        public string Address2
        {
            get { return _Address2; }
            set { _Address2 = value; }
        }

        public string Address3
        {
            get { return _Address3; }
            set { _Address3 = value; }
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

        public string Zip
        {
            get { return _Zip; }
            set { _Zip = value; }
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

        public string mailBarCode
        {
            get { return _mailBarCode; }
            set { _mailBarCode = value; }
        }

        public string Phone
        {
            get { return _Phone; }
            set { _Phone = value; }
        }

        public string TollFree
        {
            get { return _TollFree; }
            set { _TollFree = value; }
        }

        public string Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }

        public DateTime LastUpdated
        {
            get { return _LastUpdated; }
            set { _LastUpdated = value; }
        }

        public bool isPreferredMail
        {
            get { return _isPreferredMail; }
            set { _isPreferredMail = value; }
        }

        public bool isPreferredBill
        {
            get { return _isPreferredBill; }
            set { _isPreferredBill = value; }
        }

    }
}
