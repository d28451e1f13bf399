/*
 * Checks the core's broker wrappers against real transports: MassTransit's in-memory bus for the
 * send and publish helper, and a RabbitMQ server (RABBITMQ_HOST, else localhost) for the consumer
 * and channel services. Each consumer class reports the first order id it receives through a
 * static TaskCompletionSource, which the test awaits with a timeout. The RabbitMQ test rejects a
 * message once, expects it back marked as redelivered, acknowledges it, and then checks that its
 * queue is empty.
 */
using System.Text;
using Lorvevia.Core.Settings;
using Lorvevia.Core.Utilities.MessageBrokers.MassTransit;
using Lorvevia.Core.Utilities.MessageBrokers.RabbitMq;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Xunit;

namespace Lorvevia.Core.Tests;

public class ShipOrder : IntegrationCommand
{
    public int OrderId { get; set; }
}

public class OrderShipped
{
    public int OrderId { get; set; }
}

public class ShipOrderConsumer : IConsumer<ShipOrder>
{
    /// <summary>
    /// Static so the test can await a consumer instance that MassTransit creates; TrySetResult
    /// ignores any later delivery, and asynchronous continuations keep the awaiting test off the
    /// consumer's thread.
    /// </summary>
    public static readonly TaskCompletionSource<int> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task Consume(ConsumeContext<ShipOrder> context)
    {
        Received.TrySetResult(context.Message.OrderId);
        return Task.CompletedTask;
    }
}

public class OrderShippedConsumer : IConsumer<OrderShipped>
{
    public static readonly TaskCompletionSource<int> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task Consume(ConsumeContext<OrderShipped> context)
    {
        Received.TrySetResult(context.Message.OrderId);
        return Task.CompletedTask;
    }
}

public class MessageBrokerTests
{
    [Fact]
    public async Task MassTransit_helper_sends_to_a_named_queue_and_publishes_to_subscribers()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddMassTransit(bus =>
        {
            // The endpoint name must equal the queue name passed to SendMessageAsync below, or the
            // sent ShipOrder reaches no consumer.
            bus.AddConsumer<ShipOrderConsumer>().Endpoint(e => e.Name = "ship-order");
            bus.AddConsumer<OrderShippedConsumer>();
            // ConfigureEndpoints builds a receive endpoint for each registered consumer, so
            // OrderShippedConsumer gets its own endpoint and receives published OrderShipped
            // messages.
            bus.UsingInMemory((context, config) => config.ConfigureEndpoints(context));
        });
        await using var provider = services.BuildServiceProvider();
        var control = provider.GetRequiredService<IBusControl>();
        // The bus has to be running before anything is sent; the finally block stops it even when
        // an assertion fails.
        await control.StartAsync();
        try
        {
            using var scope = provider.CreateScope();
            var helper = new MessageBrokerHelper(scope.ServiceProvider.GetRequiredService<ISendEndpointProvider>(), scope.ServiceProvider.GetRequiredService<IPublishEndpoint>());

            await helper.SendMessageAsync("ship-order", new ShipOrder { OrderId = 7 });
            await helper.PublishMessageAsync(new OrderShipped { OrderId = 8 });

            Assert.Equal(7, await ShipOrderConsumer.Received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(8, await OrderShippedConsumer.Received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // A whitespace-only queue name is expected to be refused before anything is sent.
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.SendMessageAsync(" ", new ShipOrder()));
        }
        finally
        {
            await control.StopAsync();
        }
    }

    /// <summary>
    /// Each call builds a new service; the test passes the broker type in different casings and
    /// expects both "rabbitmq" and "RabbitMq" to be accepted.
    /// </summary>
    private static RabbitMqService RabbitMq(string brokerType) => new(Options.Create(new MessageBrokerOptions
    {
        BrokerType = brokerType,
        RabbitMq = new RabbitMqOptions
        {
            Host = Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost",
            Username = "guest",
            Password = "guest"
        }
    }));

    [Fact]
    public async Task RabbitMq_consumer_gets_a_message_from_the_bound_exchange_and_acks_it_after_a_nack()
    {
        // A fresh queue name per run keeps leftovers from earlier runs out of the delivery list.
        var queue = $"core-tests-{Guid.NewGuid()}";
        var consumers = new ConsumerService(RabbitMq("rabbitmq"));
        var deliveries = new List<(string Body, bool Redelivered)>();
        var acked = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        var (connection, channel) = await consumers.ReadMessagesAsync(queue, "core-tests", ExchangeType.Direct, "orders.created",
            durable: false, exclusive: false, autoDelete: false, consumeEvent: async (sender, args) =>
            {
                var model = ((AsyncEventingBasicConsumer)sender).Channel;
                deliveries.Add((Encoding.UTF8.GetString(args.Body.Span), args.Redelivered));
                // On the first delivery the message is nacked, and the test expects the broker to
                // deliver it again with Redelivered set; the second delivery is acked and
                // completes acked.
                if (!args.Redelivered)
                {
                    await consumers.BasicNackAsync(model, args.DeliveryTag, false);
                    return;
                }
                await consumers.BasicAckAsync(model, args.DeliveryTag, false);
                acked.TrySetResult();
            }, prefetchCount: 1);

        // Publishing goes through a separate connection, so the message reaches the consumer only
        // through the exchange and its binding to orders.created.
        await using (var publisher = await RabbitMq("RabbitMq").CreateChannel())
        await using (var publishing = await publisher.CreateChannelAsync())
        {
            await publishing.BasicPublishAsync("core-tests", "orders.created", Encoding.UTF8.GetBytes("order 42"));
        }

        // Waiting for the ack before disposing keeps the consumer from being closed while the
        // redelivered message is still unacknowledged.
        await acked.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await ConsumerService.DisposeAsync(connection, channel);
        Assert.Equal(new[] { ("order 42", false), ("order 42", true) }, deliveries);

        await using var check = await RabbitMq("RabbitMq").CreateChannel();
        await using var checking = await check.CreateChannelAsync();
        // A passive declare reads the queue's count without creating the queue; zero shows that
        // the ack removed the message. The queue is then deleted, since it was not declared
        // auto-delete.
        Assert.Equal(0u, (await checking.QueueDeclarePassiveAsync(queue)).MessageCount);
        await checking.QueueDeleteAsync(queue);
    }

    [Fact]
    public async Task RabbitMq_service_refuses_another_broker_type()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => RabbitMq("Kafka").CreateChannel());
    }
}
