/*
 * Plain user record; isactive, add_date and countryid are nullable, so a missing value stays null
 * rather than reading as 0 or DateTime.MinValue.
 */
using System;
using System.Web;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;


namespace WcfNoMoreAds
{
    public class user
    {
        public int userid{ get; set; }

        public string email{ get; set; }

        public string mac_address{ get; set; }

        public short? isactive{ get; set; }

        public DateTime? add_date { get; set; }

        public int? countryid { get; set; }
    }
}
