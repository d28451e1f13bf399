#region

using System;
using System.Collections.Generic;

#endregion

namespace Lorvevia.Core.Settings;

/// <summary>
///     Configuration options for the event streaming service.
/// </summary>
public class EventStreamingOptions
{
    /// <summary>
    ///     Gets or sets the prefix used for Redis Stream keys. Default is "event_stream:".
    /// </summary>
    public string RedisStreamPrefix { get; set; } = "event_stream:";

    /// <summary>
    ///     Gets or sets the name of the stream used for authentication invalidation events.
    ///     Default is "auth-invalidate-stream".
    /// </summary>
    public string AuthInvalidateStream { get; set; } = "auth-invalidate-stream";


    /// <summary>
    ///     Gets or sets the maximum number of events to replay when starting a stream consume from sequence == 0.
    ///     Default is 1000.
    /// </summary>
    public int ReplayLimit { get; set; } = 1000;

    /// <summary>
    ///     Gets or sets the event stored time in Redis Stream. Default is 5 minutes.
    /// </summary>
    public TimeSpan EventRetentionPeriod { get; set; } = TimeSpan.FromMinutes(value: 5);

    /// <summary>
    ///     Gets or sets the timeout to wait for running tasks to complete during graceful shutdown.
    ///     Default is 30 seconds.
    /// </summary>
    public TimeSpan GracefulShutdownTimeout { get; set; } = TimeSpan.FromSeconds(value: 30);

    /// <summary>
    ///     Gets or sets the maximum number of events to read from the stream in a batch. Default is 100.
    /// </summary>
    public int ConsumerBatchSize { get; set; } = 100;

    /// <summary>
    ///     Gets or sets the maximum time to block while waiting for new events when reading from the stream.
    ///     Default is 5 seconds.
    /// </summary>
    public TimeSpan ConsumerBlockTime { get; set; } = TimeSpan.FromSeconds(value: 5);

    /// <summary>
    ///     Event types that can be replayed when no lastReceivedSequenceNumber is provided.
    ///     These are typically events that are idempotent or have no functional side effects during replay.
    /// </summary>
    public List<string> ReplayableEventTypes { get; set; } = [];

    /// <summary>
    ///     Event types that should NEVER be replayed when no lastReceivedSequenceNumber is provided.
    ///     These typically have functional/business side effects (e.g., AI content generation, external API calls).
    /// </summary>
    public List<string> NonReplayableEventTypes { get; set; } =
    [
        "ProductCreatedEvent", "ProductUpdatedEvent"
    ];

    /// <summary>
    ///     Default behavior for event types not explicitly listed above.
    ///     Set to false (not replayable) by default.
    /// </summary>
    public bool DefaultReplayable { get; set; } = false;
}
