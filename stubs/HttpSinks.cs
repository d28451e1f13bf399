// Stand-in for the HTTP and MS Teams sinks of Serilog, which no registry serves: WriteTo.Http and
// WriteTo.MicrosoftTeams post each event as JSON to their address at once.
using System.Net.Http.Json;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationHttpExtensions
    {
        /// <summary>
        /// Posts each event as a JSON object: timestamp, level, messageTemplate, message, exception
        /// and properties.
        /// </summary>
        public static LoggerConfiguration Http(this LoggerSinkConfiguration sinkConfiguration, string requestUri)
        {
            return sinkConfiguration.Sink(new JsonPostSink(requestUri, e => new
            {
                timestamp = e.Timestamp,
                level = e.Level.ToString(),
                messageTemplate = e.MessageTemplate.Text,
                message = e.RenderMessage(),
                exception = e.Exception?.ToString(),
                properties = e.Properties.ToDictionary(p => p.Key, p => p.Value.ToString())
            }));
        }

        /// <summary>
        /// Posts each event to an MS Teams web hook as a message with a title and a text.
        /// </summary>
        public static LoggerConfiguration MicrosoftTeams(this LoggerSinkConfiguration sinkConfiguration, string webHookUri)
        {
            return sinkConfiguration.Sink(new JsonPostSink(webHookUri, e => new
            {
                title = $"{e.Level}: {e.MessageTemplate.Text}",
                text = e.Exception == null ? e.RenderMessage() : $"{e.RenderMessage()}\n\n{e.Exception}"
            }));
        }
    }

    internal sealed class JsonPostSink : ILogEventSink, IDisposable
    {
        private readonly HttpClient _client = new();
        private readonly string _requestUri;
        private readonly Func<LogEvent, object> _body;

        public JsonPostSink(string requestUri, Func<LogEvent, object> body)
        {
            _requestUri = requestUri;
            _body = body;
        }

        public void Emit(LogEvent logEvent)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _requestUri) { Content = JsonContent.Create(_body(logEvent)) };
            using var response = _client.Send(request);
            response.EnsureSuccessStatusCode();
        }

        public void Dispose() => _client.Dispose();
    }
}
