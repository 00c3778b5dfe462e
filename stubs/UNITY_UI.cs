// Stand-in for Unity's UI (UnityEngine.UI) and TextMeshPro (TMPro): widgets that keep their state;
// nothing is drawn.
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
