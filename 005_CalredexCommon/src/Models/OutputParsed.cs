/*
 * Common progress state for parsed tool output: a percentage, progress text, speed and a
 * force-update flag.
 */
namespace Calredex.Common.Models;

public abstract class OutputParsed
{
    public int Percentage { get; set; }
    public string ProgressInfo { get; set; } = string.Empty;
    public double Speed { get; set; }
    public bool ForceUpdate { get; set; } = false;
}
