using System.Collections.Generic;
using System.Linq;

namespace ComponentsWPF.Controls
{
    // interface for page control
    public interface IPageControlContract
    {
        /// <summary>
        /// Retrieves the total record count of a given FilterTag.  Null retrieves a record count
        /// of all records.
        /// </summary>
        /// <param name="FilterTag">The FilterType to get a count for.</param>
        /// <returns>The count of records in the given FilterType (null = complete count)</returns>
        uint GetTotalCount(object FilterTag);

        /// <summary>
        /// Retrieves the requested records starting with the specified record in
        /// the chunk that matches the specified FilterType.
        /// </summary>
        /// <param name="StartingIndex">The record # (in context of the specified FilterType) to 
        /// begin collecting.</param>
        /// <param name="NumberOfRecords">The number of records to attempt to collect.</param>
        /// <param name="FilterTag">The FilterType to collect records from. (if not null)</param>
        /// <returns>A collection of the requested size and starting point.</returns>
        ICollection<object> GetRecordsBy(uint StartingIndex, uint NumberOfRecords, object FilterTag);
    }
}
