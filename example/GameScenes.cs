/*
 * Builds the game's scenes in code and starts the game from them. Start registers a builder under
 * each scene name: the game scene, one per character, one per distinct world and one per
 * milestone. It then loads the game scene. BuildGame creates the Gui, with one view per GuiViews
 * field, and the Game object with its cameras, audio, default platform and singleton objects. Add
 * and Fill call each other through reflection: each public object field that is still empty gets a
 * child of its own, and so on down. BuildCharacter reads Game.Instance.Mixer, so a character scene
 * relies on the game scene being built first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: builds what the game's scenes would hold (scene files are not written), registers the scenes
/// by name and loads the game's scene. The tests start the game through it too.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// Add gives every view one clip of 0.3 seconds for each of these names, so Play finds a clip
    /// for any of them, and an Outro ends the hide once it stops.
    /// </summary>
    static readonly string[] Sequences = { "Intro", "Outro", "Tap", "NoFuelIntro", "NoFuelLoop", "MenuIntro", "MenuOutro", "Count", "HighScoreCount", "AchievementCount" };

    /// <summary>
    /// Templates are keyed by object name. Views fill the placeholders from sceneText, so
    /// PlatformsText with a best of 12 shows "12 platforms!".
    /// </summary>
    static readonly Dictionary<string, string> Templates = new Dictionary<string, string>
    {
        { "CreditsToGoText", "{C} coins to go" }, { "ToGoText", "for a ticket" }, { "TimerText", "Arrives in {T}" },
        { "CharactersText", "{N}/{T} characters" }, { "SelfiesText", "{N}/{T} selfies" }, { "BackToText", "Back to platform {N}" },
        { "AchievementText", "{N}/{T} achievements" }, { "BestScoreText", "Best combo {R}" }, { "StandardCost", "{C} coins" },
        { "CurrentCoins", "You have {C} coins" }, { "FriendsPlayingCounter", "{N} friends playing" }, { "NameText", "{N}" },
        { "PlatformsText", "{N} platforms!" }, { "SkipOverText", "Skip over!" },
    };

    // Text objects that the scene keeps under a button, shown only with it.
    static readonly Dictionary<string, string> TextParents = new Dictionary<string, string>
    {
        { "CreditsToGoText", "TicketToGoButton" }, { "ToGoText", "TicketToGoButton" }, { "TimerText", "OnRouteButton" },
        { "CharactersText", "CharacterButton" }, { "SelfiesText", "SelfieButton" }, { "BackToText", "BackToPlatformButton" },
        { "AchievementText", "AchievementsButton" }, { "BestScoreText", "LeaderboardButton" },
    };

    // Buttons that the platform menu lists as plain buttons and the scene gives their own class.
    static readonly Dictionary<string, Type> Buttons = new Dictionary<string, Type>
    {
        { "GooglePlayButton", typeof(GooglePlayButton) }, { "SoundButton", typeof(SoundButton) }, { "FacebookButton", typeof(FacebookButton) },
    };

    /// <summary>
    /// Starts the game as the engine would: a fresh engine, the scenes registered, the game's scene loaded.
    /// </summary>
    public static void Start(string dataPath, string positionServer)
    {
        Engine.Reset();
        Engine.PersistentDataPath = dataPath;
        PositionServer.host = positionServer;
        Engine.RegisterScene("Game", BuildGame);
        foreach (Character character in Characters.List)
        {
            // A C# foreach variable is fresh on each pass, so each lambda builds its own character
            // rather than the last one in the list.
            Engine.RegisterScene(character.SceneName, () => BuildCharacter(character));
        }
        // Distinct registers each world only once, even though several characters share it; the
        // current list yields two, WorldMars and WorldMoon.
        foreach (string world in Characters.List.Select(c => c.World).Distinct())
        {
            Engine.RegisterScene(world, () => new GameObject(world).AddComponent<WorldCustomizer>().Ground = new Texture2D());
        }
        foreach (MilestoneDef milestone in Milestones.List)
        {
            Engine.RegisterScene(milestone.SceneName, () => new GameObject(milestone.SceneName).AddComponent<ReoffsetObject>());
        }
        // Single mode replaces whatever scene is loaded, and the game scene builds the Gui and the
        // Game that the others use.
        SceneManager.LoadScene("Game", LoadSceneMode.Single);
    }

    /// <summary>
    /// Runs frames until the game is ready; false when it is not ready after the given number of frames.
    /// </summary>
    public static bool RunUntilReady(int maxFrames = 600)
    {
        // The loop stops as soon as Ready is true. The result is Ready itself, so a maxFrames of 0
        // runs no frame and only reports the current state.
        for (int i = 0; i < maxFrames && !Game.Instance.Ready; i++)
        {
            Engine.Frame();
        }
        return Game.Instance.Ready;
    }

    static void BuildGame()
    {
        Gui gui = new GameObject("Gui").AddComponent<Gui>();
        // GuiViews.All gathers the set fields once and caches them, so every view field must be
        // filled here before anything reads All; otherwise All would stay empty.
        foreach (FieldInfo field in typeof(GuiViews).GetFields())
        {
            field.SetValue(gui.views, Add(gui.transform, field.Name, field.FieldType));
        }
        gui.views.ArrivalHUD.Button.gameObject.SetActive(false);
        gui.views.FuelBar.FuelAnimation.clip = new AnimationClip("Fuel", 1f);
        // Add gave the fuel bar a NoFuelLoop clip like every other view; only this one is made to
        // repeat.
        gui.views.FuelBar.GetComponent<Animation>().GetClip("NoFuelLoop").wrapMode = WrapMode.Loop;
        MenuPlatform menu = gui.views.MenuPlatform;
        // The MenuPlatform fields were already filled by Fill, so the array collects the same
        // objects that those fields hold.
        menu.AllButtons = new[] { menu.CharacterButton, menu.TicketButton, menu.SelfieButton, menu.BackToPlatformButton, menu.AchievementsButton,
            menu.LeaderboardButton, menu.FacebookButton, menu.GooglePlayButton, menu.SoundButton, menu.TicketToGoButton, menu.OnRouteButton, menu.ExpandButton };
        // Fill made these texts children of the menu itself. Moving each one under its button
        // makes it show and hide with the button; for example, TimerText goes under OnRouteButton.
        foreach (KeyValuePair<string, string> text in TextParents)
        {
            Component child = (Component)typeof(MenuPlatform).GetField(text.Key).GetValue(menu);
            child.transform.parent = ((Component)typeof(MenuPlatform).GetField(text.Value).GetValue(menu)).transform;
        }
        GuiScroll scroll = gui.views.FriendsRanking.Scroll;
        // GuiScroll.ClampOffset uses the window width: with content 10 wide, the x offset is kept
        // between -4 and 0.
        scroll.Window = new Rect(0f, 0f, 6f, 4f);
        Add(scroll.transform, "Item", typeof(FriendRankingItem));

        Game game = new GameObject("Game").AddComponent<Game>();
        game.Mixer = new AudioMixer();
        game.Mixer.SetFloat("masterPitch", 1f);
        // The main camera is a root object rather than a child of Game. Its Camera is added
        // separately, since Add only gives it the MainCamera component.
        game.MainCamera = (MainCamera)Add(null, "MainCamera", typeof(MainCamera));
        game.MainCamera.gameObject.AddComponent<Camera>();
        game.ComposeCamera = (Camera)Add(game.transform, "ComposeCamera", typeof(Camera));
        game.CharacterCamera = (Camera)Add(game.transform, "CharacterCamera", typeof(Camera));
        game.StartPosition = game.transform;
        game.Bounce = game.gameObject.AddComponent<AudioSource>();
        game.DefaultPlatform = new GameObject("Platform");
        game.DefaultPlatform.AddComponent<Platform>();
        // Kept inactive, so this platform object is neither shown nor updated on its own.
        game.DefaultPlatform.SetActive(false);

        foreach (Type singleton in new[] { typeof(WorldGenerator), typeof(GameInput), typeof(Arrival), typeof(AchievementManager), typeof(GooglePlayManager),
            typeof(LocalNotifications), typeof(SupersonicManager), typeof(PositionServer), typeof(Pomelo.Facebook) })
        {
            // Each singleton becomes its own root object, named after its type. Add fills its
            // fields only when the type comes from the game's assembly.
            Add(null, singleton.Name, singleton);
        }
    }

    static void BuildCharacter(Character character)
    {
        GameObject root = new GameObject(character.Name);
        Lander lander = root.AddComponent<Lander>();
        root.AddComponent<Rigidbody>();
        lander.ExplosionSound = root.AddComponent<AudioSource>();
        // The explosion plays through a group of the game's mixer, so the game scene must exist
        // before a character scene is built.
        lander.ExplosionSound.outputAudioMixerGroup = new AudioMixerGroup { audioMixer = Game.Instance.Mixer };
    }

    /// <summary>
    /// Adds a child object with the component, then fills the component's empty object fields with children of their own,
    /// as a scene holds them; a view gets its named sequences, a button its collider, a text its template.
    /// </summary>
    static Component Add(Transform parent, string name, Type type)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        // AddComponent<T> is called through reflection because the component type is only known at
        // run time.
        Component component = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(child, null);
        if (component is GuiButton)
        {
            ((GuiButton)component).Collider2D = child.AddComponent<Collider2D>();
        }
        if (component is GuiView)
        {
            // GuiButton derives from GuiView, so buttons get these clips as well as their
            // collider.
            Animation animation = child.AddComponent<Animation>();
            foreach (string sequence in Sequences)
            {
                animation.AddClip(new AnimationClip(sequence, 0.3f), sequence);
            }
        }
        TextMeshPro text = component as TextMeshPro;
        if (text != null)
        {
            string template;
            // An object whose name has no template keeps its own name as text, for example the
            // counter's "Text", until its view overwrites it.
            text.sceneText = Templates.TryGetValue(name, out template) ? template : name;
            text.text = text.sceneText;
        }
        // Only the game's own types are filled, so components such as Camera or TextMeshPro keep
        // their fields as they are.
        if (type.Assembly == typeof(Game).Assembly)
        {
            Fill(component);
        }
        return component;
    }

    /// <summary>
    /// Walks the public instance fields and skips those already set, such as views assigned earlier
    /// or values from field initializers. An empty GameObject field gets a bare child, and an empty
    /// component field gets a child through Add, which fills it in turn. Transform fields are
    /// skipped because every object already has one. Fields of any other type stay untouched.
    /// </summary>
    static void Fill(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.GetValue(component) != null)
            {
                continue;
            }
            if (field.FieldType == typeof(GameObject))
            {
                GameObject child = new GameObject(field.Name);
                child.transform.parent = component.transform;
                field.SetValue(component, child);
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(Transform))
            {
                Type type;
                // The name decides the class here. A field named SoundButton gets a SoundButton
                // component, which the field's declared type must accept.
                field.SetValue(component, Add(component.transform, field.Name, Buttons.TryGetValue(field.Name, out type) ? type : field.FieldType));
            }
        }
    }
}
