/*
 * Extends a labelled whitelist entry with an Available flag by copying the base fields into a new
 * object, so the flag travels with the entry's data.
 */
using ZenmeLin.Common.Models.Database;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models
{
    public class LabelledWhitelistEntryExt : LabelledWhitelistEntry
    {
        public LabelledWhitelistEntryExt(LabelledWhitelistEntry entry)
        {
            this.Id = entry.Id;
            this.TopLevelDomainId = entry.TopLevelDomainId;
            this.Address = entry.Address;
            this.Created = entry.Created;
            this.Updated = entry.Updated;
            this.Label = entry.Label;
        }

        /// <summary>
        /// Copies the fields through the one-argument constructor and then sets Available, which
        /// that constructor alone leaves false.
        /// </summary>
        public LabelledWhitelistEntryExt(LabelledWhitelistEntry entry, bool available) : this(entry)
        {
            this.Available = available;
        }
        public bool Available { get; set; }
    }
}
