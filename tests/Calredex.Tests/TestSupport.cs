using System.Net;
using System.Net.Sockets;
using CalredexServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calredex.Tests;

/// <summary>
/// One stand-in server for the whole run, over a temp folder that the tests fill.
/// </summary>
public static class StandIn
{
    private static readonly Lazy<CalredexServicesServer> Server = new(() =>
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = new CalredexServicesServer(Directory.CreateTempSubdirectory("calredex-site").FullName, port);
        server.Start();
        return server;
    });

    public static string BaseUrl => Server.Value.BaseUrl;
    public static string FolderPath => Server.Value.FolderPath;

    /// <summary>
    /// The bodies of the POSTs whose path ends as given, in order of arrival.
    /// </summary>
    public static List<string> Posted(string pathEnd)
    {
        string folderPath = Path.Combine(FolderPath, "posts");
        return !Directory.Exists(folderPath) ? [] : Directory.GetFiles(folderPath, "*" + pathEnd.Replace('/', '_') + ".txt")
            .OrderBy(f => f).Select(File.ReadAllText).ToList();
    }
}

public static class Wait
{
    public static T For<T>(TaskCompletionSource<T> source, int seconds = 60)
    {
        Assert.True(source.Task.Wait(TimeSpan.FromSeconds(seconds)), "timed out");
        return source.Task.Result;
    }

    public static string NewAppName() => "CalredexTests-" + Guid.NewGuid().ToString("N");
}
