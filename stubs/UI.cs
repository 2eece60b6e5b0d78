// Stand-in for Unity's UI modules (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems)
// and TextMeshPro (TMPro): the components that the scripts set, keeping their values for the host
// to print. A Toggle fires onValueChanged when isOn changes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
  public delegate void UnityAction<T>(T _Value);

  public abstract class UnityEventBase { }

  public class UnityEvent<T> : UnityEventBase
  {
    readonly List<UnityAction<T>> m_Listeners = new List<UnityAction<T>>();
    public void AddListener(UnityAction<T> _Call) { m_Listeners.Add(_Call); }
    public void Invoke(T _Value) { foreach (UnityAction<T> Call in m_Listeners.ToArray()) Call(_Value); }
  }
}

namespace UnityEngine.EventSystems
{
  public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
  public class Graphic : EventSystems.UIBehaviour { }

  public class Text : Graphic
  {
    public string text = "";
  }

  public class Image : Graphic
  {
    public Sprite sprite;
  }

  public class RawImage : Graphic
  {
    public Texture texture;
    public void SetNativeSize()
    {
      // The size set here is the whole texture size; Unity's RawImage scales it by uvRect and also
      // sets anchorMax to anchorMin, which this stub does not do.
      if (texture != null) transform.sizeDelta = new Vector2(texture.width, texture.height);
    }
  }

  public class Selectable : EventSystems.UIBehaviour
  {
    public bool interactable = true;
  }

  public class Button : Selectable { }

  public class Toggle : Selectable
  {
    public class ToggleEvent : Events.UnityEvent<bool> { }

    public ToggleEvent onValueChanged = new ToggleEvent();
    [SerializeField] bool m_IsOn;

    public bool isOn
    {
      get { return m_IsOn; }
      set
      {
        if (m_IsOn == value) return;
        m_IsOn = value;
        onValueChanged.Invoke(value);
      }
    }
  }

  public class ScrollRect : EventSystems.UIBehaviour
  {
    public RectTransform content;
  }
}

namespace TMPro
{
  public class TextMeshProUGUI : UnityEngine.UI.Graphic
  {
    public string text = "";
  }
}
