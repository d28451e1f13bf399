namespace Lorvevia.Core.Settings;

public static class LorveviaSettings
{
    /// <summary>
    /// Aspect priorities: a lower number runs outside a higher one, so the secured operation check
    /// comes first, then validation, and the transaction is innermost.
    /// </summary>
    public static class Priorities
    {
        public const int SecuredOperationAspectPriority = 1;
        public const int ValidationAspectPriority = 2;
        public const int TransactionScopeAspectAsyncPriority = 3;
    }
}
