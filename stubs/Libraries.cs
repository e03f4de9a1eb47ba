// Stand-ins for the text and blur libraries that src/ builds on: TMPro's TextMeshProUGUI (text and
// size held), SuperBlur's SuperBlurBase (blurs through Graphics.Blit with its material), and the
// namespaces that src/ names without using any of their types.
using UnityEngine;

namespace TMPro {
    public class TextMeshProUGUI : Behaviour {
        public string text = "";
        public float fontSize = 36;
    }
}

namespace SuperBlur {
    public enum RenderMode { BackgroundOnly, UI, OnlyUI }

    public class SuperBlurBase : MonoBehaviour {
        public static class Uniforms {
            public const int _BackgroundTexture = 1;
        }

        public RenderMode renderMode;
        public int downsample = 1;
        public float interpolation;
        public Material blurMaterial, UIMaterial;

        protected void Blur(RenderTexture source, RenderTexture destination) {
            Graphics.Blit(source, destination, blurMaterial);
        }
    }
}

namespace DG.Tweening { }
namespace UnityEngine.Networking { }
namespace UnityEngine.SocialPlatforms { }
