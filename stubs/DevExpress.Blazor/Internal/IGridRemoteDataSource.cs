// Stand-in for DevExpress Blazor (a commercial component library not served here): the contract
// between the stand-in's grid and a data source that loads its rows from a server.
using System.Collections;

namespace DevExpress.Blazor.Internal
{
    /// <summary>A grid data source whose rows come from a server, loaded on demand.</summary>
    public interface IGridRemoteDataSource
    {
        /// <summary>The type of the rows, used to create a new row in the edit form.</summary>
        Type ItemType { get; }

        /// <summary>Loads all rows from the server.</summary>
        Task<IList> LoadAsync(CancellationToken cancellationToken);
    }
}
