namespace BackEnd;

/// <summary>
/// Serves the market data to local programs on the settings' port.
/// </summary>
internal static class HttpServer
{
    public static void Start() => throw new NotImplementedException();
    public static Task StopAsync() => throw new NotImplementedException();
    public static Task RestartAsync() => throw new NotImplementedException();
}
