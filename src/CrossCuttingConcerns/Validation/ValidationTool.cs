using FluentValidation;

namespace Lorvevia.Core.CrossCuttingConcerns.Validation;

public static class ValidationTool
{
    /// <summary>
    /// Throws a ValidationException carrying the errors when the entity is not valid.
    /// </summary>
    public static void Validate(IValidator validator, object entity)
    {
        var result = validator.Validate(new ValidationContext<object>(entity));
        if (!result.IsValid)
            throw new ValidationException(result.Errors);
    }
}
