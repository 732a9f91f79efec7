/*
 * Another concrete subclass of the parsed-output base that adds no members.
 */
namespace Calredex.Common.Models;

public class YtdlpOutputParsed : OutputParsed;
