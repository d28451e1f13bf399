/*
 * Renders a template with Razor against a model and, when HTML is requested, converts the Razor
 * output from Markdown to HTML.
 */
using FluentEmail.Core.Interfaces;
using FluentEmail.Razor;
using Markdig;

namespace Lorvevia.Core.Utilities.Mail;

public class MarkdownRenderer : ITemplateRenderer
{
    public string Parse<TModel>(string template, TModel model, bool isHtml = true)
    {
        // A blank or whitespace-only template yields an empty string without creating a renderer.
        if (string.IsNullOrWhiteSpace(template))
        {
            return string.Empty;
        }

        // A new renderer with a null root path is built on every call, and this synchronous
        // version blocks on the async parse.
        var renderer = new RazorRenderer(default(string));
        var result = renderer
            .ParseAsync(template, model, isHtml)
            .GetAwaiter()
            .GetResult();

        return isHtml ? Markdown.ToHtml(result) : result;
    }

    public async Task<string> ParseAsync<T>(string template, T model, bool isHtml = true)
    {
        if (string.IsNullOrWhiteSpace(template))
        {
            return string.Empty;
        }

        var renderer = new RazorRenderer(default(string));
        var result = await renderer
            .ParseAsync<T>(template, model, isHtml)
            .ConfigureAwait(false);

        return isHtml ? Markdown.ToHtml(result) : result;
    }
}
