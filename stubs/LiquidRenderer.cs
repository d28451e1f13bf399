// Stand-in for FluentEmail.Liquid, which no registry serves: a template renderer that hands on to
// Fluid. The model's members are the template's values.
using FluentEmail.Core.Interfaces;
using Fluid;
using Microsoft.Extensions.Options;

namespace FluentEmail.Liquid;

public class LiquidRendererOptions
{
}

public class LiquidRenderer : ITemplateRenderer
{
    private static readonly FluidParser Parser = new();
    private static readonly TemplateOptions TemplateOptions = new TemplateOptionsBuilder().Build();

    /// <summary>
    /// This stub ignores the options, which FluentEmail.Liquid uses for its file provider and
    /// template context.
    /// </summary>
    public LiquidRenderer(IOptions<LiquidRendererOptions> options)
    {
    }

    public string Parse<T>(string template, T model, bool isHtml = true)
    {
        return ParseAsync(template, model, isHtml).GetAwaiter().GetResult();
    }

    public async Task<string> ParseAsync<T>(string template, T model, bool isHtml = true)
    {
        if (!Parser.TryParse(template, out var fluidTemplate, out var error))
            throw new ArgumentException(error, nameof(template));

        var context = new TemplateContext(model!, TemplateOptions);
        return await fluidTemplate.RenderAsync(context, isHtml ? System.Text.Encodings.Web.HtmlEncoder.Default : Fluid.NullEncoder.Default).ConfigureAwait(false);
    }
}
