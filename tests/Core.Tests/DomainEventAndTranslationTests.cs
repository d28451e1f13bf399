/*
 * Tests two EF Core interceptors. DispatchDomainEventsInterceptor publishes an entity's domain
 * events through MediatR around SaveChanges. TranslationInterceptor fills TranslatedName on
 * repository queries. GroupEventHandlers records each handled event in a static list with the rows
 * the database held at that moment. The constructor resets the database and clears that list, so
 * each test starts empty.
 */
using System.Globalization;
using Lorvevia.Core.DataAccess.EntityFramework;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Events;
using Lorvevia.Core.Services;
using Lorvevia.Core.Utilities.Interceptors;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// A before-save event, published before the rows are written.
/// </summary>
public class GroupSaving(Group group) : BeforeSaveEvent
{
    public Group Group { get; } = group;
}

/// <summary>
/// An after-save event. Through IPropertyChangeEventAware it receives a snapshot of the entity's
/// changed properties.
/// </summary>
public class GroupSaved(Group group) : AfterSaveEvent(group), IPropertyChangeEventAware
{
    /// <summary>
    /// Stays null when the entity was newly inserted, as the first save shows.
    /// </summary>
    public PropertyChangeSnapshot Changes { get; private set; }

    public void SetPropertyChanges(PropertyChangeSnapshot snapshot) => Changes = snapshot;
}

/// <summary>
/// Records, for each event, how many groups of its name the database held when it was handled.
/// </summary>
public class GroupEventHandlers : INotificationHandler<GroupSaving>, INotificationHandler<GroupSaved>
{
    /// <summary>
    /// MediatR creates the handlers, so results are collected in this shared static list.
    /// </summary>
    public static readonly List<(string Event, int RowsInDatabase, DomainEvent Notification)> Handled = new();

    /// <summary>
    /// Uses its own context, so it counts only rows in the database: 0 before the insert and 1
    /// after it.
    /// </summary>
    private static int Rows(Group group)
    {
        using var context = new TestDbContext();
        return context.Groups.Count(g => g.Id == group.Id && g.Name == group.Name);
    }

    public Task Handle(GroupSaving notification, CancellationToken cancellationToken)
    {
        Handled.Add(("before", Rows(notification.Group), notification));
        return Task.CompletedTask;
    }

    public Task Handle(GroupSaved notification, CancellationToken cancellationToken)
    {
        Handled.Add(("after", Rows((Group)notification.Entity), notification));
        return Task.CompletedTask;
    }
}

/// <summary>
/// Returns the key with the language in parentheses, such as "Finance (tr-TR)".
/// </summary>
public class SuffixTranslationService : ITranslationService
{
    public string GetTranslation(string key, string languageCode) => $"{key} ({languageCode})";

    public Task<string> GetTranslationAsync(string key, string languageCode) => Task.FromResult(GetTranslation(key, languageCode));

    public Task<TranslationData> GetTranslationsDataAsync(CancellationToken cancellationToken = default) => Task.FromResult(new TranslationData());

    public Task InitializeAsync() => Task.CompletedTask;
}

[Collection("Database")]
public class DomainEventAndTranslationTests
{
    public DomainEventAndTranslationTests()
    {
        DatabaseFixture.Reset();
        GroupEventHandlers.Handled.Clear();
    }

    /// <summary>
    /// Registers MediatR from this assembly in its own provider, so the handlers above are found.
    /// </summary>
    private static DispatchDomainEventsInterceptor Interceptor() =>
        new(new ServiceCollection().AddMediatR(c => c.RegisterServicesFromAssemblyContaining<GroupEventHandlers>())
            .BuildServiceProvider().GetRequiredService<IMediator>(), NullLogger<DispatchDomainEventsInterceptor>.Instance);

    [Fact]
    public async Task Before_save_events_run_before_the_rows_exist_and_after_save_events_after_with_the_changes()
    {
        using var context = new TestDbContext(Interceptor());
        var repository = new EfEntityRepositoryBase<Group, TestDbContext>(context);
        var tenant = context.Tenants.Add(new Tenant()).Entity;
        var group = repository.Add(new Group { Name = "first", Tenant = tenant, CreateDate = DateTime.UtcNow });
        group.AddDomainEvent(new GroupSaving(group));
        group.AddDomainEvent(new GroupSaved(group));

        await repository.SaveChangesAsync();

        // The before event sees 0 rows and the after event sees 1.
        Assert.Equal(new[] { ("before", 0), ("after", 1) }, GroupEventHandlers.Handled.Select(h => (h.Event, h.RowsInDatabase)));
        // Events are removed from the entity once they are dispatched.
        Assert.Empty(group.DomainEvents);
        Assert.Null(((GroupSaved)GroupEventHandlers.Handled[1].Notification).Changes);

        GroupEventHandlers.Handled.Clear();
        group.Name = "renamed";
        // Description was already null, so only Name changes, and the snapshot holds one entry.
        group.Description = null;
        group.AddDomainEvent(new GroupSaved(group));
        await repository.SaveChangesAsync();

        var changes = ((GroupSaved)Assert.Single(GroupEventHandlers.Handled).Notification).Changes;
        Assert.Equal(("first", "renamed"), ((string, string))(changes.Changes["Name"].OriginalValue, changes.Changes["Name"].CurrentValue));
        Assert.Single(changes.Changes);

        // A save that fails publishes none of its after-save events, then or with a later save.
        GroupEventHandlers.Handled.Clear();
        var broken = repository.Add(new Group { Name = null, Tenant = tenant, CreateDate = DateTime.UtcNow });
        broken.AddDomainEvent(new GroupSaved(broken));
        await Assert.ThrowsAsync<DbUpdateException>(() => repository.SaveChangesAsync());
        // Detached so the next save does not try the broken row again.
        context.Entry(broken).State = EntityState.Detached;
        group.Description = "later";
        // No event is queued on group, so this save publishes nothing, and broken's event stays
        // unpublished.
        await repository.SaveChangesAsync();
        Assert.Empty(GroupEventHandlers.Handled);
    }

    [Fact]
    public async Task Repository_queries_fill_translatable_properties_unless_translation_is_disabled()
    {
        using (var seed = new TestDbContext())
        {
            seed.Sectors.AddRange(new Sector { Name = "Finance", CreateDate = DateTime.UtcNow }, new Sector { Name = "Health", CreateDate = DateTime.UtcNow });
            seed.SaveChanges();
        }

        var culture = CultureInfo.CurrentCulture;
        // The language code passed to the translation service follows the current culture, giving
        // "tr-TR" in the results.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            using var context = new TestDbContext(new TranslationInterceptor(new SuffixTranslationService()));
            var translated = await new EfEntityRepositoryBase<Sector, TestDbContext>(context).EnableNoTracking().GetListAsync(sorts: [new OrderDescriptor { Property = "Name" }]);
            Assert.Equal(new[] { ("Finance", "Finance (tr-TR)"), ("Health", "Health (tr-TR)") }, translated.Select(s => (s.Name, s.TranslatedName)));

            // A query with no match leaves nothing to translate, and the call still completes.
            await new EfEntityRepositoryBase<Sector, TestDbContext>(context).GetAsync(s => s.Name == "none");
            var plain = new EfEntityRepositoryBase<Sector, TestDbContext>(context).DisableTranslation().EnableNoTracking().GetList();
            // With translation disabled, TranslatedName stays null.
            Assert.All(plain, s => Assert.Null(s.TranslatedName));
        }
        finally
        {
            // Restores the culture so later tests don't run under tr-TR.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
