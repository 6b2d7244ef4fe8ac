// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): Animator, particles, UI and art placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Animator : Behaviour {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        // The scene ties a parameter (and, for a bool, a value) to the method that its clip calls, as animation events do.
        public List<(string parameter, bool? value, string method)> ClipEvents = new List<(string, bool?, string)>();

        public bool GetBool(string name) => parameters.GetValueOrDefault(name);

        public void SetBool(string name, bool value) {
            parameters[name] = value;
            foreach (var clipEvent in ClipEvents.ToArray()) {
                if (clipEvent.parameter == name && (clipEvent.value == null || clipEvent.value == value)) {
                    gameObject.SendMessage(clipEvent.method);
                }
            }
        }

        public void SetTrigger(string name) => SetBool(name, true);
    }

    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) => Set(true, withChildren);

        public void Stop(bool withChildren = true) => Set(false, withChildren);

        void Set(bool playing, bool withChildren) {
            isPlaying = playing;
            if (withChildren) {
                foreach (var child in transform.children) {
                    child.GetComponent<ParticleSystem>()?.Set(playing, true);
                }
            }
        }
    }

    public class CanvasGroup : Behaviour {
        public float alpha = 1;
    }

    // Art is not here: sprites and materials are blank placeholders.
    public class Sprite : Object { }

    public class Material : Object { }

    public class SpaceAttribute : Attribute {
        public SpaceAttribute(float height) { }
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspectorAttribute : Attribute { }
}

namespace UnityEngine.UI {
    public class Image : Behaviour {
        public Color color = new Color(1, 1, 1, 1);
        public Sprite sprite;
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Behaviour {
        public string text;
        public UnityEngine.Material fontMaterial;
    }
}
