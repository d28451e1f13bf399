/*
 * Builds each kind of logger through the core's service registrations with in-memory settings,
 * logs one event and checks where it arrived. Depending on the logger, that is a PostgreSQL table,
 * a file, console output, or an HTTP POST caught by a local listener. The class is in the
 * "Database" collection because the PostgreSQL test reads the shared database.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Lorvevia.Core.Constants;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace Lorvevia.Core.Tests;

[Collection("Database")]
public class LoggerTests
{
    /// <summary>
    /// The logger that the core's module gives for a LogConstants type.
    /// </summary>
    private static LoggerServiceBase Logger(Type type, Dictionary<string, string> settings) =>
        (LoggerServiceBase)TestServices.Build(settings).GetRequiredService(type);

    /// <summary>
    /// Logs through a logger made for a local listener's address and returns the JSON it posted.
    /// </summary>
    private static async Task<JsonElement> Posted(Func<string, LoggerServiceBase> create, Action<LoggerServiceBase> log)
    {
        // Binding to port 0 lets the operating system choose a free port. The probe is then
        // stopped so that HttpListener can take that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/logs/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();

        var logger = create(url);
        // The wait for a request starts before logging, and the log call runs on another task. A
        // log call that blocks until its POST is answered therefore cannot hold up the code that
        // reads the request and closes the response.
        var received = listener.GetContextAsync();
        var logging = Task.Run(() => log(logger));
        // The 10 second limit makes a logger that never posts fail the test instead of hanging it.
        var context = await received.WaitAsync(TimeSpan.FromSeconds(10));
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        Assert.Equal("POST", context.Request.HttpMethod);
        context.Response.Close();
        await logging;
        return JsonDocument.Parse(body).RootElement;
    }

    [Fact]
    public async Task PostgreSql_logger_writes_a_row_to_the_logs_table()
    {
        // The Guid makes the template unique, so the query finds this run's row; the doubled
        // braces leave a literal {Id} placeholder in the template.
        var template = $"Payment {{Id}} failed {Guid.NewGuid()}";
        var logger = Logger(LogConstants.PostgreSqlLogger, new() { ["SeriLogConfigurations:PostgreConfiguration:ConnectionString"] = TestDbContext.ConnectionString });

        logger.Error(new InvalidOperationException("card declined"), template);

        await using var connection = new NpgsqlConnection(TestDbContext.ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand("SELECT \"Level\", \"Exception\", \"TimeStamp\" FROM \"Logs\" WHERE \"MessageTemplate\" = @template", connection);
        command.Parameters.AddWithValue("template", template);
        await using var reader = await command.ExecuteReaderAsync();
        Assert.True(await reader.ReadAsync());
        Assert.Equal("Error", reader.GetString(0));
        Assert.Contains("card declined", reader.GetString(1));
        Assert.InRange(reader.GetDateTime(2), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
    }

    [Fact]
    public void File_logger_writes_to_a_file_in_its_folder()
    {
        // A new folder for each run lets the test expect exactly one log file in it.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var logger = Logger(LogConstants.FileLogger, new() { ["SeriLogConfigurations:FileLogConfiguration:FolderPath"] = folder });

        logger.Warn("disk almost full");

        var file = Assert.Single(Directory.GetFiles(folder));
        // FileShare.ReadWrite lets the file be read while another handle still has it open for
        // writing.
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        Assert.Contains("[WRN] disk almost full", new StreamReader(stream).ReadToEnd());
    }

    [Fact]
    public void Console_loggers_write_text_and_json_lines_from_their_minimum_level()
    {
        var console = Console.Out;
        var output = new StringWriter();
        // Console output is redirected so that the loggers' lines can be read back; the finally
        // restores it even if a logger throws.
        Console.SetOut(output);
        try
        {
            Logger(LogConstants.ConsoleLogger, []).Info("plain line");
            var fleet = Logger(LogConstants.FleetConsoleLogger, new() { ["SeriLogConfigurations:FleetConsoleConfiguration:MinimumLevel"] = "Warning" });
            fleet.Info("too low");
            fleet.Fatal("stopped");
        }
        finally
        {
            Console.SetOut(console);
        }

        // The first line comes from the plain text logger. The fleet logger's minimum level of
        // Warning drops "too low", so exactly one JSON line remains, holding the Fatal event.
        var lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.EndsWith("INF] plain line", lines[0].TrimEnd());
        var json = JsonDocument.Parse(Assert.Single(lines.Skip(1))).RootElement;
        Assert.Equal("Fatal", json.GetProperty("Level").GetString());
        Assert.Equal("stopped", json.GetProperty("RenderedMessage").GetString());
    }

    [Fact]
    public async Task Logstash_and_ms_teams_loggers_post_each_event_to_their_address()
    {
        var logstash = await Posted(
            url => Logger(LogConstants.LogstashLogger, new() { ["SeriLogConfigurations:LogstashConfiguration:Url"] = url }),
            logger => logger.Info("order shipped"));
        Assert.Equal("order shipped", logstash.GetProperty("message").GetString());
        Assert.Equal("Information", logstash.GetProperty("level").GetString());

        var teams = await Posted(
            url => Logger(LogConstants.MsTeamsLogger, new() { ["SeriLogConfigurations:MsTeamsConfiguration:ChannelHookAddress"] = url }),
            logger => logger.Error(new TimeoutException("gateway"), "payment failed"));
        // The Teams text is expected to begin with the message and to include the exception's
        // message.
        Assert.StartsWith("payment failed", teams.GetProperty("text").GetString());
        Assert.Contains("gateway", teams.GetProperty("text").GetString());
    }

    [Fact]
    public void A_logger_without_its_configuration_section_is_not_made()
    {
        // Empty settings leave out the configuration section, and resolving these loggers is then
        // expected to throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => Logger(LogConstants.PostgreSqlLogger, []));
        Assert.Throws<ArgumentNullException>(() => Logger(LogConstants.MongoDbLogger, []));
    }
}
