/*
 * Entity Framework 6 database-first context that exposes one DbSet per mapped entity class,
 * grouped by the name prefixes tblH_, tblM_, tblT_, vw_ and vwh_, plus a firewall-rule class. A
 * caller constructs it with a connection string, queries or stages changes through the sets, then
 * calls SaveChanges to write everything that instance tracks. The mapping between classes and
 * database objects comes from model metadata named in the connection string, not from code, which
 * is why OnModelCreating refuses to run. Instances share nothing but the database, and DbContext
 * is not thread-safe and holds a connection, so each unit of work should use its own instance and
 * dispose it.
 */
namespace Talberex.Int
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class TalberexEntities : DbContext
    {
        /// <summary>
        /// The string goes straight to DbContext(string), which accepts either a full connection
        /// string or a name=... key into the application's configuration. It must carry Entity
        /// Framework model metadata, meaning an EntityClient string that points at the model's
        /// csdl, ssdl and msl resources. A bare provider string makes EF fall back to Code First,
        /// and the first query then fails in OnModelCreating. No connection is opened here, because
        /// EF builds the model and opens the connection lazily, so a bad string shows up at the
        /// first query, not at construction.
        /// </summary>
        public TalberexEntities(string conn)
            : base(conn)
        {
        }
    
        /// <summary>
        /// EF calls this hook only when it has to build the model from the classes in code.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here makes an accidental Code First start fail loudly on first use instead
            // of quietly deriving a schema from the entity classes. With a metadata connection
            // string EF loads the mapping from the model and never reaches this line.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbSet properties are public with setters so that DbContext can assign each one when the
        /// instance is created, and virtual so that test doubles can override them. Queries through
        /// a set run against the database only when enumerated, and Add and Remove only stage
        /// changes until SaveChanges. tblH_API_Log keeps RequestDate and ResponseDate nullable, so
        /// a row holding a request but no response yet can be stored.
        /// </summary>
        public virtual DbSet<tblH_API_Log> tblH_API_Log { get; set; }
        /// <summary>
        /// Every *_Update history class in this document has the same shape: a long ID, a string
        /// reference to the changed row, PayloadBefore and PayloadAfter strings, a nullable
        /// DateUpdated and an UpdatedBy string. Code that writes one of them can therefore follow
        /// one pattern. The reference column is typed string, not long, so comparisons against it
        /// must use strings.
        /// </summary>
        public virtual DbSet<tblH_Crypto_Exchange_Fee_Update> tblH_Crypto_Exchange_Fee_Update { get; set; }
        public virtual DbSet<tblH_Crypto_Exchange_Rate_Update> tblH_Crypto_Exchange_Rate_Update { get; set; }
        public virtual DbSet<tblH_Disbursement_Update> tblH_Disbursement_Update { get; set; }
        public virtual DbSet<tblH_Gold_Exchange_Fee_Update> tblH_Gold_Exchange_Fee_Update { get; set; }
        public virtual DbSet<tblH_Gold_Exchange_Price_Update> tblH_Gold_Exchange_Price_Update { get; set; }
        public virtual DbSet<tblH_Remittance_AdminFee_Update> tblH_Remittance_AdminFee_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Agent_AdminFee_Update> tblH_Remittance_Agent_AdminFee_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Agent_Rate_Update> tblH_Remittance_Agent_Rate_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Company_AdminFee_Update> tblH_Remittance_Company_AdminFee_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Company_Branch_AdminFee_Update> tblH_Remittance_Company_Branch_AdminFee_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Company_Branch_Rate_Update> tblH_Remittance_Company_Branch_Rate_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Company_Rate_Update> tblH_Remittance_Company_Rate_Update { get; set; }
        public virtual DbSet<tblH_Remittance_Rate_Update> tblH_Remittance_Rate_Update { get; set; }
        public virtual DbSet<tblH_Tracker_URL> tblH_Tracker_URL { get; set; }
        public virtual DbSet<tblH_User_Balance> tblH_User_Balance { get; set; }
        public virtual DbSet<tblH_User_Device> tblH_User_Device { get; set; }
        public virtual DbSet<tblH_User_Login> tblH_User_Login { get; set; }
        public virtual DbSet<tblH_User_PIN> tblH_User_PIN { get; set; }
        public virtual DbSet<tblH_User_Register> tblH_User_Register { get; set; }
        /// <summary>
        /// Each set stands alone in this class. Links such as product to operator or operator to
        /// prefix exist only if the model metadata maps them as associations; otherwise a query
        /// across them needs an explicit join on the key columns.
        /// </summary>
        public virtual DbSet<tblM_Balance> tblM_Balance { get; set; }
        public virtual DbSet<tblM_Bank> tblM_Bank { get; set; }
        public virtual DbSet<tblM_Bank_Account> tblM_Bank_Account { get; set; }
        public virtual DbSet<tblM_Company_VA> tblM_Company_VA { get; set; }
        public virtual DbSet<tblM_Country> tblM_Country { get; set; }
        public virtual DbSet<tblM_Crypto_Exchange> tblM_Crypto_Exchange { get; set; }
        public virtual DbSet<tblM_Crypto_Exchange_Fee> tblM_Crypto_Exchange_Fee { get; set; }
        public virtual DbSet<tblM_Crypto_Exchange_Rate> tblM_Crypto_Exchange_Rate { get; set; }
        public virtual DbSet<tblM_Disbursement> tblM_Disbursement { get; set; }
        public virtual DbSet<tblM_Disbursement_Method> tblM_Disbursement_Method { get; set; }
        public virtual DbSet<tblM_Disbursement_Provider> tblM_Disbursement_Provider { get; set; }
        public virtual DbSet<tblM_Disbursement_Type> tblM_Disbursement_Type { get; set; }
        public virtual DbSet<tblM_Gold_Exchange> tblM_Gold_Exchange { get; set; }
        public virtual DbSet<tblM_Gold_Exchange_Fee> tblM_Gold_Exchange_Fee { get; set; }
        public virtual DbSet<tblM_Gold_Exchange_Price> tblM_Gold_Exchange_Price { get; set; }
        public virtual DbSet<tblM_Payment_Method> tblM_Payment_Method { get; set; }
        public virtual DbSet<tblM_Payment_Method_Instruction_Header> tblM_Payment_Method_Instruction_Header { get; set; }
        public virtual DbSet<tblM_Payment_Method_Instruction_Text> tblM_Payment_Method_Instruction_Text { get; set; }
        public virtual DbSet<tblM_Payment_Provider> tblM_Payment_Provider { get; set; }
        public virtual DbSet<tblM_Payment_Type> tblM_Payment_Type { get; set; }
        public virtual DbSet<tblM_Product> tblM_Product { get; set; }
        public virtual DbSet<tblM_Product_AdminFee> tblM_Product_AdminFee { get; set; }
        public virtual DbSet<tblM_Product_BPJS> tblM_Product_BPJS { get; set; }
        public virtual DbSet<tblM_Product_Electricity> tblM_Product_Electricity { get; set; }
        public virtual DbSet<tblM_Product_Electricity_Type> tblM_Product_Electricity_Type { get; set; }
        public virtual DbSet<tblM_Product_PaketData> tblM_Product_PaketData { get; set; }
        public virtual DbSet<tblM_Product_PaketData_Operator> tblM_Product_PaketData_Operator { get; set; }
        public virtual DbSet<tblM_Product_PaketData_Operator_Prefix> tblM_Product_PaketData_Operator_Prefix { get; set; }
        public virtual DbSet<tblM_Product_PLN> tblM_Product_PLN { get; set; }
        public virtual DbSet<tblM_Product_Pulsa> tblM_Product_Pulsa { get; set; }
        public virtual DbSet<tblM_Product_Pulsa_Operator> tblM_Product_Pulsa_Operator { get; set; }
        public virtual DbSet<tblM_Product_Pulsa_Operator_Prefix> tblM_Product_Pulsa_Operator_Prefix { get; set; }
        public virtual DbSet<tblM_Product_Pulsa_Type> tblM_Product_Pulsa_Type { get; set; }
        public virtual DbSet<tblM_Product_Topup> tblM_Product_Topup { get; set; }
        public virtual DbSet<tblM_Product_Transfer> tblM_Product_Transfer { get; set; }
        public virtual DbSet<tblM_Product_Transfer_Category> tblM_Product_Transfer_Category { get; set; }
        public virtual DbSet<tblM_Product_Voucher> tblM_Product_Voucher { get; set; }
        public virtual DbSet<tblM_Product_Voucher_Provider> tblM_Product_Voucher_Provider { get; set; }
        public virtual DbSet<tblM_Product_Voucher_Type> tblM_Product_Voucher_Type { get; set; }
        public virtual DbSet<tblM_Product_Water> tblM_Product_Water { get; set; }
        public virtual DbSet<tblM_Profession> tblM_Profession { get; set; }
        public virtual DbSet<tblM_Promo_Product_Type> tblM_Promo_Product_Type { get; set; }
        public virtual DbSet<tblM_Remittance> tblM_Remittance { get; set; }
        public virtual DbSet<tblM_Remittance_Agent> tblM_Remittance_Agent { get; set; }
        public virtual DbSet<tblM_Remittance_Agent_AdminFee> tblM_Remittance_Agent_AdminFee { get; set; }
        public virtual DbSet<tblM_Remittance_Agent_Rate> tblM_Remittance_Agent_Rate { get; set; }
        public virtual DbSet<tblM_Remittance_Company> tblM_Remittance_Company { get; set; }
        public virtual DbSet<tblM_Remittance_Company_Branch> tblM_Remittance_Company_Branch { get; set; }
        public virtual DbSet<tblM_Remittance_Company_Branch_Fee> tblM_Remittance_Company_Branch_Fee { get; set; }
        public virtual DbSet<tblM_Remittance_Company_Branch_Rate> tblM_Remittance_Company_Branch_Rate { get; set; }
        public virtual DbSet<tblM_Remittance_Company_Fee> tblM_Remittance_Company_Fee { get; set; }
        public virtual DbSet<tblM_Remittance_Company_Rate> tblM_Remittance_Company_Rate { get; set; }
        public virtual DbSet<tblM_Remittance_Fee> tblM_Remittance_Fee { get; set; }
        public virtual DbSet<tblM_Remittance_Rate> tblM_Remittance_Rate { get; set; }
        public virtual DbSet<tblM_Setting_Sort> tblM_Setting_Sort { get; set; }
        public virtual DbSet<tblM_Tracker_Product> tblM_Tracker_Product { get; set; }
        public virtual DbSet<tblM_Transaction_Type> tblM_Transaction_Type { get; set; }
        public virtual DbSet<tblM_User> tblM_User { get; set; }
        public virtual DbSet<tblM_User_Balance> tblM_User_Balance { get; set; }
        public virtual DbSet<tblM_User_Balance_Backup> tblM_User_Balance_Backup { get; set; }
        public virtual DbSet<tblM_User_Balance_Limit> tblM_User_Balance_Limit { get; set; }
        public virtual DbSet<tblM_User_Bank> tblM_User_Bank { get; set; }
        public virtual DbSet<tblM_User_Beneficiary> tblM_User_Beneficiary { get; set; }
        public virtual DbSet<tblM_User_Country> tblM_User_Country { get; set; }
        public virtual DbSet<tblM_User_Device> tblM_User_Device { get; set; }
        public virtual DbSet<tblM_User_KYC> tblM_User_KYC { get; set; }
        public virtual DbSet<tblM_User_KYC_Option> tblM_User_KYC_Option { get; set; }
        public virtual DbSet<tblM_User_VA> tblM_User_VA { get; set; }
        public virtual DbSet<tblM_VA_Instruction_Header> tblM_VA_Instruction_Header { get; set; }
        public virtual DbSet<tblM_VA_Instruction_Text> tblM_VA_Instruction_Text { get; set; }
        public virtual DbSet<tblM_Version> tblM_Version { get; set; }
        /// <summary>
        /// SaveChanges on one instance writes all pending inserts, updates and deletes across every
        /// set in a single database transaction. For example, a tblT_Transaction row and its
        /// matching per-kind detail row added before one SaveChanges call are committed together.
        /// If any statement fails, none of that call's changes are committed, and the tracked
        /// entities stay in their pending state.
        /// </summary>
        public virtual DbSet<tblT_Callback> tblT_Callback { get; set; }
        /// <summary>
        /// FraudManagementEntities exposes the same entity class. Each context takes its own
        /// connection string, so the two reach the same table only when both strings point at the
        /// same database and both models map the class alike.
        /// </summary>
        public virtual DbSet<tblT_Fraud> tblT_Fraud { get; set; }
        public virtual DbSet<tblT_Information> tblT_Information { get; set; }
        public virtual DbSet<tblT_Information_Flag> tblT_Information_Flag { get; set; }
        public virtual DbSet<tblT_Promo_Banner> tblT_Promo_Banner { get; set; }
        public virtual DbSet<tblT_Promo_Product> tblT_Promo_Product { get; set; }
        public virtual DbSet<tblT_Testing> tblT_Testing { get; set; }
        public virtual DbSet<tblT_Tracker_URL> tblT_Tracker_URL { get; set; }
        public virtual DbSet<tblT_Transaction> tblT_Transaction { get; set; }
        public virtual DbSet<tblT_Transaction_BPJS> tblT_Transaction_BPJS { get; set; }
        public virtual DbSet<tblT_Transaction_Electricity> tblT_Transaction_Electricity { get; set; }
        public virtual DbSet<tblT_Transaction_Geolocation> tblT_Transaction_Geolocation { get; set; }
        public virtual DbSet<tblT_Transaction_PaketData> tblT_Transaction_PaketData { get; set; }
        public virtual DbSet<tblT_Transaction_PLN_Postpaid> tblT_Transaction_PLN_Postpaid { get; set; }
        public virtual DbSet<tblT_Transaction_PLN_Prepaid> tblT_Transaction_PLN_Prepaid { get; set; }
        public virtual DbSet<tblT_Transaction_Pulsa> tblT_Transaction_Pulsa { get; set; }
        public virtual DbSet<tblT_Transaction_Topup> tblT_Transaction_Topup { get; set; }
        public virtual DbSet<tblT_Transaction_Transfer> tblT_Transaction_Transfer { get; set; }
        public virtual DbSet<tblT_Transaction_Transfer_Account> tblT_Transaction_Transfer_Account { get; set; }
        public virtual DbSet<tblT_Transaction_Transfer_To_Account> tblT_Transaction_Transfer_To_Account { get; set; }
        public virtual DbSet<tblT_Transaction_Transfer_To_Bank> tblT_Transaction_Transfer_To_Bank { get; set; }
        public virtual DbSet<tblT_Transaction_Voucher> tblT_Transaction_Voucher { get; set; }
        public virtual DbSet<tblT_Transaction_Water> tblT_Transaction_Water { get; set; }
        public virtual DbSet<tblT_Transaction_Withdraw> tblT_Transaction_Withdraw { get; set; }
        public virtual DbSet<tblT_User_Beneficiary> tblT_User_Beneficiary { get; set; }
        public virtual DbSet<tblT_User_OTP> tblT_User_OTP { get; set; }
        /// <summary>
        /// These sets are declared exactly like the table sets, so the compiler allows Add and
        /// Remove on them. Whether SaveChanges can write them depends on the mapping in the model
        /// metadata, not on anything here. For read-only use, calling AsNoTracking on a query skips
        /// change tracking and snapshot cost.
        /// </summary>
        public virtual DbSet<vw_Bank> vw_Bank { get; set; }
        public virtual DbSet<vw_Crypto_Exchange_Fee> vw_Crypto_Exchange_Fee { get; set; }
        public virtual DbSet<vw_Crypto_Exchange_Rate> vw_Crypto_Exchange_Rate { get; set; }
        public virtual DbSet<vw_Disbursement> vw_Disbursement { get; set; }
        public virtual DbSet<vw_Disbursement_Method> vw_Disbursement_Method { get; set; }
        public virtual DbSet<vw_Gold_Exchange_Fee> vw_Gold_Exchange_Fee { get; set; }
        public virtual DbSet<vw_Gold_Exchange_Price> vw_Gold_Exchange_Price { get; set; }
        public virtual DbSet<vw_Information> vw_Information { get; set; }
        public virtual DbSet<vw_Payment_Method> vw_Payment_Method { get; set; }
        public virtual DbSet<vw_Product_BPJS> vw_Product_BPJS { get; set; }
        public virtual DbSet<vw_Product_Electricity> vw_Product_Electricity { get; set; }
        public virtual DbSet<vw_Product_PaketData> vw_Product_PaketData { get; set; }
        public virtual DbSet<vw_Product_Pulsa> vw_Product_Pulsa { get; set; }
        public virtual DbSet<vw_Product_Remittance> vw_Product_Remittance { get; set; }
        public virtual DbSet<vw_Product_Topup> vw_Product_Topup { get; set; }
        public virtual DbSet<vw_Product_Transfer> vw_Product_Transfer { get; set; }
        public virtual DbSet<vw_Product_Voucher> vw_Product_Voucher { get; set; }
        public virtual DbSet<vw_Product_Water> vw_Product_Water { get; set; }
        public virtual DbSet<vw_Promo_Banner> vw_Promo_Banner { get; set; }
        public virtual DbSet<vw_Promo_Product> vw_Promo_Product { get; set; }
        public virtual DbSet<vw_Remittance_AdminFee_Update> vw_Remittance_AdminFee_Update { get; set; }
        public virtual DbSet<vw_Remittance_Fee> vw_Remittance_Fee { get; set; }
        public virtual DbSet<vw_Remittance_Rate> vw_Remittance_Rate { get; set; }
        public virtual DbSet<vw_Tracker_URL> vw_Tracker_URL { get; set; }
        public virtual DbSet<vw_Transaction> vw_Transaction { get; set; }
        public virtual DbSet<vw_Transaction_BPJS> vw_Transaction_BPJS { get; set; }
        public virtual DbSet<vw_Transaction_Electricity> vw_Transaction_Electricity { get; set; }
        public virtual DbSet<vw_Transaction_PaketData> vw_Transaction_PaketData { get; set; }
        public virtual DbSet<vw_Transaction_Pulsa> vw_Transaction_Pulsa { get; set; }
        public virtual DbSet<vw_Transaction_Topup> vw_Transaction_Topup { get; set; }
        public virtual DbSet<vw_Transaction_Transfer> vw_Transaction_Transfer { get; set; }
        public virtual DbSet<vw_Transaction_Transfer_Account> vw_Transaction_Transfer_Account { get; set; }
        public virtual DbSet<vw_Transaction_Voucher> vw_Transaction_Voucher { get; set; }
        public virtual DbSet<vw_Transaction_Water> vw_Transaction_Water { get; set; }
        public virtual DbSet<vw_Transaction_Withdraw> vw_Transaction_Withdraw { get; set; }
        public virtual DbSet<vw_User> vw_User { get; set; }
        public virtual DbSet<vw_User_Balance> vw_User_Balance { get; set; }
        public virtual DbSet<vw_User_Bank> vw_User_Bank { get; set; }
        public virtual DbSet<vw_User_Beneficiary> vw_User_Beneficiary { get; set; }
        public virtual DbSet<vw_User_Country> vw_User_Country { get; set; }
        public virtual DbSet<vw_User_KYC> vw_User_KYC { get; set; }
        /// <summary>
        /// These sets pair by name with the tblH_ *_Update sets. The pairing exists only in the
        /// naming, because this class declares no link between any set and another.
        /// </summary>
        public virtual DbSet<vwh_Crypto_Exchange_Fee_Update> vwh_Crypto_Exchange_Fee_Update { get; set; }
        public virtual DbSet<vwh_Crypto_Exchange_Rate_Update> vwh_Crypto_Exchange_Rate_Update { get; set; }
        public virtual DbSet<vwh_Disbursement_Update> vwh_Disbursement_Update { get; set; }
        public virtual DbSet<vwh_Gold_Exchange_Fee_Update> vwh_Gold_Exchange_Fee_Update { get; set; }
        public virtual DbSet<vwh_Gold_Exchange_Price_Update> vwh_Gold_Exchange_Price_Update { get; set; }
        public virtual DbSet<vwh_Remittance_AdminFee_Update> vwh_Remittance_AdminFee_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Agent_AdminFee_Update> vwh_Remittance_Agent_AdminFee_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Agent_Rate_Update> vwh_Remittance_Agent_Rate_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Company_AdminFee_Update> vwh_Remittance_Company_AdminFee_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Company_Branch_AdminFee_Update> vwh_Remittance_Company_Branch_AdminFee_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Company_Branch_Rate_Update> vwh_Remittance_Company_Branch_Rate_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Company_Rate_Update> vwh_Remittance_Company_Rate_Update { get; set; }
        public virtual DbSet<vwh_Remittance_Rate_Update> vwh_Remittance_Rate_Update { get; set; }
        public virtual DbSet<vwh_Tracker_URL> vwh_Tracker_URL { get; set; }
        /// <summary>
        /// These last two sets break the alphabetical order of the others. Declaration order has no
        /// effect on mapping or on how DbContext initializes the sets.
        /// </summary>
        public virtual DbSet<database_firewall_rules> database_firewall_rules { get; set; }
        /// <summary>
        /// Like every set, it is assigned by DbContext on construction and needs a matching entity
        /// in the model metadata, or EF throws when the set is first used.
        /// </summary>
        public virtual DbSet<tblH_User_PIN_Lock> tblH_User_PIN_Lock { get; set; }
    }
}
