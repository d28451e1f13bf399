/*
 * Runs each aspect through an interface proxy made by TestServices.Proxy and checks it on a real
 * call: validation, secured operation, transaction scope, audit disable and exception logging.
 * GroupCommands and RenameGroupCommand.Handler are the targets, with one attribute or pair of
 * attributes per method to test. Each test first calls TestServices.Build. The provider it returns
 * is where the tests put the HTTP context, the cached claims and the DbContext that the aspects
 * read. The constructor resets the shared database and adds a tenant, because every group must
 * belong to one.
 */
using System.Security;
using System.Security.Claims;
using FluentValidation;
using Castle.DynamicProxy;
using Lorvevia.Core.Aspects.Autofac.AuditDisable;
using Lorvevia.Core.Aspects.Autofac.Exception;
using Lorvevia.Core.Aspects.Autofac.SecuredOperation;
using Lorvevia.Core.Aspects.Autofac.Transaction;
using Lorvevia.Core.Aspects.Autofac.Validation;
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Lorvevia.Core.DataAccess.EntityFramework;
using Lorvevia.Core.Entities.Concrete;
using LorveVia.Audit.Core.Abstracts;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.Tests;

/// <summary>
/// NotEmpty rejects both the empty name and the null name used in the tests.
/// </summary>
public class GroupValidator : AbstractValidator<Group>
{
    public GroupValidator()
    {
        RuleFor(g => g.Name).NotEmpty();
    }
}

/// <summary>
/// Holds only the flag, so the audit aspect can be tested without a DbContext.
/// </summary>
public class AuditedContext : IAuditDisableable
{
    public bool IsAuditDisabled { get; set; }
}

/// <summary>
/// The methods live on an interface because the proxies are interface proxies, and only calls made
/// through the interface are intercepted.
/// </summary>
public interface IGroupCommands
{
    int Add(Group group, string note);
    Task<long> AddAsync(Group group);
    void AddThenFail(Group group);
    Task AddThenFailAsync(Group group);
    bool ReadAuditFlag(IAuditDisableable context);
    Task<bool> ReadAuditFlagLaterAsync(IAuditDisableable context);
    Task FailLaterAsync();
    Task FailBeforeTheTaskAsync();
    Task<long> FailBeforeTheResultAsync();
}

public class GroupCommands : IGroupCommands
{
    /// <summary>
    /// Counts the bodies of Add that actually ran, so it stays 0 when validation rejects a call.
    /// </summary>
    public int Calls { get; private set; }

    /// <summary>
    /// The note is not checked: the test passes null for it and the call still runs.
    /// </summary>
    [ValidationAspect(typeof(GroupValidator))]
    public int Add(Group group, string note) => ++Calls;

    /// <summary>
    /// Writes through a new TestDbContext and returns the Id the database generated, which is above
    /// 0 once the save succeeds.
    /// </summary>
    [ValidationAspect(typeof(GroupValidator))]
    [TransactionScopeAspectAsync]
    public async Task<long> AddAsync(Group group)
    {
        using var context = new TestDbContext();
        context.Groups.Add(group);
        await context.SaveChangesAsync();
        return group.Id;
    }

    /// <summary>
    /// A synchronous method under the async transaction attribute. Its SaveChanges commits before
    /// the throw, so the table is left empty only if the aspect's scope rolls the write back.
    /// </summary>
    [TransactionScopeAspectAsync]
    public void AddThenFail(Group group)
    {
        using var context = new TestDbContext();
        context.Groups.Add(group);
        context.SaveChanges();
        throw new InvalidOperationException("after the write");
    }

    [TransactionScopeAspectAsync]
    public async Task AddThenFailAsync(Group group)
    {
        // Calls AddAsync on this object, not on the proxy, so AddAsync's own aspects don't run;
        // its write falls inside this method's scope.
        await AddAsync(group);
        throw new InvalidOperationException("after the write");
    }

    /// <summary>
    /// Without async, the exception is thrown at the call itself rather than stored in a returned
    /// task.
    /// </summary>
    [TransactionScopeAspectAsync]
    public Task FailBeforeTheTaskAsync() => throw new ArgumentException("before the task");

    /// <summary>
    /// Same as above for the Task&lt;long&gt; return type.
    /// </summary>
    [TransactionScopeAspectAsync]
    public Task<long> FailBeforeTheResultAsync() => throw new ArgumentException("before the task");

    [AuditDisableAspect]
    public bool ReadAuditFlag(IAuditDisableable context) => context.IsAuditDisabled;

    /// <summary>
    /// The delay makes the method return an unfinished task, so the test can see the flag still set
    /// while the call is pending.
    /// </summary>
    [AuditDisableAspect]
    public async Task<bool> ReadAuditFlagLaterAsync(IAuditDisableable context)
    {
        await Task.Delay(10);
        return context.IsAuditDisabled;
    }

    /// <summary>
    /// Carries no attribute, yet the test expects an entry from ExceptionLogAspectAttribute, so
    /// that aspect comes from the proxy setup. Task.Yield moves the throw past the first await, so
    /// it lands in the task.
    /// </summary>
    public async Task FailLaterAsync()
    {
        await Task.Yield();
        throw new InvalidOperationException("failed later");
    }
}

public interface IRenameGroupHandler
{
    string Handle(Group group);
}

/// <summary>
/// The test grants Handle with the claim "RenameGroupCommand", the outer class's name.
/// </summary>
public class RenameGroupCommand
{
    public class Handler : IRenameGroupHandler
    {
        /// <summary>
        /// Although validation is listed first, the test shows the security check runs first: an
        /// empty name without the claim gives SecurityException.
        /// </summary>
        [ValidationAspect(typeof(GroupValidator))]
        [SecuredOperation]
        public string Handle(Group group) => group.Name;
    }
}

/// <summary>
/// Wraps each call in a transaction on the DbContext that ServiceTool's provider gives.
/// </summary>
public class DbContextTransactionInterceptor : IInterceptor
{
    /// <summary>
    /// Goes straight to the attribute's static DbContext path, so that path can be tested without
    /// an attribute on the target.
    /// </summary>
    public void Intercept(IInvocation invocation) => TransactionScopeAspectAsyncAttribute.InterceptDbContext(invocation);
}

public interface IDbContextWriter
{
    void AddThenFail(Group group);
}

/// <summary>
/// Writes through the injected context. The test registers this same instance as the DbContext, so
/// the interceptor's transaction covers this SaveChanges.
/// </summary>
public class DbContextWriter(DbContext context) : IDbContextWriter
{
    public void AddThenFail(Group group)
    {
        context.Add(group);
        context.SaveChanges();
        throw new InvalidOperationException("after the write");
    }
}

/// <summary>
/// xUnit builds a new instance for each test, so the constructor's reset runs before every test in
/// this class.
/// </summary>
[Collection("Database")]
public class AspectTests
{
    private readonly long _tenantId;

    public AspectTests()
    {
        DatabaseFixture.Reset();
        using var context = new TestDbContext();
        var tenant = context.Tenants.Add(new Tenant()).Entity;
        context.SaveChanges();
        _tenantId = tenant.Id;
    }

    private Group NewGroup(string name) => new() { Name = name, TenantId = _tenantId, CreateDate = DateTime.UtcNow };

    /// <summary>
    /// Uses a new context, so it counts only rows in the database and no tracked, unsaved entities.
    /// </summary>
    private static int CountGroups()
    {
        using var context = new TestDbContext();
        return context.Groups.Count();
    }

    [Fact]
    public async Task Validation_stops_an_invalid_call_before_it_runs()
    {
        TestServices.Build();
        var target = new GroupCommands();
        var commands = TestServices.Proxy<IGroupCommands>(target);

        // Both invalid calls are stopped before the body runs, so Calls is still 0 on the next
        // line.
        Assert.Throws<ValidationException>(() => commands.Add(NewGroup(""), "note"));
        await Assert.ThrowsAsync<ValidationException>(() => commands.AddAsync(NewGroup(null)));
        Assert.Equal(0, target.Calls);
        // Returns 1 because no earlier call reached the body.
        Assert.Equal(1, commands.Add(NewGroup("valid"), note: null));
        Assert.True(await commands.AddAsync(NewGroup("saved")) > 0);
        // Only the AddAsync call writes a row.
        Assert.Equal(1, CountGroups());
    }

    [Fact]
    public void Secured_operation_lets_a_cached_claim_through_and_runs_before_validation()
    {
        using var provider = TestServices.Build();
        using var scope = provider.CreateScope();
        // Sets user 5 with active tenant 7. The cache key the secured operation reads joins these
        // as "7|5", tenant first.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(
                [new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "5"), new Claim("activeTenantId", "7")], "test"))
        };
        var handler = TestServices.Proxy<IRenameGroupHandler>(new RenameGroupCommand.Handler());

        // With no cached claims, the call is denied before validation could object to the empty
        // name.
        Assert.Throws<SecurityException>(() => handler.Handle(NewGroup("")));

        provider.GetRequiredService<IFusionCache>().Set<IEnumerable<string>>($"{CacheKeys.TenantIdUserIdForClaim}=7|5", ["OtherCommand"]);
        Assert.Throws<SecurityException>(() => handler.Handle(NewGroup("x")));

        // Once the handler's claim is cached, validation runs and rejects the empty name, and a
        // valid call returns the name.
        provider.GetRequiredService<IFusionCache>().Set<IEnumerable<string>>($"{CacheKeys.TenantIdUserIdForClaim}=7|5", ["RenameGroupCommand"]);
        Assert.Throws<ValidationException>(() => handler.Handle(NewGroup("")));
        Assert.Equal("renamed", handler.Handle(NewGroup("renamed")));
    }

    [Fact]
    public void Secured_operation_denies_a_request_without_a_user_or_tenant()
    {
        using var provider = TestServices.Build();
        using var scope = provider.CreateScope();
        // No User is set, so the principal has neither a user id nor a tenant.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };

        Assert.Throws<SecurityException>(() => TestServices.Proxy<IRenameGroupHandler>(new RenameGroupCommand.Handler()).Handle(NewGroup("x")));
    }

    [Fact]
    public async Task Transaction_scope_rolls_back_the_write_of_a_call_that_throws()
    {
        TestServices.Build();
        var commands = TestServices.Proxy<IGroupCommands>(new GroupCommands());

        await Assert.ThrowsAsync<InvalidOperationException>(() => commands.AddThenFailAsync(NewGroup("async")));
        Assert.Throws<InvalidOperationException>(() => commands.AddThenFail(NewGroup("sync")));
        // Both writes were rolled back, the synchronous and the asynchronous one.
        Assert.Equal(0, CountGroups());

        // A call that throws before it returns its task leaves no ambient transaction behind.
        Assert.IsType<ArgumentException>(Record.Exception(() => { commands.FailBeforeTheTaskAsync(); }));
        // Checked after each kind of early throw, for Task and for Task<long>.
        Assert.Null(System.Transactions.Transaction.Current);
        Assert.IsType<ArgumentException>(Record.Exception(() => { commands.FailBeforeTheResultAsync(); }));
        Assert.Null(System.Transactions.Transaction.Current);

        using var context = new TestDbContext();
        TestServices.Build(configure: services => services.AddSingleton<DbContext>(context));
        // Built with ProxyGenerator directly, so only the DbContext transaction interceptor runs.
        var writer = new ProxyGenerator().CreateInterfaceProxyWithTarget<IDbContextWriter>(new DbContextWriter(context), new DbContextTransactionInterceptor());
        Assert.Throws<InvalidOperationException>(() => writer.AddThenFail(NewGroup("context")));
        Assert.Equal(0, CountGroups());
    }

    [Fact]
    public async Task Audit_disable_sets_the_flag_for_the_call_and_restores_it_after()
    {
        TestServices.Build();
        var commands = TestServices.Proxy<IGroupCommands>(new GroupCommands());
        var context = new AuditedContext();

        // The flag is true inside the call and false again afterwards.
        Assert.True(commands.ReadAuditFlag(context));
        Assert.False(context.IsAuditDisabled);

        var pending = commands.ReadAuditFlagLaterAsync(context);
        // Still set while the task is pending; it is restored only once the task completes.
        Assert.True(context.IsAuditDisabled);
        Assert.True(await pending);
        Assert.False(context.IsAuditDisabled);

        // A flag that was already true stays true after the call, so the aspect restores the
        // earlier value rather than clearing it.
        context.IsAuditDisabled = true;
        commands.ReadAuditFlag(context);
        Assert.True(context.IsAuditDisabled);
    }

    [Fact]
    public async Task Exception_log_records_an_async_exception_with_the_method_and_passes_it_on()
    {
        TestServices.Build();
        // Entries is static and outlives earlier tests, so it is cleared before the call to keep
        // Single to this test's entries.
        RecordingLoggerProvider.Entries.Clear();
        var commands = TestServices.Proxy<IGroupCommands>(new GroupCommands());

        var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => commands.FailLaterAsync());

        // The entry is the same exception instance the caller saw, logged under the aspect's
        // category, and its message names the method.
        var entry = Assert.Single(RecordingLoggerProvider.Entries, e => e.Category == typeof(ExceptionLogAspectAttribute).FullName);
        Assert.Same(thrown, entry.Exception);
        Assert.Contains(nameof(IGroupCommands.FailLaterAsync), entry.Message);
    }
}
