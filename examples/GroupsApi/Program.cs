// The library's caller, in short: groups stored in PostgreSQL through the core's repository, added
// through a service whose aspects validate the group and wrap the save in a transaction.
using Castle.DynamicProxy;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Lorvevia.Core.Aspects.Autofac.Transaction;
using Lorvevia.Core.Aspects.Autofac.Validation;
using Lorvevia.Core.DataAccess;
using Lorvevia.Core.DataAccess.EntityFramework;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos;
using Lorvevia.Core.Entities.Events;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;
using Lorvevia.Core.Utilities.Results;

// CoreModule registers each core class that has a lifetime marker under itself and its interfaces,
// which is how IApiResponseFactory resolves to ApiResponseFactory below.
var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDependencyResolvers(builder.Configuration, [new CoreModule()]);
// MediatR scans this assembly, so GroupCreatedHandler is found as the handler of GroupCreated.
builder.Services.AddMediatR(config => config.RegisterServicesFromAssemblyContaining<Program>());
// This overload is given the provider, so the interceptor is taken from the container when the
// context's options are built.
builder.Services.AddDbContext<ExampleDbContext>((provider, options) => options
    .UseNpgsql(builder.Configuration.GetConnectionString("Default"))
    .AddInterceptors(provider.GetRequiredService<DispatchDomainEventsInterceptor>()));
builder.Services.AddScoped<IGroupRepository, GroupRepository>();
// GroupService is registered as itself only to serve as the proxy's target; resolving it directly
// skips its aspects.
builder.Services.AddScoped<GroupService>();
builder.Services.AddSingleton<ProxyGenerator>();
// Callers that ask for IGroupService get the proxy, so the aspect attributes on
// GroupService.AddAsync run around each call.
builder.Services.AddScoped<IGroupService>(provider => provider.GetRequiredService<ProxyGenerator>()
    .CreateInterfaceProxyWithTarget<IGroupService>(
        provider.GetRequiredService<GroupService>(),
        new ProxyGenerationOptions { Selector = new AspectInterceptorSelector() }));

var app = builder.Build();
// Aspects resolve services through this static provider, so it is set before the app starts taking
// requests.
ServiceTool.ServiceProvider = app.Services;

long tenantId;
// Runs once at startup in its own scope: it creates the schema if it is absent, then reuses the
// lowest-id tenant or adds one.
using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<ExampleDbContext>();
    context.Database.EnsureCreated();
    var tenant = context.Set<Tenant>().OrderBy(t => t.Id).FirstOrDefault() ?? context.Add(new Tenant()).Entity;
    // The added tenant is saved before its Id is read; when a tenant already exists, nothing is
    // pending.
    context.SaveChanges();
    tenantId = tenant.Id;
}

app.ConfigureCustomExceptionMiddleware();

app.MapPost("/groups", async (NewGroup request, IGroupService groups, IApiResponseFactory responses) =>
{
    // Goes through the proxy; a null Name gets past the null-forgiving operator and is then
    // rejected by GroupValidator's NotEmpty rule.
    var group = await groups.AddAsync(new Group { Name = request.Name!, Description = request.Description, TenantId = tenantId });
    // group.Id is read after AddAsync has saved, so the location names the stored group.
    return Results.Created($"/groups/{group.Id}", responses.CreateSuccessResponse(group, statusCode: 201));
});

app.MapGet("/groups", async (int? pageNumber, int? pageSize, string? filter, string? sort, IGroupRepository groups, IApiResponseFactory responses) =>
{
    var page = await groups.GetListForPagingAsync(new PaginationRequest
    {
        PageNumber = pageNumber ?? 1,
        PageSize = pageSize ?? 0,
        LinqFilterString = filter,
        LinqSortString = sort
    });
    return responses.CreateSuccessResponse(page);
});

app.MapGet("/groups/{id:long}", async (long id, IGroupRepository groups, IApiResponseFactory responses) =>
{
    var group = await groups.GetAsync(g => g.Id == id);
    // A missing group ends here with an exception, so a success response is built only for a group
    // that was found.
    LorveviaApiException.ThrowIfNull(group, $"Group {id} was not found.");
    return responses.CreateSuccessResponse(group);
});

app.Run();

/// <summary>
/// Both fields are nullable, so a missing name binds as null and is stopped by validation.
/// </summary>
public record NewGroup(string? Name, string? Description);

public class ExampleDbContext(DbContextOptions<ExampleDbContext> options) : DbContext(options)
{
    public DbSet<Group> Groups => Set<Group>();
}

public interface IGroupRepository : IEntityRepository<Group>;

public class GroupRepository(ExampleDbContext context) : EfEntityRepositoryBase<Group, ExampleDbContext>(context), IGroupRepository;

public interface IGroupService
{
    Task<Group> AddAsync(Group group);
}

public class GroupService(IGroupRepository groups) : IGroupService
{
    [ValidationAspect(typeof(GroupValidator))]
    [TransactionScopeAspectAsync]
    public async Task<Group> AddAsync(Group group)
    {
        group.CreateDate = DateTime.UtcNow;
        // The event holds this instance, so the handler later reads the Id that the save assigned.
        group.AddDomainEvent(new GroupCreated(group));
        groups.Add(group);
        await groups.SaveChangesAsync();
        return group;
    }
}

public class GroupValidator : AbstractValidator<Group>
{
    public GroupValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only names.
        RuleFor(g => g.Name).NotEmpty();
    }
}

public class GroupCreated(IEntity entity) : AfterSaveEvent(entity);

public class GroupCreatedHandler(ILogger<GroupCreatedHandler> logger) : INotificationHandler<GroupCreated>
{
    public Task Handle(GroupCreated notification, CancellationToken cancellationToken)
    {
        // The cast holds because AddAsync is the only code that raises GroupCreated, and it passes
        // a Group.
        logger.LogInformation("Group {Name} was created with id {Id}", ((Group)notification.Entity).Name, ((Group)notification.Entity).Id);
        return Task.CompletedTask;
    }
}
