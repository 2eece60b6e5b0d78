// Stand-in for the Unity engine (UnityEngine): the members that the scripts call, and an entry
// (Engine) for the host to load scenes and step frames. It draws nothing; it keeps objects,
// components, transforms, coroutines and scenes the way the engine orders them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public static class Engine
  {
    public static Action<string> SceneBuilder;
    public static readonly List<GameObject> Roots = new List<GameObject>();
    public static readonly List<string> Log = new List<string>();
    public static string SceneName = "";
    public static bool QuitRequested;
    public static int Frame;
    public static int SceneLoads;
    internal static string m_PendingScene;
    internal static AsyncOperation m_PendingOperation;
    internal static readonly List<Object> m_DestroyQueue = new List<Object>();
    internal static readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
    internal static readonly List<Action> m_NextFrame = new List<Action>();

    public static void Reset()
    {
      CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
      foreach (GameObject Root in Roots.ToList()) Root.MarkDestroyed();
      Roots.Clear(); Log.Clear(); m_DestroyQueue.Clear(); m_Coroutines.Clear(); m_NextFrame.Clear();
      m_PendingScene = null; m_PendingOperation = null; QuitRequested = false; SceneName = "";
      Time.time = 0f; Random.InitState(0);
    }

    /// <summary>Runs an action at the start of the next frame (answers that arrive later).</summary>
    public static void Later(Action _Action) { m_NextFrame.Add(_Action); }

    public static void LoadFirstScene(string _Name) { m_PendingScene = _Name; SwitchScene(); }

    public static void Step()
    {
      Time.time += Time.deltaTime;
      Frame++;
      List<Action> Answers = m_NextFrame.ToList();
      m_NextFrame.Clear();
      foreach (Action Answer in Answers) Answer();
      List<MonoBehaviour> Behaviours = ActiveBehaviours();
      foreach (MonoBehaviour Behaviour in Behaviours)
        if (!Behaviour.m_Started && Behaviour.IsRunning) Behaviour.CallStart();
      foreach (MonoBehaviour Behaviour in Behaviours)
        if (Behaviour.m_Started && Behaviour.IsRunning) Behaviour.Call("Update");
      foreach (Coroutine Routine in m_Coroutines.ToList()) Routine.Resume();
      foreach (Object Item in m_DestroyQueue.ToList()) Item.MarkDestroyed();
      m_DestroyQueue.Clear();
      SwitchScene();
    }

    static void SwitchScene()
    {
      if (m_PendingScene == null) return;
      string Name = m_PendingScene;
      m_PendingScene = null;
      foreach (GameObject Root in Roots.ToList()) if (!Root.m_Kept) Root.MarkDestroyed();
      SceneName = Name;
      SceneLoads++;
      Debug.Log("Scene loaded: " + Name);
      SceneBuilder(Name);
      if (m_PendingOperation != null) { m_PendingOperation.isDone = true; m_PendingOperation = null; }
    }

    internal static List<MonoBehaviour> ActiveBehaviours()
    {
      List<MonoBehaviour> Result = new List<MonoBehaviour>();
      foreach (GameObject Root in Roots.ToList()) Root.Collect(Result);
      return Result;
    }

    internal static MethodInfo FindMethod(Type _Type, string _Name)
    {
      for (Type T = _Type; T != null && T != typeof(MonoBehaviour); T = T.BaseType)
      {
        MethodInfo Method = T.GetMethod(_Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        if (Method != null) return Method;
      }
      return null;
    }
  }

  public class Object
  {
    [NonSerialized] string m_Name = "";
    public virtual string name { get { return m_Name; } set { m_Name = value; } }
    [NonSerialized] internal bool m_Destroyed;

    internal virtual void MarkDestroyed() { m_Destroyed = true; }

    static bool IsNull(Object _Object) { return ReferenceEquals(_Object, null) || _Object.m_Destroyed; }
    public static implicit operator bool(Object _Object) { return !IsNull(_Object); }
    public static bool operator ==(Object _A, Object _B)
    {
      if (IsNull(_A) || IsNull(_B)) return IsNull(_A) && IsNull(_B);
      return ReferenceEquals(_A, _B);
    }
    public static bool operator !=(Object _A, Object _B) { return !(_A == _B); }
    public override bool Equals(object _Other) { return _Other is Object Other ? this == Other : base.Equals(_Other); }
    public override int GetHashCode() { return base.GetHashCode(); }
    public override string ToString() { return name; }

    /// <summary>Takes effect at the end of the frame.</summary>
    public static void Destroy(Object _Object) { if (_Object) Engine.m_DestroyQueue.Add(_Object); }
    public static void DestroyObject(Object _Object) { Destroy(_Object); }
    public static void DontDestroyOnLoad(Object _Object)
    {
      GameObject Target = _Object as GameObject ?? (_Object as Component)?.gameObject;
      if (Target) Target.m_Kept = true;
    }

    /// <summary>Clones the whole hierarchy with its components and fields; references inside it
    /// point at the clone.</summary>
    public static T Instantiate<T>(T _Original) where T : Object
    {
      GameObject Source = _Original as GameObject ?? ((Component)(Object)_Original).gameObject;
      Dictionary<Object, Object> Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
      GameObject Clone = Source.CloneTree(null, Map);
      Clone.name = Source.name + "(Clone)";
      foreach (KeyValuePair<Object, Object> Pair in Map.ToList())
        if (Pair.Key is Component) CopyFields(Pair.Key, Pair.Value, Map);
      Engine.Roots.Add(Clone);
      Clone.WakeUp();
      return (T)Map[_Original];
    }

    /// <summary>
    /// Unlike Unity, which copies only serialized fields (public or marked SerializeField), this
    /// copies every field not marked NonSerialized, private ones included, and gives each
    /// UnityEvent field a new empty event instead of copying its persistent listeners.
    /// </summary>
    static void CopyFields(Object _Source, Object _Target, Dictionary<Object, Object> _Map)
    {
      for (Type T = _Source.GetType(); T != typeof(Object); T = T.BaseType)
        foreach (FieldInfo Field in T.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (Field.IsDefined(typeof(NonSerializedAttribute))) continue;
          object Value = Field.GetValue(_Source);
          if (Value is Object Item && _Map.TryGetValue(Item, out Object Mapped)) Value = Mapped;
          else if (Value is IList List && !(Value is Array))
          {
            IList Copy = (IList)Activator.CreateInstance(Value.GetType());
            foreach (object Element in List)
              Copy.Add(Element is Object E && _Map.TryGetValue(E, out Object M) ? M : Element);
            Value = Copy;
          }
          else if (Value is Events.UnityEventBase) Value = Activator.CreateInstance(Value.GetType());
          Field.SetValue(_Target, Value);
        }
    }
  }

  public class GameObject : Object
  {
    [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
    [NonSerialized] internal bool m_ActiveSelf = true;
    [NonSerialized] internal bool m_Kept;
    [NonSerialized] internal bool m_IsAsset;
    public RectTransform transform { get; private set; }

    public GameObject(string _Name = "GameObject") : this(_Name, false) { }

    /// <summary>An asset (a prefab) is not in the scene: it neither runs nor is found.</summary>
    public GameObject(string _Name, bool _IsAsset)
    {
      name = _Name;
      m_IsAsset = _IsAsset;
      // Every GameObject gets a RectTransform here, unlike Unity, where only UI objects carry one
      // and all others have a plain Transform.
      transform = new RectTransform();
      Attach(transform);
      if (!_IsAsset) Engine.Roots.Add(this);
    }

    public GameObject gameObject { get { return this; } }
    public bool activeSelf { get { return m_ActiveSelf; } }
    public bool activeInHierarchy
    {
      get { return !m_Destroyed && !m_IsAsset && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public void SetActive(bool _Value)
    {
      // Only Awake runs here, for components that have not had it; unlike Unity, no OnEnable or
      // OnDisable is called on activation or deactivation.
      m_ActiveSelf = _Value;
      if (_Value) WakeUp();
    }

    void Attach(Component _Component)
    {
      _Component.gameObject = this;
      m_Components.Add(_Component);
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type _Type)
    {
      Component Result = (Component)Activator.CreateInstance(_Type);
      Attach(Result);
      WakeUp();
      return Result;
    }

    public T GetComponent<T>() where T : class
    {
      foreach (Component Item in m_Components) if (Item is T Found && !Item.m_Destroyed) return Found;
      return null;
    }

    public T[] GetComponents<T>() where T : class
    {
      return m_Components.Where(x => !x.m_Destroyed).OfType<T>().ToArray();
    }

    public static GameObject Find(string _Name)
    {
      foreach (GameObject Root in Engine.Roots.ToList())
      {
        GameObject Found = Root.FindActive(_Name);
        if (Found) return Found;
      }
      return null;
    }

    GameObject FindActive(string _Name)
    {
      if (!activeInHierarchy) return null;
      if (name == _Name) return this;
      foreach (Transform Child in transform.m_Children)
      {
        GameObject Found = Child.gameObject.FindActive(_Name);
        if (Found) return Found;
      }
      return null;
    }

    /// <summary>Calls Awake on every component of an active hierarchy that has not had it.</summary>
    internal void WakeUp()
    {
      if (!activeInHierarchy) return;
      foreach (Component Item in m_Components.ToList())
        if (Item is MonoBehaviour Behaviour && !Behaviour.m_Awoken)
        {
          Behaviour.m_Awoken = true;
          Behaviour.Call("Awake");
        }
      foreach (Transform Child in transform.m_Children.ToList()) Child.gameObject.WakeUp();
    }

    internal void Collect(List<MonoBehaviour> _Result)
    {
      if (!activeInHierarchy) return;
      foreach (Component Item in m_Components) if (Item is MonoBehaviour Behaviour) _Result.Add(Behaviour);
      foreach (Transform Child in transform.m_Children.ToList()) Child.gameObject.Collect(_Result);
    }

    internal GameObject CloneTree(Transform _Parent, Dictionary<Object, Object> _Map)
    {
      GameObject Clone = new GameObject(name, true) { m_ActiveSelf = m_ActiveSelf, m_IsAsset = false };
      _Map[this] = Clone;
      _Map[transform] = Clone.transform;
      foreach (Component Item in m_Components)
        if (!(Item is Transform)) { Component Copy = (Component)Activator.CreateInstance(Item.GetType()); Clone.Attach(Copy); _Map[Item] = Copy; }
      Clone.transform.m_Parent = _Parent;
      if (_Parent != null) _Parent.m_Children.Add(Clone.transform);
      foreach (Transform Child in transform.m_Children) Child.gameObject.CloneTree(Clone.transform, _Map);
      return Clone;
    }

    internal override void MarkDestroyed()
    {
      base.MarkDestroyed();
      foreach (Component Item in m_Components)
      {
        if (Item is MonoBehaviour Behaviour && Behaviour.m_Awoken) Behaviour.Call("OnDestroy");
        Item.m_Destroyed = true;
      }
      foreach (Transform Child in transform.m_Children.ToList()) Child.gameObject.MarkDestroyed();
      if (transform.m_Parent != null) transform.m_Parent.m_Children.Remove(transform);
      Engine.Roots.Remove(this);
    }
  }

  public class Component : Object
  {
    [NonSerialized] GameObject m_GameObject;
    public GameObject gameObject { get { return m_GameObject; } internal set { m_GameObject = value; } }
    public RectTransform transform { get { return m_GameObject.transform; } }
    public override string name { get { return m_GameObject == null ? base.name : m_GameObject.name; } set { m_GameObject.name = value; } }
    public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }
    internal override void MarkDestroyed()
    {
      base.MarkDestroyed();
      if (m_GameObject != null && m_GameObject.m_Components.Contains(this) && !(this is Transform)) m_GameObject.m_Components.Remove(this);
    }
  }

  public class Behaviour : Component
  {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour
  {
    [NonSerialized] internal bool m_Awoken;
    [NonSerialized] internal bool m_Started;

    internal bool IsRunning { get { return !m_Destroyed && enabled && gameObject.activeInHierarchy; } }

    internal object Call(string _Method)
    {
      MethodInfo Method = Engine.FindMethod(GetType(), _Method);
      return Method == null ? null : Method.Invoke(this, null);
    }

    internal void CallStart()
    {
      m_Started = true;
      if (Call("Start") is IEnumerator Routine) StartCoroutine(Routine);
    }

    /// <summary>Runs the routine at once up to its first yield.</summary>
    public Coroutine StartCoroutine(IEnumerator _Routine)
    {
      Coroutine Result = new Coroutine(this, _Routine);
      Engine.m_Coroutines.Add(Result);
      Result.Resume();
      return Result;
    }
  }

  public class YieldInstruction { }

  public class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour m_Owner;
    readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
    object m_Waiting;
    float m_WakeTime;
    int m_LastFrame = -1;
    internal bool m_Done;

    internal Coroutine(MonoBehaviour _Owner, IEnumerator _Routine) { m_Owner = _Owner; m_Stack.Push(_Routine); }

    bool Ready()
    {
      switch (m_Waiting)
      {
        case null: return true;
        case WaitForSeconds _: return Time.time >= m_WakeTime - 0.0001f;
        case Coroutine Inner: return Inner.m_Done;
        case AsyncOperation Operation: return Operation.isDone;
        case WWW Request: return Request.isDone;
        default: return true;
      }
    }

    internal void Resume()
    {
      if (m_Done) return;
      if (!m_Owner || !m_Owner.gameObject.activeInHierarchy) { Finish(); return; }
      if (m_LastFrame == Engine.Frame || !Ready()) return;
      m_LastFrame = Engine.Frame;
      m_Waiting = null;
      while (m_Stack.Count > 0)
      {
        IEnumerator Top = m_Stack.Peek();
        if (!Top.MoveNext()) { m_Stack.Pop(); continue; }
        object Value = Top.Current;
        if (Value is IEnumerator Nested) { m_Stack.Push(Nested); continue; }
        m_Waiting = Value;
        if (Value is WaitForSeconds Wait) m_WakeTime = Time.time + Wait.m_Seconds;
        return;
      }
      Finish();
    }

    void Finish() { m_Done = true; Engine.m_Coroutines.Remove(this); }
  }

  public class WaitForSeconds : YieldInstruction
  {
    internal readonly float m_Seconds;
    public WaitForSeconds(float _Seconds) { m_Seconds = _Seconds; }
  }

  public class AsyncOperation : YieldInstruction
  {
    public bool isDone { get; internal set; }
  }

  public class Transform : Component, IEnumerable
  {
    [NonSerialized] internal Transform m_Parent;
    [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
    public Vector3 localPosition;
    public Vector3 localScale = new Vector3(1f, 1f, 1f);

    public Transform parent { get { return m_Parent; } }
    public int childCount { get { return m_Children.Count; } }
    public Transform GetChild(int _Index) { return m_Children[_Index]; }
    public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }

    public void SetParent(Transform _Parent)
    {
      if (m_Parent != null) m_Parent.m_Children.Remove(this);
      else Engine.Roots.Remove(gameObject);
      m_Parent = _Parent;
      if (_Parent != null) _Parent.m_Children.Add(this);
      else Engine.Roots.Add(gameObject);
      gameObject.WakeUp();
    }
  }

  public class RectTransform : Transform
  {
    public Vector2 sizeDelta;
    public Vector2 anchoredPosition;
  }

  public class Camera : Behaviour
  {
    /// <summary>
    /// Aspect stays at 1 unless set, unlike Unity, which derives it from the screen or target size.
    /// </summary>
    public float aspect = 1f;
  }

  public class Canvas : Behaviour { }

  public class Animator : Behaviour
  {
    /// <summary>
    /// Both calls only write to the log; unlike Unity, no state machine runs and no state changes.
    /// </summary>
    public void SetTrigger(string _Name) { Debug.Log("Animator " + name + ": trigger " + _Name); }
    public void PlayInFixedTime(string _State) { Debug.Log("Animator " + name + ": play " + _State); }
  }

  public class AudioClip : Object
  {
    /// <summary>
    /// Every clip lasts half a second in this stub, unlike Unity, where the length comes from the
    /// clip's audio data.
    /// </summary>
    public float length = 0.5f;
  }

  public class AudioSource : Behaviour
  {
    [NonSerialized] float m_PlayingUntil = -1f;
    public bool isPlaying { get { return Time.time < m_PlayingUntil; } }
    public void PlayOneShot(AudioClip _Clip)
    {
      if (_Clip == null) return;
      m_PlayingUntil = Math.Max(m_PlayingUntil, Time.time + _Clip.length);
      Debug.Log("Sound: " + _Clip.name);
    }
  }

  public class Texture : Object
  {
    public TextureWrapMode wrapMode;
    public int width = 2;
    public int height = 2;
  }

  public enum TextureWrapMode { Repeat, Clamp }

  public class Texture2D : Texture
  {
    [NonSerialized] internal byte[] m_Bytes = new byte[0];
    public Texture2D(int _Width, int _Height) { width = _Width; height = _Height; }
    /// <summary>Keeps the file's bytes; a PNG header gives the size.</summary>
    public bool LoadImage(byte[] _Data)
    {
      if (_Data == null || _Data.Length == 0) return false;
      m_Bytes = _Data;
      // Only a PNG header changes the size, and no pixels are decoded; other data keeps the old
      // size, unlike Unity, which decodes PNG and JPG images.
      if (_Data.Length >= 24 && _Data[1] == 'P' && _Data[2] == 'N' && _Data[3] == 'G')
      {
        width = (_Data[16] << 24) | (_Data[17] << 16) | (_Data[18] << 8) | _Data[19];
        height = (_Data[20] << 24) | (_Data[21] << 16) | (_Data[22] << 8) | _Data[23];
      }
      return true;
    }
    /// <summary>
    /// Returns the bytes last loaded, unchanged, rather than encoding pixels as Unity does, so an
    /// image loaded from JPG data comes back as JPG bytes.
    /// </summary>
    public byte[] EncodeToPNG() { return m_Bytes; }
  }

  public class Sprite : Object
  {
    public static Sprite Create(Texture2D _Texture, Rect _Rect, Vector2 _Pivot)
    {
      // The rect and pivot are ignored and no texture is kept, only its name; a Unity sprite holds
      // the texture region.
      return new Sprite { name = _Texture.name };
    }
  }

  /// <summary>Reads file:// addresses and http addresses on this machine, at once, so that a run
  /// does not depend on the clock; any other host fails.</summary>
  public class WWW : YieldInstruction, IDisposable
  {
    readonly string m_Url;
    readonly byte[] m_Bytes;

    public WWW(string _Url)
    {
      m_Url = _Url;
      Debug.Log("WWW: " + _Url);
      Uri Address = new Uri(_Url);
      try
      {
        if (Address.IsFile) m_Bytes = File.ReadAllBytes(Address.LocalPath);
        else if (Address.IsLoopback) m_Bytes = new System.Net.Http.HttpClient().GetByteArrayAsync(Address).GetAwaiter().GetResult();
      }
      catch (Exception) { m_Bytes = null; }
    }

    /// <summary>
    /// Always true, since the constructor has already loaded; Unity's WWW finishes over later
    /// frames.
    /// </summary>
    public bool isDone { get { return true; } }
    public string error { get { return m_Bytes == null ? "cannot load " + m_Url : null; } }
    public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }
    public Texture2D texture
    {
      get { Texture2D Result = new Texture2D(2, 2) { name = Path.GetFileName(new Uri(m_Url).LocalPath) }; LoadImageIntoTexture(Result); return Result; }
    }
    public void LoadImageIntoTexture(Texture2D _Texture) { if (error == null) _Texture.LoadImage(bytes); }
    public void Dispose() { }
  }

  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float _X, float _Y, float _Width, float _Height) { x = _X; y = _Y; width = _Width; height = _Height; }
  }

  public struct Vector2
  {
    public float x, y;
    public Vector2(float _X, float _Y) { x = _X; y = _Y; }
    public static Vector2 operator -(Vector2 _A, Vector2 _B) { return new Vector2(_A.x - _B.x, _A.y - _B.y); }
    public static Vector2 Lerp(Vector2 _A, Vector2 _B, float _T)
    {
      _T = Mathf.Clamp01(_T);
      return new Vector2(_A.x + (_B.x - _A.x) * _T, _A.y + (_B.y - _A.y) * _T);
    }
    public static float SqrMagnitude(Vector2 _V) { return _V.x * _V.x + _V.y * _V.y; }
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float _X, float _Y, float _Z) { x = _X; y = _Y; z = _Z; }
  }

  public static class Mathf
  {
    public static float Floor(float _F) { return (float)Math.Floor(_F); }
    public static int CeilToInt(float _F) { return (int)Math.Ceiling(_F); }
    public static float Min(float _A, float _B) { return Math.Min(_A, _B); }
    public static float Clamp01(float _F) { return Math.Clamp(_F, 0f, 1f); }
  }

  public static class Random
  {
    static System.Random s_Random = new System.Random(0);
    public static void InitState(int _Seed) { s_Random = new System.Random(_Seed); }
    public static int Range(int _Min, int _Max) { return s_Random.Next(_Min, _Max); }
  }

  public static class Time
  {
    public static float time;
    /// <summary>
    /// Each Step adds this fixed tenth of a second, unlike Unity, which measures the real frame
    /// time.
    /// </summary>
    public static float deltaTime = 0.1f;
  }

  public static class Debug
  {
    public static void Log(object _Message) { Engine.Log.Add(_Message == null ? "Null" : _Message.ToString()); }
  }

  public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

  public static class Application
  {
    /// <summary>
    /// These are fixed values here, whereas Unity takes them from the player settings and the
    /// device.
    /// </summary>
    public static string version = "1.0";
    public static string productName = "Slots";
    public static string persistentDataPath = ".";
    public static int targetFrameRate;
    public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

    public static void Quit() { Engine.QuitRequested = true; Debug.Log("Application.Quit"); }
    /// <summary>
    /// The address is only logged; unlike Unity, nothing is opened.
    /// </summary>
    public static void OpenURL(string _Url) { Debug.Log("OpenURL: " + _Url); }
    public static AsyncOperation LoadLevelAsync(string _Name)
    {
      SceneManagement.SceneManager.LoadScene(_Name);
      return Engine.m_PendingOperation = new AsyncOperation();
    }
  }

  public static class Screen { public static int sleepTimeout; }
  public static class SleepTimeout { public const int NeverSleep = -1; }
  public static class QualitySettings { public static int vSyncCount; }

  [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
  public static class SceneManager
  {
    /// <summary>The scene is replaced at the end of the frame.</summary>
    public static void LoadScene(string _Name) { Engine.m_PendingScene = _Name; Debug.Log("LoadScene: " + _Name); }
  }
}
