namespace Lorvevia.Core.Utilities.Results
{
    /// <summary>
    /// Bütün sonuç nesneleri icin success ve message olceklerini zorunlu kılıyor
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Bir statündir
        /// true | false
        /// </summary>
        bool Success { get; }
        /// <summary>
        /// Get operasyonlarında öneri işlevi gorur
        /// </summary>
        string Message { get; }
    }
}
