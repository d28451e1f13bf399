/*
 * Adds a read-only payload to IResult; out T allows covariant use.
 */
namespace Lorvevia.Core.Utilities.Results
{
    public interface IDataResult<out T> : IResult
    {
        T Data { get; }
    }
}
