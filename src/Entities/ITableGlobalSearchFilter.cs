/*
 * Table query input: a First and Rows window, a sort field and int order, search text and
 * PropertyField names.
 */
using System.Collections.Generic;

namespace Lorvevia.Core.Entities;

public interface ITableGlobalSearchFilter
{
    int First { get; set; }

    int Rows { get; set; }

    string SortField { get; set; }

    int SortOrder { get; set; }

    string SearchText { get; set; }

    List<string> PropertyField { get; set; }
}
