// Stand-in for the engine's (Unity's) UI and event system: graphics keep colour, text and sprite;
// the raycaster finds nothing, since nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public struct SpriteState {
        public Sprite pressedSprite;
    }

    public class Button : Behaviour {
        public bool interactable = true;
        public SpriteState spriteState;
    }

    public class GraphicRaycaster : Behaviour {
        public void Raycast(EventSystems.PointerEventData eventData, List<EventSystems.RaycastResult> resultAppendList) { }
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult { }
}
