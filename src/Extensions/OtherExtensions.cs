namespace Lorvevia.Core.Extensions;

public static class OtherExtensions
{

    /// <summary>
    /// Generate Cache Tag by Class Name
    /// </summary>
    public static string GenerateCacheTag(this Type type)
    {
        var typeName = type.Name;
        //Remove command keywords from the type name
        var keys = new[] { "CommandHandler", "Create", "Update", "Delete", "Internal", "Register" };

        // Each keyword is removed wherever it occurs, case-sensitively and in this order, so
        // CreateOrderCommandHandler becomes Order.
        return keys.Aggregate(typeName, (current, keyword) => current.Replace(keyword, string.Empty));
    }

    public static Type GetInnermostNonGenericType(this Type type)
    {
        if (!type.IsGenericType)
            return type; // Already a non-generic type, return as-is.

        var genericArguments = type.GetGenericArguments();
        // Depth-first, so the first argument's leaf wins: Dictionary<List<int>, string> gives int.
        foreach (var arg in genericArguments)
        {
            var innermost = arg.GetInnermostNonGenericType();
            if (!innermost.IsGenericType)
                return innermost; // Recursively find the innermost non-generic type.
        }


        return type; // If no non-generic type is found, return the original type.
    }
}
