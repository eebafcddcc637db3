/*
 * Lists the two duration units, days or years.
 */
namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;

public enum RenewDomainDurationType
{
    Days,
    Years
}
