// Stand-in for GenHTTP.Modules.Reflection (GenHTTP is not served by NuGet here): calls a handler
// function with its arguments bound from the request and turns its result into a response.
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Reflection;

internal static class MethodInvoker
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// An IRequest parameter gets the request, any other the path argument of its name. Awaitable
    /// results are awaited; an IResponse is sent as it is, null as 204 and anything else as JSON.
    /// </summary>
    public static async ValueTask<IResponse> InvokeAsync(Delegate function, IRequest request, IReadOnlyDictionary<string, string> pathArguments)
    {
        var parameters = function.Method.GetParameters();
        var arguments = new object?[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var p = parameters[i];
            arguments[i] = p.ParameterType == typeof(IRequest) ? request
                : pathArguments.TryGetValue(p.Name!, out var value) ? Convert.ChangeType(value, p.ParameterType, CultureInfo.InvariantCulture)
                : p.HasDefaultValue ? p.DefaultValue : null;
        }

        object? result;
        try
        {
            result = function.DynamicInvoke(arguments);
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }

        var type = function.Method.ReturnType;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ValueTask<>))
        {
            result = type.GetMethod(nameof(ValueTask<int>.AsTask))!.Invoke(result, null);
            type = typeof(Task<>).MakeGenericType(type.GetGenericArguments());
        }
        else if (result is ValueTask plain)
        {
            result = plain.AsTask();
        }

        if (result is Task task)
        {
            await task;
            result = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                ? type.GetProperty(nameof(Task<int>.Result))!.GetValue(task)
                : null;
        }

        return result switch
        {
            IResponse response => response,
            null => request.Respond().Status(ResponseStatus.NoContent).Build(),
            _ => request.Respond().Content(JsonSerializer.SerializeToUtf8Bytes(result, result.GetType(), Json), "application/json; charset=utf-8").Build()
        };
    }
}
