/*
 * Plain data record of a location with coordinates, a radius, organization identifiers, an active
 * flag and audit fields. No value is validated.
 */
using System;

namespace ObriMex.Models
{
    public class SafeLocationModel
    {
        public long Id { get; set; }

        public string PlaceId { get; set; }

        public string Location { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public int Radius { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public long OrganizationId { get; set; }

        public string OrganizationCode { get; set; }

        public bool IsActive { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// This is nullable, so records without audit times hold null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? CreatedOn { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime? UpdatedOn { get; set; }
    }
}
