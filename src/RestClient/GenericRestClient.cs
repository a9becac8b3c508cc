using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestClient.Client
{
    /// <summary>
    /// Reads and writes the web API's table named after T plus "s" (Clients, Positions, Stations,
    /// Buses). The API's address is set in PROJET11_API, by default the server on this machine.
    /// </summary>
    public class GenericRestClient<T>
    {
        static readonly HttpClient client = new HttpClient();

        string Url => (Environment.GetEnvironmentVariable("PROJET11_API") ?? "http://127.0.0.1:5080/api/") + typeof(T).Name + "s";

        public async Task<List<T>> GetAsync()
        {
            return JsonConvert.DeserializeObject<List<T>>(await client.GetStringAsync(Url));
        }

        public async Task PostAsync(T item)
        {
            (await client.PostAsync(Url, Json(item))).EnsureSuccessStatusCode();
        }

        public async Task PutAsync(int id, T item)
        {
            (await client.PutAsync(Url + "/" + id, Json(item))).EnsureSuccessStatusCode();
        }

        static StringContent Json(T item)
        {
            return new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
        }
    }
}
