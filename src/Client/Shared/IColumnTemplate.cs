/*
 * Column contract: exposes PFSTColumn data and takes FilterPair filter values.
 */
using shared.PFST;

namespace manager.client.Shared;

public interface IColumnTemplate {
    PFSTColumn Data { get; }
    void SetFilterValues(List<FilterPair> values);
}
