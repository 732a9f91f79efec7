/*
 * Plain data holder for a licence's check outcome, owner, key, expiry and type, plus the possible
 * outcomes.
 */
using System;

namespace Calredex.LicenceValidator
{
    public enum LicenceResult
    {
        NoKey,
        Valid,
        Invalid,
        Expired,
        Canceled
    }
    public class LicenceData
    {
        /// <summary>
        /// Defaults to NoKey, the enum's zero value, until assigned.
        /// </summary>
        public LicenceResult LicenceResult { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string LicenceKey { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the local time at construction.
        /// </summary>
        public DateTime ExpireDate { get; set; } = DateTime.Now;
        public string LicenceType { get; set; } = string.Empty;
    }
 

}
