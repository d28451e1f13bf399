/*
 * Reads and writes IConvertible parameter values by string key. Values can be scoped by tenant and
 * organization ids that default to -1, and reads take a defaultValue and a createIfNotExists flag.
 */
using System.Threading.Tasks;

namespace Lorvevia.Core.Services;

public interface IParameterService
{
    Task<T> GetParameterAsync<T>(string key, T defaultValue, bool createIfNotExists = false)
        where T : IConvertible;
    Task<T> GetParameterAsync<T>(string key, T defaultValue, long tenantId = -1, long organizationId = -1,
        bool createIfNotExists = false) where T : IConvertible;

    Task SetParameterAsync<T>(string key, T value, long tenantId = -1, long organizationId = -1)
        where T : IConvertible;
}
