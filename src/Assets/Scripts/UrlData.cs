/*
 * Parses a JSON text holding two URL lists, privateUrls and openUrls, into DLUrls of one shared
 * static instance through Convert.
 */
using Newtonsoft.Json;

public class UrlData
{
    public static UrlData instance = new UrlData();
    public UrlsData DLUrls;

    public class UrlsData
    {
        public string[] privateUrls { get; set; }
        public string[] openUrls { get; set; }
    }

    public void Convert(string data)
    {
        DLUrls = JsonConvert.DeserializeObject<UrlsData>(data);
    }
}
