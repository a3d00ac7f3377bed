/*
 * Builds and runs the web server. It sets up MVC controllers with JSON settings suited to the
 * message types, the IHttpContextAccessor that controllers pass to WebSessionInfo, and the
 * database context as a singleton. A first middleware wraps every later step, so a
 * HandlerException becomes its status code and JSON body.
 */
global using AllowNull = System.Diagnostics.CodeAnalysis.AllowNullAttribute;
using CVWebControllerCommserveStandard;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Specialized;
using System.Text.Json;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers(options =>
{
    // Text a controller has already encoded (JSON or XML) goes out as it is.
    var encodedText = new StringOutputFormatter();
    encodedText.SupportedMediaTypes.Add("application/json");
    encodedText.SupportedMediaTypes.Add("application/xml");
    // Placed first so that a string result meant as JSON or XML is written as it is, instead of
    // being encoded again as a JSON string.
    options.OutputFormatters.Insert(0, encodedText);
}).AddJsonOptions(options =>
{
    // Member names are kept as declared, fields are serialised as well as properties, and null
    // members are left out.
    options.JsonSerializerOptions.PropertyNamingPolicy = null;
    options.JsonSerializerOptions.IncludeFields = true;
    options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
    options.JsonSerializerOptions.Converters.Add(new NameValueCollectionConverter());
});
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<ICommServeRESTApiDBContext, CommServeRESTApiDBContext>();

var app = builder.Build();
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (HandlerException e)
    {
        // Logs under the request path, then answers with the exception's status and its Response,
        // serialised with the controllers' own options so names match.
        Logger.Write(Severity.error, e.Message, context.Request.Path);
        context.Response.StatusCode = e.StatusCode;
        await context.Response.WriteAsJsonAsync(e.Response, e.Response.GetType(),
            context.RequestServices.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions);
    }
});
app.MapControllers();
app.Run();

public partial class Program { }

/// <summary>A JSON object of strings, e.g. {"Step":"2"}, as a NameValueCollection.</summary>
class NameValueCollectionConverter : JsonConverter<NameValueCollection>
{
    public override NameValueCollection Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var collection = new NameValueCollection();
        // The object is read whole as string pairs first, so a member whose value is not a string
        // makes this throw JsonException.
        foreach (var member in JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(ref reader, options))
        {
            collection.Add(member.Key, member.Value);
        }
        return collection;
    }

    public override void Write(Utf8JsonWriter writer, NameValueCollection value, JsonSerializerOptions options)
    {
        throw new NotSupportedException();
    }
}
