// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo), a video player: it decodes nothing. An open
// clip's clock moves by frame time x playback rate while it plays, stops at the end of the clip or wraps
// when looping; the clip's length is set by the scene.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { ReadyToPlay }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL }

        public float ClipLengthMs;
        public string VideoPath;
        public MediaPlayerEvent Events = new MediaPlayerEvent();
        float timeMs, rate = 1;
        bool playing, looping;

        public MediaPlayer Control => this;
        public MediaPlayer Info => this;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            VideoPath = path;
            timeMs = 0;
            playing = autoPlay;
            Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            return true;
        }

        public float GetDurationMs() => VideoPath == null ? 0 : ClipLengthMs;
        public float GetCurrentTimeMs() => timeMs;
        public void Seek(float ms) => timeMs = System.Math.Clamp(ms, 0, GetDurationMs());
        public void SetLooping(bool loop) => looping = loop;
        public void SetPlaybackRate(float playbackRate) => rate = playbackRate;
        public bool IsPlaying() => playing;
        public void Play() => playing = VideoPath != null;
        public void Pause() => playing = false;
        public void Stop() => playing = false;

        public void Rewind(bool pause)
        {
            timeMs = 0;
            if (pause) playing = false;
        }

        void Update()
        {
            if (!playing) return;
            timeMs += Time.deltaTime * 1000 * rate;
            if (timeMs < ClipLengthMs) return;
            if (looping) timeMs %= ClipLengthMs;
            else
            {
                timeMs = ClipLengthMs;
                playing = false;
            }
        }
    }
}
