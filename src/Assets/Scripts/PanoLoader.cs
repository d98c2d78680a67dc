using UnityEngine;
using BestHTTP;
using UnityEngine.UI;

public class PanoLoader : MonoBehaviour
{
    public string PanoUrl = "";

    /// <summary>
    /// Fetches PanoUrl and shows it on this object's material. Any failure retries after 1 second,
    /// for as long as the loader stays enabled.
    /// </summary>
    public void RequestImage()
    {
        var request = new HTTPRequest(new System.Uri(PanoUrl), (req, resp) => {
            // The answer can come after the object was destroyed or disabled. Unity's == makes
            // this null check true for a destroyed object, and then nothing is set or retried.
            if (this == null || !isActiveAndEnabled) return;
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(resp.Data);
                    this.GetComponent<MeshRenderer>().material.mainTexture = texture;
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    Invoke("RequestImage", 1.0f);
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    Invoke("RequestImage", 1.0f);
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    Invoke("RequestImage", 1.0f);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    Invoke("RequestImage", 1.0f);
                    break;
            }
        }) {
            Timeout = System.TimeSpan.FromSeconds(5),
            DisableCache = true
        };
        request.Send();
    }
    public void RefreshOnStart()
    {
        
    }

    private void OnEnable()
    {
        RequestImage();
    }

    void OnDisable()
    {
        // A pending retry would otherwise fetch again while disabled.
        CancelInvoke("RequestImage");
        // Each enable loads a fresh texture, so the one shown is freed here.
        Destroy(this.GetComponent<MeshRenderer>().material.mainTexture);
    }
}
