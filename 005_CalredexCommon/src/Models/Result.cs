/*
 * A generic outcome wrapper holding an optional reference-type value, a success flag and a
 * message.
 */
namespace Calredex.Common.Models;

public class Result<T> where T : class
{
    public T? Value { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
}
