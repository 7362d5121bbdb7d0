// Part of the stand-in for the Unity engine: logging, keys and touches, scene parts (camera, renderers,
// colliders, audio), assets, screen capture, social, network address, web requests and Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        // The renderer that made this copy through its .material (not copied by Instantiate: not a component).
        internal MeshRenderer instancedBy;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial = new Material();

        // As Unity: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (sharedMaterial == null)
                {
                    sharedMaterial = new Material();
                }
                if (sharedMaterial.instancedBy != this)
                {
                    // The copy keeps the source's name, unlike Unity, which appends " (Instance)"
                    // to the name of a material instanced through a renderer.
                    sharedMaterial = new Material(sharedMaterial) { instancedBy = this };
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class LineRenderer : Component
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Rigidbody : Component
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class BoxCollider : Collider
    {
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    // A device stand-in: it keeps the playing state only.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            playing = clip != null;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing)
            {
                playing = false;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                playing = true;
                paused = false;
            }
        }

        // A one-shot sound leaves no state behind.
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1024 by 1920 in this stub, unlike Unity, which reports the real
        /// screen size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 1920; } }
    }

    public static class ScreenCapture
    {
        // No renderer here: the capture is a white image of the screen's size times superSize.
        public static void CaptureScreenshot(string filename, int superSize)
        {
            if (superSize < 1) superSize = 1;
            int width = Screen.width * superSize;
            int height = Screen.height * superSize;
            // The file is written at once, during the call, whereas Unity takes the capture after
            // the frame has finished rendering.
            using (var file = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new MemoryStream();
                WriteInt(header, (uint)width);
                WriteInt(header, (uint)height);
                header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8-bit RGB, no interlace
                WriteChunk(file, "IHDR", header.ToArray());
                WriteChunk(file, "IDAT", WhiteImageData(width, height));
                WriteChunk(file, "IEND", new byte[0]);
            }
        }

        // zlib stream: header, deflate of each row (filter byte 0 then white pixels), Adler-32.
        static byte[] WhiteImageData(int width, int height)
        {
            var row = new byte[1 + width * 3];
            for (int i = 1; i < row.Length; i++) row[i] = 255;
            uint a = 1, b = 0;
            for (int y = 0; y < height; y++)
            {
                foreach (byte v in row)
                {
                    a = (a + v) % 65521;
                    b = (b + a) % 65521;
                }
            }
            var data = new MemoryStream();
            data.WriteByte(0x78);
            data.WriteByte(0x9C);
            using (var deflate = new DeflateStream(data, CompressionMode.Compress, true))
            {
                for (int y = 0; y < height; y++) deflate.Write(row, 0, row.Length);
            }
            WriteInt(data, (b << 16) | a);
            return data.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteInt(s, (uint)data.Length);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            WriteInt(s, crc ^ 0xFFFFFFFF);
        }

        static uint Crc(uint crc, byte[] bytes)
        {
            foreach (byte v in bytes)
            {
                crc ^= v;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void WriteInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }
    }

    public class LocalUser
    {
        public bool authenticated;
        public string userName = "";
    }

    // No game service here: the user is not signed in and scores are not taken.
    public static class Social
    {
        public static readonly LocalUser localUser = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null) callback(false);
        }
    }

    public struct NetworkPlayer
    {
        readonly string address;

        public NetworkPlayer(string address) { this.address = address; }

        public string ipAddress { get { return address; } }
    }

    public static class Network
    {
        /// <summary>
        /// The address is a fixed loopback address unless reassigned, whatever the machine's real
        /// address, unlike Unity, which reports the device's own address.
        /// </summary>
        public static string localAddress = "127.0.0.1";

        public static NetworkPlayer player { get { return new NetworkPlayer(localAddress); } }
    }

    public class WWW : CustomYieldInstruction
    {
        volatile bool done;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            var thread = new Thread(() => Run(url, postData, headers));
            thread.IsBackground = true;
            thread.Start();
        }

        void Run(string url, byte[] postData, Hashtable headers)
        {
            try
            {
                using (var client = new WebClient())
                {
                    if (headers != null)
                    {
                        foreach (DictionaryEntry h in headers) client.Headers[h.Key.ToString()] = h.Value.ToString();
                    }
                    // The response body is dropped, and a WebException only ends the wait, whereas
                    // Unity's WWW keeps the downloaded bytes and sets an error string on failure.
                    if (postData == null) client.DownloadData(url); else client.UploadData(url, "POST", postData);
                }
            }
            catch (WebException)
            {
            }
            done = true;
        }

        public override bool keepWaiting { get { return !done; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // Every path gives a blank placeholder asset named after the path's last part; a GameObject
        // (the 3rd/Stick/Stick_N models) carries an Animator.
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            Object asset;
            // Unlike Unity, which returns null for a path with no asset, a placeholder is made and
            // cached per type and path, and a cached entry that compares equal to null is rebuilt.
            if (!loaded.TryGetValue(key, out asset) || asset == null)
            {
                string assetName = path.Substring(path.LastIndexOf('/') + 1);
                if (typeof(T) == typeof(GameObject))
                {
                    var go = new GameObject(assetName);
                    go.AddComponent<Animator>();
                    asset = EngineHost.MakePrefab(go);
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(typeof(T));
                    asset.name = assetName;
                }
                loaded[key] = asset;
            }
            return (T)asset;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
