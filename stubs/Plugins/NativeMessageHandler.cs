// Stand-in for modernhttpclient, which the registry does not serve.
// Hands on to the framework's HttpClientHandler, so the standard proxy setting applies to it.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
