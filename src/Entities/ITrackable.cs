/*
 * A required creation DateTime plus a nullable update DateTime.
 */
using System;

namespace Lorvevia.Core.Entities;

public interface ITrackable
{
    DateTime CreateDate { get; set; }
    DateTime? UpdateDate { get; set; }
}
