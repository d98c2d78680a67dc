/*
 * Parses the server's JSON confirmation reply into IsSuccess and Message. IsSuccess stays false
 * until ConvertRes is called.
 */
using Newtonsoft.Json;

public class Confirm
{
    public bool IsSuccess = false;
    public string Message;

    public void ConvertRes(string data)
    {
        var deserialized = JsonConvert.DeserializeObject<Res>(data);
        IsSuccess = deserialized.IsSuccess;
        Message = deserialized.Message;
    }

    public class Res
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
