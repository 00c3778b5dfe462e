// Stand-in for Unity's packages that the scripts use: UI (UnityEngine.UI) and TextMeshPro (TMPro),
// widgets that keep their state with nothing drawn, and the attributes of UnityEngine.Serialization
// and Unity.VisualScripting.
namespace UnityEngine.UI {
    public class Slider : Component {
        public float value;
    }

    public class Image : Component {
        public Color color = new Color(1, 1, 1, 1);
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Component {
        public string text;
    }

    public class TMP_Dropdown : UnityEngine.Component {
        public int value;
    }
}

namespace UnityEngine.Serialization {
    public class FormerlySerializedAsAttribute : System.Attribute {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace Unity.VisualScripting {
    public class SerializeAttribute : System.Attribute { }
}
