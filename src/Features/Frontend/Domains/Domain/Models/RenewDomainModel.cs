/*
 * Holds a renewal length as a count and a unit, and turns it into a number of days for the
 * renewal.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Numerics;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;

public class RenewDomainModel
{
    public RenewDomainDurationType DurationType { get; set; } = RenewDomainDurationType.Days;

    public int Duration { get; set; }

    public int TotalDays
    {
        get
        {
            // Any unit other than Days counts as years of 365 days; for example, Years with
            // Duration 2 gives 730.
            if (DurationType != RenewDomainDurationType.Days)
                return Duration * 365;
            return Duration;
        }
    }
    
    /// <summary>
    /// A new list is built on each access; it holds Days first and then Years.
    /// </summary>
    public static List<RenewDomainDurationType> DurationTypes 
        => new List<RenewDomainDurationType>()
        {
            RenewDomainDurationType.Days,
            RenewDomainDurationType.Years,
        };
}
