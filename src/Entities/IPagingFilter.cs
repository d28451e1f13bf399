/*
 * Paging input: a page number, a sort property name and an ascending flag.
 */
namespace Lorvevia.Core.Entities;

public interface IPagingFilter
{
    int Page { get; set; }
    string PropertyName { get; set; }
    bool Asc { get; set; }
}
