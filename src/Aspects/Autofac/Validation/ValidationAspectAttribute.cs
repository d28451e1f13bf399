/*
 * Validates a method's arguments with a FluentValidation validator before the call runs. The
 * validator type is checked when the attribute is constructed. On each call a new validator
 * instance is created, and each argument whose runtime type exactly matches the validator's entity
 * type is validated.
 */
using System.Linq;
using Castle.DynamicProxy;
using Lorvevia.Core.CrossCuttingConcerns.Validation;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.Messages;
using Lorvevia.Core.Settings;

namespace Lorvevia.Core.Aspects.Autofac.Validation;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class ValidationAspectAttribute : MethodInterceptionAttribute
{
    private readonly Type _validatorType;

    public ValidationAspectAttribute(Type validatorType)
    {
        if (!typeof(FluentValidation.IValidator).IsAssignableFrom(validatorType))
            throw new ArgumentException(AspectMessages.WrongValidationType);

        _validatorType = validatorType;
        Priority = LorveviaSettings.Priorities.ValidationAspectPriority;
    }

    protected override void OnBefore(IInvocation invocation)
    {
        // Requires a public parameterless constructor, and creates a new instance on every call.
        var validator = (FluentValidation.IValidator)Activator.CreateInstance(_validatorType)!;

        if (_validatorType.BaseType == null)
            return;

        // A validator deriving from AbstractValidator<Order> gives Order here.
        var entityType = _validatorType.BaseType.GetGenericArguments()[0];

        // The match is on exact type, so null arguments and subclasses of the entity type are not
        // validated.
        var entities = invocation.Arguments
                                  .Where(t => t?.GetType() == entityType);

        foreach (var entity in entities)
            ValidationTool.Validate(validator, entity);
    }
}
