// Stand-in for the Unity engine: placeholder assets and their components (textures, text, audio, animation, materials, renderers, particles).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // Nothing is heard: playing is recorded and isPlaying lasts the clip's length (or until Stop when looping).
    public class AudioSource : Behaviour
    {
        [NonSerialized] internal readonly List<AudioClip> played = new List<AudioClip>();
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public bool isPlaying { get { return playing && clip != null && (loop || Engine.time - startedAt < clip.length); } }

        public void Play()
        {
            playing = clip != null;
            startedAt = Engine.time;
            played.Add(clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            played.Add(clip);
        }

        public void Stop()
        {
            playing = false;
        }

        public void Pause()
        {
            playing = false;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        readonly AnimationClip clip;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; }
        public float length { get { return clip.length; } }
        public float time { get; set; }
        public int layer { get; set; }
    }

    // Clips are added by the host (AddClip, or clip for the default one); Play records the playing state's name.
    public class Animation : Behaviour
    {
        readonly List<string> clipNames = new List<string>();
        readonly List<AnimationClip> clips = new List<AnimationClip>();
        [NonSerialized] Dictionary<string, AnimationState> states;
        [NonSerialized] internal string playing;

        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            clipNames.Add(newName);
            clips.Add(clip);
        }

        public AnimationState this[string name]
        {
            get
            {
                states = states ?? new Dictionary<string, AnimationState>();
                if (states.TryGetValue(name, out AnimationState state))
                    return state;
                int i = clipNames.IndexOf(name);
                AnimationClip found = i >= 0 ? clips[i] : clip != null && clip.name == name ? clip : null;
                return found == null ? null : states[name] = new AnimationState(name, found);
            }
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            state.time = 0f;
            playing = animation;
            return true;
        }

        public void Stop()
        {
            playing = null;
        }
    }

    // The default shader's properties: _Color and _MainTex.
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        /// <summary>
        /// The answer is the same for every material, whereas Unity checks the material's own
        /// shader.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return propertyName == "_Color" || propertyName == "_MainTex";
        }

        public void SetColor(string propertyName, Color color)
        {
            if (propertyName == "_Color")
                this.color = color;
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool instanced;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get { Instance(); return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); }
        }

        // Reading material(s) gives this renderer its own copies, as Unity does.
        void Instance()
        {
            if (instanced)
                return;
            instanced = true;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null)
                    shared[i] = (Material)shared[i].ShallowCopy(shared[i].name + " (Instance)");
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
    }

    // With autodestruct, the object goes once its emitter stops (Engine.Step checks it each frame).
    public class ParticleAnimator : Component
    {
        public bool autodestruct { get; set; }
    }
}
