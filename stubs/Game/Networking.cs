/*
 * Stand-in for the engine's web requests (UnityEngine.Networking), for file:// audio only: the request
 * decodes the Ogg Vorbis file with NVorbis into a clip named after the file, with its length in seconds.
 */
using System;
using System.IO;
using NVorbis;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            Success,
            DataProcessingError
        }

        private readonly string path;
        internal AudioClip clip;

        internal UnityWebRequest(string uri)
        {
            path = new Uri(uri).LocalPath;
        }

        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// The decode runs synchronously, so isDone is true on return; in Unity, SendWebRequest
        /// returns an asynchronous operation that completes over later frames.
        /// </summary>
        public void SendWebRequest()
        {
            try
            {
                using VorbisReader reader = new VorbisReader(path);
                float[] buffer = new float[4096];
                long samples = 0;
                int read;
                while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples += read;
                }
                clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path), length = (float)samples / reader.Channels / reader.SampleRate };
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.DataProcessingError;
                error = e.Message;
            }
            isDone = true;
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored; every file is read as Ogg Vorbis.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest request) => request.clip;
    }
}
