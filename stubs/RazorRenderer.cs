// Stand-in for FluentEmail.Razor, which no registry serves: a template renderer that hands on to
// RazorLight. With a root path, templates can use layouts and partials from that folder.
using FluentEmail.Core.Interfaces;
using RazorLight;

namespace FluentEmail.Razor;

public class RazorRenderer : ITemplateRenderer
{
    private readonly string? _root;

    public RazorRenderer()
    {
    }

    public RazorRenderer(string? root)
    {
        _root = root;
    }

    public string Parse<T>(string template, T model, bool isHtml = true)
    {
        return ParseAsync(template, model, isHtml).GetAwaiter().GetResult();
    }

    /// <summary>
    /// HTML-encodes written values only when isHtml is true.
    /// </summary>
    public Task<string> ParseAsync<T>(string template, T model, bool isHtml = true)
    {
        var builder = _root == null ? new RazorLightEngineBuilder().UseNoProject() : new RazorLightEngineBuilder().UseFileSystemProject(_root);
        var engine = (isHtml ? builder.EnableEncoding() : builder.DisableEncoding()).UseMemoryCachingProvider().Build();
        return engine.CompileRenderStringAsync(template.GetHashCode().ToString(), template, model);
    }
}
