/*
 * Builds the game's three scenes as object trees in code and drives the engine loop from the main
 * thread, while a background thread hands each console line to Engine.Type. Main registers one
 * builder per scene index, starts the reader, asks for scene 0 and then runs frames until
 * Application.Quit sets Engine.quit. Each builder creates objects through the small helpers at the
 * end (Make, Hidden, Label, Picture, Choice, Strip, Stranger, Talk) and fills the components'
 * fields, so the scripts find everything wired when their Start runs. All images and characters
 * share the one blank sprite.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine player's part. It holds the three scenes as the engine's scene
/// files would (objects and field values, blank art, placeholder names and lines), runs the
/// frames and passes on each typed line.
/// </summary>
public static class Program {
    static readonly Sprite blank = new Sprite { name = "blank" };

    public static void Main() {
        Register();
        // A background thread does not keep the process alive, so Main can return when the frame
        // loop ends even while ReadLine is still waiting; the lines cross threads through
        // Engine.Type's concurrent queue.
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                Engine.Type(line);
            }
        }) { IsBackground = true }.Start();
        // LoadScene only records the index, so the first Frame runs with no objects and builds
        // scene 0 at its end; the scene's Awake and Start come in the next frame.
        SceneManager.LoadScene(0);
        while (!Engine.quit) {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The build's scene list: 0 the main menu, 1 the loading screen, 2 the game.
    /// </summary>
    public static void Register() {
        // The indices must match what the scripts load: LoadingScreenManager always opens index 1
        // first and then the scene it was asked for.
        Engine.scenes[0] = MainMenuScene;
        Engine.scenes[1] = LoadingScene;
        Engine.scenes[2] = GameScene;
    }

    static void MainMenuScene() {
        Make("Main menu", null).AddComponent<MainMenu>();
        Audio(null);
        Label("Title", null, "The long road. Type Return to play, Escape to quit.");
    }

    static void LoadingScene() {
        Make("Loading screen", null).AddComponent<LoadingScreenManager>();
        Label("Loading", null, "...");
    }

    static void GameScene() {
        Transform canvas = Make("Canvas", null).transform;
        // This source on the canvas is the one every Choice button plays its hover and click
        // sounds through; Audio below adds a separate source for music on its own child.
        AudioSource uiSound = canvas.gameObject.AddComponent<AudioSource>();
        Audio(canvas);
        GameManager game = Make("Game", canvas).AddComponent<GameManager>();
        game.canvas = (RectTransform)canvas;
        game.turnDuration = 2f;
        game.numOfTurns = 4;
        game.startingFood = 16;
        game.startingRefugees = 3;
        game.startingHappiness = 8;
        game.morning = new Color(1f, 0.8f, 0.6f);
        game.noon = new Color(0.6f, 0.8f, 1f);
        game.endOfAfternoon = new Color(1f, 0.5f, 0.3f);
        game.midnight = new Color(0.05f, 0.05f, 0.2f);
        game.background = Picture("Sky", canvas);
        game.stars = Make("Stars", canvas).AddComponent<Animator>();

        ParallaxController parallax = Make("Parallax", canvas).AddComponent<ParallaxController>();
        // Each layer is a pair of strips: B starts 1915 to A's right, 5 less than the 1920 strip
        // width, and the hills move at 96, half the road's 192; only the road strips carry the
        // border.
        parallax.layers = new[] {
            Strip("Road A", canvas, 192f, 0f, true), Strip("Road B", canvas, 192f, 1915f, true),
            Strip("Hills A", canvas, 96f, 0f, false), Strip("Hills B", canvas, 96f, 1915f, false)
        };

        game.foodText = Label("Food", Make("Food panel", canvas).transform, "");
        game.refugeesText = Label("Refugees", Make("Refugees panel", canvas).transform, "");
        game.happinessText = Label("Morale", Make("Morale panel", canvas).transform, "");
        game.feedbackText = Label("Change", canvas, "");
        // Kept inactive, so its FeedbackText never starts on this object: that Start fades the
        // text and destroys its object.
        game.feedbackText.gameObject.AddComponent<FeedbackText>();
        game.feedbackText.gameObject.SetActive(false);

        game.shootSounds = new[] { Clip("shot"), Clip("burst of fire") };
        game.shoots = new[] { Shots("Shots far", canvas), Shots("Shots near", canvas) };

        game.mainChar = Make("Karim", canvas).AddComponent<Animator>();
        // Karim has no lines of his own; the returned Person is the speaker of the tutorial and
        // inner talks below, giving them his name and portrait.
        Person karim = Character(game.mainChar.gameObject, Person.Type.None, "Karim");
        game.child = Hidden("Daughter", canvas);
        game.child2 = Hidden("Daughter at the gate", canvas);
        game.gate = new[] { Make("Left gate", canvas).AddComponent<Animator>(), Make("Right gate", canvas).AddComponent<Animator>() };
        game.muvuca = (RectTransform)Make("Group", canvas).transform;
        game.peoplePosition = -200f;

        Transform strangers = Make("Strangers", canvas).transform;
        // The three numbers are food, refugees and happiness, which Dialog.Answer applies on
        // Accept: taking the lawyer costs 1 food and adds 1 refugee and 1 morale.
        game.lawyer = Stranger("Lawyer", Person.Type.Lawyer, strangers, -1, 1, 1, "I know the papers they will ask for at the border.");
        game.medic = Stranger("Medic", Person.Type.None, strangers, 0, 1, 2, "I can tend the sick on the way.");
        game.oldman = Stranger("Old man", Person.Type.None, strangers, -2, 1, -1, "I walk slowly, but I will not stop.");
        game.terrorist = Stranger("Terrorist", Person.Type.None, strangers, 3, 1, 0, "I have bread, and I ask no questions.");
        game.politc = Stranger("Politician", Person.Type.None, strangers, 2, 2, 1, "My friends and I have food to share.");
        game.photographer = Stranger("Photographer", Person.Type.None, strangers, 0, 1, 1, "The world must see this road.");
        // The cook and the unemployed are kept only in allDialogs and as speakers of the trigger
        // talks below, not in fields of their own.
        Dialog cook = Stranger("Cook", Person.Type.Cook, strangers, 5, 1, 1, "I can make a meal out of almost nothing.");
        Dialog unemployed = Stranger("Unemployed", Person.Type.Unemployed, strangers, -2, 1, 0, "I lost my work. I only need to eat.");
        game.allDialogs = new List<Dialog> { game.lawyer, game.medic, game.oldman, game.terrorist, game.politc, game.photographer, cook, unemployed };
        game.genericGo = Make("Generic strangers", canvas);
        // These returns are dropped; the generic strangers are reached only through genericGo. The
        // family has two lines, so Continue shows on the first and Accept and Refuse only on the
        // last.
        Stranger("Family", Person.Type.None, game.genericGo.transform, -3, 3, 1, "We are five.", "Please, the children are tired.");
        Stranger("Farmer", Person.Type.None, game.genericGo.transform, 6, 1, 0, "I carry what is left of my harvest.");
        Stranger("Widow", Person.Type.None, game.genericGo.transform, -1, 1, -1, "I have nobody left.");
        Stranger("Student", Person.Type.None, game.genericGo.transform, 0, 1, 1, "I will keep everyone's spirits up.");

        Transform talks = Make("Talks", canvas).transform;
        // Talks made from a name get a plain holder with no body, so they borrow an existing
        // Person; zero changes mean their end moves no resources.
        game.tutorialInnerDialogs = new[] {
            Talk("Tutorial 1", talks, karim, 0, 0, 0, "We walk by day and rest by night.", "Every few turns we eat: one ration each, and two for us."),
            Talk("Tutorial 2", talks, karim, 0, 0, 0, "Strangers will ask to join us.", "Think of the food before you say yes.")
        };
        game.innerDialogs = new[] {
            Talk("Inner 1", talks, karim, 0, 0, 0, "The shots sound closer tonight."),
            Talk("Inner 2", talks, karim, 0, 0, 0, "My daughter asks how far the border is."),
            Talk("Inner 3", talks, karim, 0, 0, 0, "We have to keep going.")
        };

        // Starts hidden; DialogManager shows it for each talk and hides it at the talk's end, and
        // the buttons inside appear only while both the box and their own object are active.
        GameObject box = Hidden("Dialog box", canvas);
        game.dialogBox = box;
        DialogManager dialogs = Make("Dialogs", canvas).AddComponent<DialogManager>();
        dialogs.nameText = Label("Name", box.transform, "");
        dialogs.portrait = Picture("Portrait", box.transform);
        dialogs.lineText = Label("Line", box.transform, "");
        dialogs.acceptButton = Choice("Accept", box.transform, uiSound);
        dialogs.refuseButton = Choice("Refuse", box.transform, uiSound);
        dialogs.continueButton = Choice("Continue", box.transform, uiSound);
        // Matches the x at which Stranger places every stranger, so a refused stranger walks back
        // to where it waited: from x 0 that takes (0 + 1200) / 60 = 20 s.
        dialogs.leavePartyPosition = -1200f;
        // Trigger talks apply their numbers when they end: the short cook talk adds 6 food and 1
        // morale, the feast spends 6 food for 3 morale, and the lawyer's 2 refugees go with
        // trigger set.
        dialogs.cookBellowDialog = Talk("Cook short", talks, cook.person, 6, 0, 1, "Food is short. I found roots and made soup.");
        dialogs.cookAboveDialog = Talk("Cook feast", talks, cook.person, -6, 0, 3, "We have plenty. Tonight we feast!");
        dialogs.lawyerDialog = Talk("Lawyer leaves", talks, game.lawyer.person, 0, 2, 0, "Nobody believes in this march any more.", "Whoever wants to, follow me.");
        dialogs.unemployedDialog = Talk("Unemployed hungry", talks, unemployed.person, 0, 0, -1, "There is not enough food, and the old man is ill.");
        dialogs.unemployedDialogGood = Talk("Medic helps", talks, unemployed.person, 0, 0, 2, "The medic cared for the old man. He is better.");
        dialogs.unemployedDialogBad = Talk("Old man dies", talks, unemployed.person, 0, 0, -1, "Without a medic, the old man did not wake up.");

        // Alpha 0 keeps these invisible until something raises it.
        game.flash = Picture("Flash", canvas, 0f);
        game.zeramento = Picture("Ending picture", canvas, 0f);
        game.zeramentoSprites = new[] { blank, blank, blank, blank };
        game.terroristTorso = blank;
        game.zeramentoText = Label("Ending", canvas, "");
        game.zeramentoContent = new[] {
            "The quiet man was carrying a bomb. Nobody crossed.",
            "The photographer's pictures went around the world, but the gates stayed shut.",
            "The politician's friends crossed. The rest of us stayed outside.",
            "The group crossed. Karim stayed behind with his daughter."
        };
        game.credits = Label("Credits", canvas, "", 0f);
        game.creditsStrings = new[] { "A game about the long road", "Thank you for playing" };

        // Made at alpha 0 with text already set, so nothing prints now; the line prints once its
        // alpha rises above 0.
        game.endGameText = Label("End", canvas, "Morale is gone: the group breaks apart.", 0f);
        // In the console these are pressed by typing their names, and only after something shows
        // them, since Choice makes them hidden.
        Button menu = Choice("Main menu", canvas, uiSound);
        menu.onClick.AddListener(game.MainMenu);
        Button exit = Choice("Exit", canvas, uiSound);
        exit.onClick.AddListener(game.Exit);
        game.endGameButtons = new[] { menu, exit };
    }

    /// <summary>
    /// A null parent leaves the object at the root; only Stranger passes an x.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0f) {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent);
        made.transform.localPosition = new Vector3(x, 0f, 0f);
        return made;
    }

    /// <summary>
    /// An inactive object and its whole subtree are skipped by the frame's Awake, Start and Update
    /// and by FindObjectOfType.
    /// </summary>
    static GameObject Hidden(string name, Transform parent) {
        GameObject hidden = Make(name, parent);
        hidden.SetActive(false);
        return hidden;
    }

    /// <summary>
    /// The colour is set before the text on purpose: with alpha 0 the text then prints nothing,
    /// while with alpha 1 a non-empty text prints at once, as the main menu's title does when
    /// built.
    /// </summary>
    static Text Label(string name, Transform parent, string text, float alpha = 1f) {
        Text label = Make(name, parent).AddComponent<Text>();
        label.color = new Color(1f, 1f, 1f, alpha);
        label.text = text;
        return label;
    }

    static Image Picture(string name, Transform parent, float alpha = 1f) {
        Image picture = Make(name, parent).AddComponent<Image>();
        picture.color = new Color(1f, 1f, 1f, alpha);
        picture.sprite = blank;
        return picture;
    }

    static AudioClip Clip(string name) {
        return new AudioClip { name = name };
    }

    static void Audio(Transform parent) {
        AudioController audio = Make("Audio", parent).AddComponent<AudioController>();
        audio.musicSource = audio.gameObject.AddComponent<AudioSource>();
        audio.musics = new[] { Clip("menu theme"), Clip("road theme"), Clip("credits theme") };
    }

    static ParticleSystem Shots(string name, Transform parent) {
        GameObject shots = Make(name, parent);
        shots.AddComponent<AudioSource>();
        return shots.AddComponent<ParticleSystem>();
    }

    /// <summary>
    /// A hidden button with its hover and click sounds.
    /// </summary>
    static Button Choice(string name, Transform parent, AudioSource source) {
        // Returned hidden, so the button shows, and prints its name, only when a script activates
        // it.
        GameObject choice = Hidden(name, parent);
        UIButton sounds = choice.AddComponent<UIButton>();
        sounds.audioSource = source;
        sounds.highlightClip = Clip("highlight");
        sounds.clickClip = Clip("click");
        return choice.AddComponent<Button>();
    }

    /// <summary>
    /// A background strip 1920 wide; the road's strips hold the border, hidden until the end.
    /// </summary>
    static LayerVelocity Strip(string name, Transform parent, float speed, float x, bool road) {
        // The x given to Strip goes only into startingPosition; the image itself is made at local
        // x 0.
        Image image = Picture(name, parent);
        image.rectTransform.sizeDelta = new Vector2(1920f, 1080f);
        if (road) {
            Transform border = Make("Border", image.transform).AddComponent<Animator>().transform;
            Hidden("Border fence", border);
            Hidden("Border guards", border);
        }
        return new LayerVelocity { image = image, speed = speed, startingPosition = x, replayPosition = 1915f, endingPosition = -1920f };
    }

    static Person Character(GameObject body, Person.Type type, string fullName) {
        body.AddComponent<Image>().sprite = blank;
        Make("Head", body.transform).AddComponent<Image>().sprite = blank;
        Make("Torso", body.transform).AddComponent<Image>().sprite = blank;
        Person person = body.AddComponent<Person>();
        person.type = type;
        person.fullName = fullName;
        person.image = blank;
        return person;
    }

    /// <summary>
    /// A stranger waiting off the road, behind the group.
    /// </summary>
    static Dialog Stranger(string name, Person.Type type, Transform parent, int food, int refugees, int happiness, params string[] lines) {
        // Strangers wait at x -1200, the same spot leavePartyPosition sends refused strangers and
        // leavers to.
        GameObject body = Make(name, parent, -1200f);
        body.AddComponent<Animator>();
        return Talk(body, Character(body, type, name), food, refugees, happiness, lines);
    }

    static Dialog Talk(string name, Transform parent, Person person, int food, int refugees, int happiness, params string[] lines) {
        return Talk(Make(name, parent), person, food, refugees, happiness, lines);
    }

    static Dialog Talk(GameObject holder, Person person, int food, int refugees, int happiness, string[] lines) {
        Dialog dialog = holder.AddComponent<Dialog>();
        dialog.person = person;
        dialog.lines = lines;
        dialog.food = food;
        dialog.refugees = refugees;
        dialog.happiness = happiness;
        return dialog;
    }
}
