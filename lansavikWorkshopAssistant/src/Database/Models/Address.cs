using SQLite;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database.Models
{
    /// <summary>
    /// Represents a physical address.
    /// </summary>
    [DebuggerDisplay("{ID}: {Name}")]
    public class Address : Row
    {
        #region "  Fields & Properties  "

        #region "   ID (Primary Key)    "

        int m_intID;
        /// <summary>
        /// Gets the unique identifier for the address.
        /// </summary>
        [PrimaryKey, NotNull]
        public int ID
        {
            get { return m_intID; }
            // The extra false argument is passed only for the key property; other setters use the
            // default.
            set { SetValue(ref m_intID, value, nameof(ID), false); }
        }
        #endregion

        #region "   Item Location ID    "

        int m_intItemLocationID;
        /// <summary>
        /// Gets the unique identifier for the item location where the address is tied.
        /// </summary>
        [NotNull]
        public int ItemLocationID
        {
            get { return m_intItemLocationID; }
            set { SetValue(ref m_intItemLocationID, value, nameof(ItemLocationID)); }
        }
        #endregion

        #region "   Name                "

        string m_strName;
        /// <summary>
        /// Gets or sets the name of the address.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            set { SetValue(ref m_strName, value, nameof(Name)); }
        }
        #endregion

        #region "   Line 1              "

        string m_strLine1;
        /// <summary>
        /// Gets or set the first line of the address. (Typically the business name)
        /// </summary>
        public string Line1
        {
            get { return m_strLine1; }
            set { SetValue(ref m_strLine1, value, nameof(Line1)); }
        }
        #endregion

        #region "   Line 2              "

        string m_strLine2;
        /// <summary>
        /// Gets or set the second line of the address.
        /// </summary>
        public string Line2
        {
            get { return m_strLine2; }
            set { SetValue(ref m_strLine2, value, nameof(Line2)); }
        }
        #endregion

        #region "   Line 3              "

        string m_strLine3;
        /// <summary>
        /// Gets or set the third line of the address.
        /// </summary>
        public string Line3
        {
            get { return m_strLine3; }
            set { SetValue(ref m_strLine3, value, nameof(Line3)); }
        }
        #endregion

        #region "   Line 4              "

        string m_strLine4;
        /// <summary>
        /// Gets or set the fourth line of the address.
        /// </summary>
        public string Line4
        {
            get { return m_strLine4; }
            set { SetValue(ref m_strLine4, value, nameof(Line4)); }
        }
        #endregion

        #region "   Postcode            "

        string m_strPostcode;
        /// <summary>
        /// Gets or set the postcode of the address.
        /// </summary>
        public string Postcode
        {
            get { return m_strPostcode; }
            set { SetValue(ref m_strPostcode, value, nameof(Postcode)); }
        }
        #endregion

        #region "   Country             "

        string m_strCountry;
        /// <summary>
        /// Gets or set the country of the address.
        /// </summary>
        public string Country
        {
            get { return m_strCountry; }
            set { SetValue(ref m_strCountry, value, nameof(Country)); }
        }
        #endregion

        #region "   First Name          "

        string m_strFirstName;
        /// <summary>
        /// Gets or set the first name of the main contact of the address.
        /// </summary>
        public string FirstName
        {
            get { return m_strFirstName; }
            set { SetValue(ref m_strFirstName, value, nameof(FirstName)); }
        }
        #endregion

        #region "   Surname             "

        string m_strSurname;
        /// <summary>
        /// Gets or set the surname of the main contact of the address.
        /// </summary>
        public string Surname
        {
            get { return m_strSurname; }
            set { SetValue(ref m_strSurname, value, nameof(Surname)); }
        }
        #endregion

        #region "   Job Title           "

        string m_strJobTitle;
        /// <summary>
        /// Get or sets the job title of the main contact of the address.
        /// </summary>
        public string JobTitle
        {
            get { return m_strJobTitle; }
            set { SetValue(ref m_strJobTitle, value, nameof(JobTitle)); }
        }
        #endregion

        #region "   Company Number      "

        string m_strCompanyNumber;
        /// <summary>
        /// Gets or sets the primary office number of the address.
        /// </summary>
        public string CompanyNumber
        {
            get { return m_strCompanyNumber; }
            set { SetValue(ref m_strCompanyNumber, value, nameof(CompanyNumber)); }
        }
        #endregion

        #region "   Mobile              "

        string m_strMobileNumber;
        /// <summary>
        /// Gets or sets the mobile number of the main contact of the address.
        /// </summary>
        public string MobileNumber
        {
            get { return m_strMobileNumber; }
            set { SetValue(ref m_strMobileNumber, value, nameof(MobileNumber)); }
        }
        #endregion

        #region "   Fax                 "

        string m_strFaxNumber;
        /// <summary>
        /// Gets or sets the fax number of the address.
        /// </summary>
        public string FaxNumber
        {
            get { return m_strFaxNumber; }
            set { SetValue(ref m_strFaxNumber, value, nameof(FaxNumber)); }
        }
        #endregion

        #region "   Email               "

        string m_strEmail;
        /// <summary>
        /// Gets or set the email address of the main contact of the address.
        /// </summary>
        public string Email
        {
            get { return m_strEmail; }
            set { SetValue(ref m_strEmail, value, nameof(Email)); }
        }
        #endregion

        #region "   Constructors        "

        /// <summary>
        /// Initializes a new instance of the <see cref="Address"/> class.
        /// </summary>
        public Address() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Address"/> class with specific values.
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="intItemLocationID"></param>
        /// <param name="strName"></param>
        /// <param name="strLine1"></param>
        /// <param name="strLine2"></param>
        /// <param name="strLine3"></param>
        /// <param name="strLine4"></param>
        /// <param name="strPostcode"></param>
        /// <param name="strCountry"></param>
        /// <param name="strFirstName"></param>
        /// <param name="strSurname"></param>
        /// <param name="strJobTitle"></param>
        /// <param name="strCompanyNumber"></param>
        /// <param name="strMobileNumber"></param>
        /// <param name="strFaxNumber"></param>
        /// <param name="strEmail"></param>
        public Address(
            int intID,
            int intItemLocationID,
            string strName,
            string strLine1,
            string strLine2,
            string strLine3,
            string strLine4,
            string strPostcode,
            string strCountry,
            string strFirstName,
            string strSurname,
            string strJobTitle,
            string strCompanyNumber,
            string strMobileNumber,
            string strFaxNumber,
            string strEmail
        ) {
            m_intID = intID;
            m_intItemLocationID = intItemLocationID;
            m_strName = strName;
            m_strLine1 = strLine1;
            m_strLine2 = strLine2;
            m_strLine3 = strLine3;
            m_strLine4 = strLine4;
            m_strPostcode = strPostcode;
            m_strCountry = strCountry;
            m_strFirstName = strFirstName;
            m_strSurname = strSurname;
            m_strJobTitle = strJobTitle;
            m_strCompanyNumber = strCompanyNumber;
            m_strMobileNumber = strMobileNumber;
            m_strFaxNumber = strFaxNumber;
            m_strEmail = strEmail;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Address"/> class with specific values passed over in an object.
        /// </summary>
        /// <param name="aAddress">The address to parse.</param>
        public Address(
            SyveTro.Models.Address aAddress
        ) {
            m_intID = aAddress.ID;
            m_intItemLocationID = aAddress.ItemLocationID;
            m_strName = aAddress.Name;
            m_strLine1 = aAddress.Line1;
            m_strLine2 = aAddress.Line2;
            m_strLine3 = aAddress.Line3;
            m_strLine4 = aAddress.Line4;
            m_strPostcode = aAddress.Postcode;
            m_strCountry = aAddress.Country;
            m_strFirstName = aAddress.FirstName;
            m_strSurname = aAddress.Surname;
            m_strJobTitle = aAddress.JobTitle;
            m_strCompanyNumber = aAddress.CompanyNumber;
            m_strMobileNumber = aAddress.MobileNumber;
            m_strFaxNumber = aAddress.FaxNumber;
            m_strEmail = aAddress.Email;
        }
        #endregion
        #endregion

        /// <summary>
        /// Brings the local address table in line with the list sent by the web service: entries
        /// with a known ID are updated, new IDs are inserted, and local rows whose ID is absent
        /// from the list are removed. The list is treated as the complete set, so an empty list
        /// empties the table.
        /// </summary>
        public static void SyncFromWebService(List<SyveTro.Models.Address> lstSource)
        {
            // Local rows keyed by ID. Adding to it throws if two stored rows share an ID, which
            // the primary key on ID is meant to rule out.
            Dictionary<int, Address> aDict = new Dictionary<int, Address>();
            Dictionary<int, SyveTro.Models.Address> aSource = new Dictionary<int, SyveTro.Models.Address>();
            List<Address> lstRemove = new List<Address>();
            Address aAddress;

            foreach (Address lDB in Database.Addresses)
                aDict.Add(lDB.ID, lDB);

            // Indexes the incoming list by ID so the removal pass can test membership in constant
            // time. A duplicate ID in the incoming list throws here, before any row has been
            // changed.
            foreach (SyveTro.Models.Address lDB in lstSource)
                aSource.Add(lDB.ID, lDB);

            foreach (SyveTro.Models.Address aDB in lstSource)
            {
                if (aDict.ContainsKey(aDB.ID))
                {
                    // Every field is copied onto an existing address so it matches the web
                    // service.
                    aAddress = aDict[aDB.ID];
                    aAddress.ItemLocationID = aDB.ItemLocationID;
                    aAddress.Name = aDB.Name;
                    aAddress.Line1 = aDB.Line1;
                    aAddress.Line2 = aDB.Line2;
                    aAddress.Line3 = aDB.Line3;
                    aAddress.Line4 = aDB.Line4;
                    aAddress.Postcode = aDB.Postcode;
                    aAddress.Country = aDB.Country;
                    aAddress.FirstName = aDB.FirstName;
                    aAddress.Surname = aDB.Surname;
                    aAddress.JobTitle = aDB.JobTitle;
                    aAddress.CompanyNumber = aDB.CompanyNumber;
                    aAddress.MobileNumber = aDB.MobileNumber;
                    aAddress.FaxNumber = aDB.FaxNumber;
                    aAddress.Email = aDB.Email;
                }
                else
                {
                    // Builds the row straight from the web service object so every field is
                    // filled, not just the name.
                    aAddress = new Address(aDB);
                    Database.Addresses.Add(aAddress);

                    // Recorded so a later entry in the same list with this ID would be treated as
                    // an update rather than a second insert.
                    aDict.Add(aAddress.ID, aAddress);
                }
            }

            // Runs after the inserts, so newly added rows are checked as well; they are always in
            // the source set and are kept.
            foreach (Address aDB in Database.Addresses)
            {
                // For example, if the table holds IDs 1, 2 and 3 and the service sends 2, 3 and 4,
                // then 4 is added and 1 is removed.
                if (!aSource.ContainsKey(aDB.ID))
                    lstRemove.Add(aDB);
            }

            // Removal is deferred to a separate list because changing the table while it is being
            // enumerated would break the loop above.
            Database.Addresses.RemoveAll(lstRemove);
            // Changes are written once at the end, after all updates, inserts and removals have
            // been applied to the table.
            Database.Addresses.Save();
        }

        /// <summary>
        /// Gets the Address with the specific ID passed over the method.
        /// </summary>
        /// <param name="intAddressID">The unique ID to search.</param>
        /// <returns></returns>
        public static Address GetByID(int intAddressID)
            => Database.Addresses.Cast<Address>().Where(aAddress => aAddress.ID == intAddressID).FirstOrDefault();

        /// <summary>
        /// Gets the address with a specific ID passed over the method.
        /// </summary>
        /// <param name="intAddressID">The unique identifier to seach search.</param>
        /// <param name="eSource">The IEnumerable to search.</param>
        /// <returns></returns>
        public static Address GetFromList(int intAddressID, IEnumerable<Address> eSource)
            => eSource.Cast<Address>().Where(aAddress => aAddress.ID == intAddressID).FirstOrDefault();
    }
}
