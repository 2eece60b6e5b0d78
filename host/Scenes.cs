/*
 * The engine's part: the scene table (scene name → root components and inspector values), and
 * the scene builder that the engine stand-in calls to load a scene. Empty inspector fields are
 * filled by reflection: a component or GameObject field gets a child object named after the
 * field, a list of components gets 4 (ParticipantsUI 5), a prefab field (…Base) a template that
 * is not in the scene, a field of a root component's type points at it, a clip gets a clip
 * named after the field; [HideInInspector] fields are left to the code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Slot1 and KefaSlotScene share this array, so both scenes build the same three roots.
    /// </summary>
    static readonly Type[] SlotScene = { typeof(CSlotMachineBase), typeof(CTournamentGame), typeof(CMenuInfo) };

    /// <summary>
    /// A name missing here makes Build throw; the listed types are made, and later switched on, in
    /// this order.
    /// </summary>
    public static readonly Dictionary<string, Type[]> Table = new Dictionary<string, Type[]>
    {
        { "FirstScene", new[] { typeof(FirstSceneScript) } },
        { "Loading", new[] { typeof(CLoading), typeof(LoginManager) } },
        { "Lobby", new[] { typeof(CLobby), typeof(MenuControllerScript), typeof(LeaderboardScript), typeof(TournamentControllerScript),
            typeof(TournamentHistoryControllerScript), typeof(UpdateControllerScript), typeof(FavoritesControllerScript), typeof(DebugControllerScript) } },
        { "InetNotAvaible", new[] { typeof(InetNotAvaibleScript) } },
        { "Leaderboard", new[] { typeof(CLeaderboard) } },
        { "TournamentsMenu", new[] { typeof(CTournamentsMenu) } },
        { "TournamentInfo", new[] { typeof(CTournamentInfo) } },
        { "TournamentsHistory", new[] { typeof(CTournamentHistory) } },
        { "LoadingAssetBundleScene", new[] { typeof(LoaderScript) } },
        { "Slot1", SlotScene },
        { "KefaSlotScene", SlotScene },
    };

    /// <summary>Inspector values that differ from the defaults.</summary>
    static void SetInspectorValues(Dictionary<Type, Component> _Roots)
    {
        if (_Roots.ContainsKey(typeof(FirstSceneScript)))
        {
            ((FirstSceneScript)_Roots[typeof(FirstSceneScript)]).SlotSceneName = "Slot1";
        }
        // Runs after the fill loop, so the TournamentTypeButtons list already holds objects to
        // hide.
        if (_Roots.ContainsKey(typeof(CTournamentsMenu)))
        {
            // Shown for the groups that the "Tournaments" property lists.
            ((CTournamentsMenu)_Roots[typeof(CTournamentsMenu)]).TournamentTypeButtons.ForEach(x => x.gameObject.SetActive(false));
        }
        if (_Roots.ContainsKey(typeof(UpdateControllerScript)))
        {
            UpdateControllerScript Update = (UpdateControllerScript)_Roots[typeof(UpdateControllerScript)];
            // Moving these under ContentParent and hiding it keeps them out of Host.Describe,
            // which lists only objects active in the hierarchy, until ContentParent is shown.
            Update.MessageText.transform.SetParent(Update.ContentParent.transform);
            Update.PlayAppButton.transform.SetParent(Update.ContentParent.transform);
            Update.MessageRawImage.transform.SetParent(Update.ContentParent.transform);
            Update.ContentParent.SetActive(false);
        }
        if (_Roots.ContainsKey(typeof(CTournamentInfo)))
        {
            // A dialog that starts hidden; its button, which closes it, shows it in the output.
            GameObject Panel = ((CTournamentInfo)_Roots[typeof(CTournamentInfo)]).NotEnoughCreditPanel;
            Panel.AddComponent<UnityEngine.UI.Button>();
            Panel.SetActive(false);
        }
        if (_Roots.ContainsKey(typeof(CMenuInfo)))
        {
            CMenuInfo Menu = (CMenuInfo)_Roots[typeof(CMenuInfo)];
            // CMenuInfo is a root only in the slot scenes, whose SlotScene array also lists
            // CTournamentGame, so this lookup finds it.
            CTournamentGame Game = (CTournamentGame)_Roots[typeof(CTournamentGame)];
            foreach (GameObject Panel in new[] { Menu.GameOverMenuPanel, Menu.TournamentOverImage, Game.ParticipiantsUI, Game.BottomUI })
            {
                Panel.AddComponent<Animator>();
                Panel.SetActive(false);
            }
        }
    }

    public static void Build(string _Name)
    {
        Type[] RootTypes;
        // An unknown name throws before any object is made.
        if (!Table.TryGetValue(_Name, out RootTypes))
        {
            throw new ArgumentException("No scene named " + _Name);
        }
        Dictionary<Type, Component> Roots = new Dictionary<Type, Component>();
        // Named "MainCamera" because CSlotMachineBase.Start finds the camera by that name; being
        // in Roots, it also fills any Camera field.
        Roots[typeof(Camera)] = new GameObject("MainCamera").AddComponent<Camera>();
        foreach (Type RootType in RootTypes)
        {
            GameObject Holder = new GameObject(RootType.Name);
            // Inactive until the last loop, so under Unity's rules the scripts don't wake before
            // their fields are filled and SetInspectorValues has run.
            Holder.SetActive(false);
            // CSlotMachineBase and MenuControllerScript fetch this AudioSource with GetComponent
            // in Start.
            Holder.AddComponent<AudioSource>();
            Roots[RootType] = Holder.AddComponent(RootType);
        }
        // A field typed as another root takes that root, e.g. MenuControllerScript.LobbyController
        // gets the CLobby root.
        foreach (Component Root in Roots.Values.ToList())
        {
            Fill(Root, Roots);
        }
        // Must follow the fill loop, since the values set there are reached through fields that
        // Fill assigned.
        SetInspectorValues(Roots);
        foreach (Type RootType in RootTypes)
        {
            Roots[RootType].gameObject.SetActive(true);
        }
    }

    static void Fill(Component _Owner, Dictionary<Type, Component> _Roots)
    {
        // Walks from the concrete type up to Component; DeclaredOnly lists each class's own fields
        // once, including a base class's private ones.
        for (Type OwnerType = _Owner.GetType(); OwnerType != typeof(Component); OwnerType = OwnerType.BaseType)
        {
            foreach (FieldInfo Field in OwnerType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Unity's serializer rule: public or [SerializeField], and not [NonSerialized];
                // [HideInInspector] fields such as LastShowPanelIndex and private ones such as
                // m_Audio are left to the code.
                bool Serialized = Field.IsPublic || Field.IsDefined(typeof(SerializeField));
                if (!Serialized || Field.IsDefined(typeof(NonSerializedAttribute)) || Field.IsDefined(typeof(HideInInspector)))
                {
                    continue;
                }
                // A value that is already set is kept: only null component, GameObject and clip
                // fields and empty component lists are filled.
                object Value = Field.GetValue(_Owner);
                Type FieldType = Field.FieldType;
                if (Value == null && typeof(Component).IsAssignableFrom(FieldType))
                {
                    // A matching root wins; otherwise a name ending in "Base" gets an unparented
                    // template, and any other name gets a child named after the field.
                    Component Root = _Roots.Values.FirstOrDefault(FieldType.IsInstanceOfType);
                    Field.SetValue(_Owner, Root ?? (Field.Name.EndsWith("Base") ? Template(Field.Name, FieldType, _Roots) : Child(_Owner.transform, Field.Name, FieldType, _Roots)));
                }
                else if (Value == null && FieldType == typeof(GameObject))
                {
                    // Asking for Transform makes AddFilled add nothing, so this is an empty child.
                    Field.SetValue(_Owner, Child(_Owner.transform, Field.Name, typeof(Transform), _Roots).gameObject);
                }
                else if (Value == null && FieldType == typeof(AudioClip))
                {
                    // Gives PlayOneShot calls, such as the slot's SpinSound, a clip instead of
                    // null.
                    Field.SetValue(_Owner, new AudioClip { name = Field.Name });
                }
                else if (FieldType.IsGenericType && FieldType.GetGenericTypeDefinition() == typeof(List<>) && typeof(Component).IsAssignableFrom(FieldType.GetGenericArguments()[0]) && (Value == null || ((IList)Value).Count == 0))
                {
                    IList Items = (IList)Activator.CreateInstance(FieldType);
                    // Five for ParticipantsUI and four otherwise, named by index, e.g.
                    // TournamentTypeButtons0 to TournamentTypeButtons3.
                    for (int Index = 0; Index < (Field.Name == "ParticipantsUI" ? 5 : 4); Index++)
                    {
                        Items.Add(Child(_Owner.transform, Field.Name + Index, FieldType.GetGenericArguments()[0], _Roots));
                    }
                    Field.SetValue(_Owner, Items);
                }
            }
        }
    }

    static Component Child(Transform _Parent, string _Name, Type _Type, Dictionary<Type, Component> _Roots)
    {
        GameObject Holder = new GameObject(_Name);
        // Under its owner, so hiding the owner hides it, and Host's path shows it as Owner/Field.
        Holder.transform.SetParent(_Parent);
        return AddFilled(Holder, _Type, _Roots);
    }

    static Component Template(string _Name, Type _Type, Dictionary<Type, Component> _Roots)
    {
        return AddFilled(new GameObject(_Name, true), _Type, _Roots);
    }

    static Component AddFilled(GameObject _Holder, Type _Type, Dictionary<Type, Component> _Roots)
    {
        // A GameObject always has one Transform and Unity allows no second, so the holder's own is
        // returned.
        if (typeof(Transform).IsAssignableFrom(_Type))
        {
            return _Holder.transform;
        }
        Component Result = _Holder.AddComponent(_Type);
        // Fills the new component's own fields in turn, so nested references are filled as well.
        Fill(Result, _Roots);
        return Result;
    }
}
