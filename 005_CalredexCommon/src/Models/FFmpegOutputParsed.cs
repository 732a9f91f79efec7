/*
 * A concrete subclass of the parsed-output base that adds no members and tells its source apart by
 * type alone.
 */
namespace Calredex.Common.Models;

public class FFmpegOutputParsed : OutputParsed;
