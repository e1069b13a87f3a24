namespace Talberex.Int
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class FraudManagementEntities : DbContext
    {
        /// <summary>
        /// The string goes straight to the DbContext base, so it may be either a connection string
        /// or a "name=" key into the config file's connectionStrings section.
        /// </summary>
        public FraudManagementEntities(string conn)
            : base(conn)
        {
        }
    
        /// <summary>
        /// The model comes from mapping metadata, not Code First. A connection string without that
        /// metadata reaches this method and throws, instead of silently building a different model.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// The same entity class is also exposed by TalberexEntities. An instance tracked here is
        /// not tracked by that context, so each context saves only its own changes.
        /// </summary>
        public virtual DbSet<tblT_Fraud> tblT_Fraud { get; set; }
        public virtual DbSet<tblT_Mutation_Check> tblT_Mutation_Check { get; set; }
        public virtual DbSet<tblT_User_Check> tblT_User_Check { get; set; }
        /// <summary>
        /// Admin rows live only in this context, so any query that joins them to wallet data needs
        /// both contexts.
        /// </summary>
        public virtual DbSet<tblM_Admin> tblM_Admin { get; set; }
    }
}
