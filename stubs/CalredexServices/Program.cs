// Starts the stand-in server (see CalredexServicesServer.cs): CalredexServices.exe <folder> <port>
namespace CalredexServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: CalredexServices.exe <folder> <port>");
                Environment.Exit(2);
            }

            var server = new CalredexServicesServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine($"Serving {Path.GetFullPath(args[0])} on {server.BaseUrl}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
