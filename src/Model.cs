/*
 * Entity Framework context and entity classes behind the service's queries, built database-first:
 * the context takes its connection string and mapping from the configuration entry named
 * NoMoreAdsEntities. Each DbSet exposes one table that Service1 queries through LINQ and adds rows
 * to.
 */
namespace WcfNoMoreAds
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;

    #region Y_2021_3_22 Model, To add another table ip2nationCountries
    public class NoMoreAdsEntities : DbContext
    {
        public NoMoreAdsEntities()
            : base("name=NoMoreAdsEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here is the Entity Framework database-first convention: the model must come
            // from the mapping named in the connection string, and a code-first model build fails
            // at once instead.
            throw new UnintentionalCodeFirstException();
        }
        public DbSet<ip2nationCountries> ip2nationCountries { get; set; }
        public DbSet<user> users { get; set; }
        public DbSet<payment_details> payment_details { get; set; }

    }

    /// <summary>
    /// Service1 matches code against the lowercased country code from its lookup service and stores
    /// the matching countryid on newly created users.
    /// </summary>
    public class ip2nationCountries
    {
        public int countryid { get; set; }
        public string code { get; set; }
        public string iso_code_2 { get; set; }
        public string iso_code_3 { get; set; }
        public string iso_country { get; set; }
        public string country { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public Nullable<int> topCountry { get; set; }
    }

    public class payment_details
    {
        public int paymentid { get; set; }
        public string CheckoutId { get; set; }
        public string PlanId { get; set; }
        public Nullable<int> OrderId { get; set; }
        public Nullable<System.DateTime> OrderDate { get; set; }
        public string CustomerEmail { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// paymentDetails compares this value at day precision, for the same userid and OrderId, to
        /// decide whether an incoming payment is already recorded.
        /// </summary>
        public Nullable<System.DateTime> NextCheckDate { get; set; }
        public Nullable<int> userid { get; set; }
        public Nullable<int> gatewayid { get; set; }
        public string LicenceKey { get; set; }
        public string source { get; set; }
        public string campaign { get; set; }
        public string pixel { get; set; }
        public string medium { get; set; }
        /// <summary>
        /// Stored as int flags copied straight from the request; getDetails later returns IsTest
        /// and IsTrial from the latest row.
        /// </summary>
        public int IsTrial { get; set; }
        public int IsTest { get; set; }
        public int IsRenewal { get; set; }
        public string pubid { get; set; }
        public string tid { get; set; }
    }
    #endregion
}
