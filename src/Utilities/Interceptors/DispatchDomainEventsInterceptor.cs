/*
 * Dispatches the domain events held by tracked entities through MediatR around each EF Core save.
 * Before the save, it collects entities with pending events and snapshots modified property values
 * if any event asks for them. It then publishes the before-save events, queues the after-save
 * events and clears the events from the entities. After a successful save, it drains the queue,
 * attaches each event's snapshot by entity, then publishes it. A failed save discards the queue
 * and the snapshots, and both belong to the instance, shared between the save callbacks.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Events;

namespace Lorvevia.Core.Utilities.Interceptors;

public class DispatchDomainEventsInterceptor : SaveChangesInterceptor, IScopedService
{
    private MediatR.IMediator _mediator;
    private readonly ILogger<DispatchDomainEventsInterceptor> _logger;
    /// <summary>
    /// Holds after-save events from SavingChangesAsync until SavedChangesAsync drains them or
    /// SaveChangesFailedAsync clears them.
    /// </summary>
    private readonly ConcurrentQueue<AfterSaveEvent> _afterSaveEvents = new();
    /// <summary>
    /// Keyed by the entity object. It is filled only when some pending event implements
    /// IPropertyChangeEventAware.
    /// </summary>
    private readonly ConcurrentDictionary<object, PropertyChangeSnapshot> _propertyChanges = new();
    
    public DispatchDomainEventsInterceptor(MediatR.IMediator mediator, ILogger<DispatchDomainEventsInterceptor> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        var context = eventData.Context;
        
        // With no context there are no tracked entities, so no events are collected.
        if (context == null)
            return await base.SavingChangesAsync(eventData, result, cancellationToken).ConfigureAwait(false);

        // Collect entities with domain events so that before-save handlers run before the changes are committed.
        var domainEventEntities = context.ChangeTracker
            .Entries<IEntity>()
            .Where(e => e.Entity.DomainEvents.Count > 0)
            .Select(e => e.Entity)
            .ToList();

        if (domainEventEntities.Count == 0)
            return await base.SavingChangesAsync(eventData, result, cancellationToken).ConfigureAwait(false);

        // Capture property changes before saving
        if (domainEventEntities.SelectMany(s => s.DomainEvents.OfType<IPropertyChangeEventAware>()).Any())
        {
            // This must run before the base save, while EF still reports entries as Modified and
            // keeps their original values. The snapshot covers every modified IEntity entry, not
            // only those with events.
            CapturePropertyChanges(context);
        }


        // Events are published in entity order, then in each entity's list order. A handler
        // failure does not stop the remaining events.
        var beforeSaveEvents = domainEventEntities.SelectMany(e => e.DomainEvents.OfType<BeforeSaveEvent>()).ToList();

        foreach (var domainEvent in beforeSaveEvents)
        {
            try
            {
                await _mediator.Publish(domainEvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Exceptions in before-save handlers are logged, not thrown, so they don't break the save operation.
                _logger.LogError(ex, "Before-save event {Event} failed", domainEvent.GetType().Name);
            }
        }

        // Clear any existing after save events
        while (_afterSaveEvents.TryDequeue(out _)) { }

        // Store after save events to dispatch later
        var afterSaveEvents = domainEventEntities.SelectMany(e => e.DomainEvents.OfType<AfterSaveEvent>()).ToList();
        
        // Only these events are published after the save; any other event type is cleared from the
        // entity without being published.
        foreach (var afterSaveEvent in afterSaveEvents)
        {
            _afterSaveEvents.Enqueue(afterSaveEvent);
        }

        // clear domain events from entities
        domainEventEntities.ForEach(e => e.ClearDomainEvents());

        // The events have already been removed from the entities here, so if this save fails they
        // are dropped rather than kept for a retry.
        return await base.SavingChangesAsync(eventData, result, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// EF calls this only after a successful save, by which point the entities' original values
    /// have been overwritten; that is why the snapshots were taken earlier.
    /// </summary>
    public override async ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, CancellationToken cancellationToken = default)
    {
        // Dispatch after-save domain events
        while (_afterSaveEvents.TryDequeue(out var afterSaveEvent))
        {
            try
            {
                // Set property changes on the event if it supports it
                if (afterSaveEvent.Entity != null && afterSaveEvent is IPropertyChangeEventAware propertyChangeAware)
                {
                    // Added or Deleted entities, and modified ones whose values all compared
                    // equal, have no snapshot, so SetPropertyChanges is not called for them.
                    if (_propertyChanges.TryGetValue(afterSaveEvent.Entity, out var changes))
                    {
                        propertyChangeAware.SetPropertyChanges(changes);
                    }
                }

                await _mediator.Publish(afterSaveEvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Don't fail the operation; the failure is logged
                _logger.LogError(ex, "After-save event {Event} failed", afterSaveEvent.GetType().Name);
            }
        }

        // Clear the property changes dictionary
        _propertyChanges.Clear();

        return await base.SavedChangesAsync(eventData, result, cancellationToken).ConfigureAwait(false);
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        // A failed save publishes none of its after-save events, then or with a later save.
        _afterSaveEvents.Clear();
        _propertyChanges.Clear();
        return base.SaveChangesFailedAsync(eventData, cancellationToken);
    }

    /// <summary>
    /// Two nulls are equal and one null is unequal. Otherwise the values' own Equals decides: boxed
    /// 5 and 5 are equal, while two distinct byte arrays with the same contents are unequal.
    /// </summary>
    private static bool AreValuesEqual(object? originalValue, object? currentValue)
    {
        // Handle null cases
        if (originalValue == null && currentValue == null) return true;
        if (originalValue == null || currentValue == null) return false;

        // Handle reference equality
        if (originalValue == currentValue) return true;

        // Handle value types
        if (originalValue.Equals(currentValue)) return true;

        if (originalValue.GetType() == currentValue.GetType())
        {
            return (originalValue.GetType().IsValueType) && originalValue.Equals(currentValue);
        }

        return false;
    }

    private void CapturePropertyChanges(DbContext context)
    {
        // Clearing first keeps a previous save's snapshots from being attached to this save's
        // events.
        _propertyChanges.Clear();

        // Only Modified entries are captured; inserts and deletes are skipped.
        var modifiedEntries = context.ChangeTracker
            .Entries<IEntity>()
            .Where(e => e.State == EntityState.Modified)
            .ToList();

        foreach (EntityEntry<IEntity> entry in modifiedEntries)
        {
            var changes = new PropertyChangeSnapshot(entry.Entity);

            // A property can be flagged modified while holding its old value, which is why the
            // values are compared again.
            foreach (var property in entry.Properties.Where(p => p.IsModified))
            {
                var originalValue = property.OriginalValue;
                var currentValue = property.CurrentValue;
                
                // Sadece değer gerçekten değiştiyse kaydet
                if (!AreValuesEqual(originalValue, currentValue))
                {
                    changes.AddChange(property.Metadata.Name, originalValue, currentValue);
                }
            }

            // Sadece gerçekten değişiklik varsa kaydet
            if (changes.HasChanges)
            {
                // If two entries map to an equal key, the first snapshot is kept.
                _propertyChanges.TryAdd(entry.Entity, changes);
            }
        }
    }
}
