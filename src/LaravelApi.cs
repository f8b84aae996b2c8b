/*
 * Sends JSON requests to the backend at a base URL set by Configure, writing and reading bodies
 * with snake_case names. GetAsync and PostAsync build the request and hand it to SendAsync, which
 * adds the Accept header and, while LaravelSession is logged in, its bearer token. A status
 * outside 2xx becomes a LaravelApiException built from the status and body. Configure has to run
 * before any call; IsConfigured tells whether it has.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// JSON calls to the Laravel API, in its snake_case, with the session's bearer token.
/// </summary>
public static class LaravelApi
{
    /// <summary>
    /// One client shared by every call, so connections are reused across requests.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient();

    /// <summary>
    /// Maps C# member names to snake_case both ways, so a DTO property NakamaCustomId reads the
    /// backend's nakama_custom_id.
    /// </summary>
    private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
    };

    private static string _baseUrl;

    public static bool IsConfigured => !string.IsNullOrEmpty(_baseUrl);

    public static void Configure(OnlineConfig config)
    {
        if (config != null) _baseUrl = config.laravelBaseUrl.TrimEnd('/');
    }

    public static Task<T> GetAsync<T>(string path)
    {
        return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, _baseUrl + path));
    }

    public static Task<TResponse> PostAsync<TRequest, TResponse>(string path, TRequest body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + path)
        {
            Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json"),
        };
        return SendAsync<TResponse>(request);
    }

    /// <summary>Throws <see cref="LaravelApiException"/> on any status outside 2xx.</summary>
    private static async Task<T> SendAsync<T>(HttpRequestMessage request)
    {
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // Login requests go out before a session exists, so they carry no Authorization header.
        if (LaravelSession.IsLoggedIn)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", LaravelSession.Token);

        using (HttpResponseMessage response = await Http.SendAsync(request))
        {
            // The body is read before the status check so a failing response's text reaches the
            // exception.
            string body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw LaravelApiException.FromResponse((int)response.StatusCode, body);
            return JsonConvert.DeserializeObject<T>(body, Json);
        }
    }
}
