/*
 * Rewrites OpenAPI schemas for enum types so their allowed values are the enum member names as
 * strings; other types pass through unchanged.
 */
using System;
using System.Linq;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Lorvevia.Core.ApiDoc
{
    internal class EnumSchemaFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            if (context.Type.IsEnum)
            {
                // Clearing first drops any values the generator already listed, so only the names
                // added below remain.
                schema.Enum.Clear();

                foreach (var item in Enum.GetNames(context.Type).ToList())
                {
                    schema.Enum.Add(new OpenApiString(item));
                    schema.Title = Enum.Format(context.Type, Enum.Parse(context.Type, item), "D");
                }


            }
        }
    }
}
