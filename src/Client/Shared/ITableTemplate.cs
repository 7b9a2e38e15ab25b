/*
 * Table contract: AddColumn takes a column template; FilterChanged and OrderChanged await work for
 * a changed column.
 */
using shared.PFST;
using System;
using System.Threading.Tasks;

namespace manager.client.Shared;

public interface ITableTemplate
{
    PFSTColumn AddColumn(IColumnTemplate column);
    Task FilterChanged(IColumnTemplate column);
    Task OrderChanged(IColumnTemplate column);
    PFSTSettings Settings { get; set; }
    Type Type { get; }
}
