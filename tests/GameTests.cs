/*
 * Drives the game the way a player would and checks the console text and the scene objects. Each
 * test first calls Play.Scene, which loads a scene, seeds Random, resets the time scale and the
 * quit flag, and starts a fresh capture of console output. The test then runs frames with
 * Play.Until or Play.Frames, which answer talks with Continue and strangers with Refuse by
 * default. JobTests follow whole features from the player's side, and RuleTests pin down the rules
 * those features rest on. Tests run one at a time because they share the static engine state and
 * the captured output.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each job of the game, as a player meets it.
/// </summary>
public class JobTests {
    [Fact]
    public void MainMenuPlaysMusicReturnOpensTheGameThroughLoadingEscapeQuits() {
        // Escape must set Engine.quit within three frames.
        Play.Scene(0);
        Assert.Contains("♪ menu theme", Play.Text);
        Engine.Type("Escape");
        Assert.True(Play.Until(() => Engine.quit, frames: 3));

        // The scene is reloaded because the first half ended by quitting; Play.Scene also clears
        // Engine.quit.
        Play.Scene(0);
        Engine.Type("return");
        Assert.True(Play.Until(() => Play.Game != null, frames: 5));
        // Text from scene 1 printed before text from scene 2 shows that Return reaches the game
        // through the loading scene.
        Assert.True(Play.Text.IndexOf("== scene 1 ==") < Play.Text.IndexOf("== scene 2 =="));
    }

    [Fact]
    public void LoadingScreenLandsInTheSceneAskedForWithTimeRunningAgain() {
        Play.Scene(2);
        // Time is frozen before loading, so the last assertion shows that LoadScene sets the time
        // scale back to 1.
        Time.timeScale = 0f;
        LoadingScreenManager.LoadScene(0);
        Assert.True(Play.Until(() => Object.FindObjectOfType<MainMenu>() != null, frames: 5));
        Assert.Contains("Loading: ...", Play.Text);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TurnsPassWithMealsDayAndNightShotsAndTheTutorialTalks() {
        Play.Scene(2);
        GameManager game = Play.Game;
        Color morning = game.background.color;
        // Until answers every stranger with Refuse, so food falls only through meals while days
        // and nights pass.
        Assert.True(Play.Until(() => game.currentFood == 12));
        Assert.Contains("Stars > night", Play.Text);
        Assert.Contains("Stars > day", Play.Text);
        // The colour is compared with the colour at the first frame, so the day and night cycle
        // must have changed the tint.
        Assert.NotEqual(morning, game.background.color);
        Assert.Matches("♪ (shot|burst of fire)", Play.Text);
        Assert.Contains("Line: We walk by day and rest by night.", Play.Text);
        Assert.Contains("Line: Strangers will ask to join us.", Play.Text);
    }

    [Fact]
    public void StrangersAcceptedJoinRefusedWalkOffAndTheTenthEndsTheRoad() {
        Play.Scene(2);
        GameManager game = Play.Game;
        // The chosen dialogs are copied up front, so any later change to chosenDialogs does not
        // affect which stranger Shown matches.
        Dialog[] chosen = game.chosenDialogs.ToArray();
        // Finds the stranger on screen by matching the dialog name text to a person's fullName.
        // First throws if no chosen dialog matches.
        Dialog Shown() => chosen.First(d => d.person.fullName == Object.FindObjectOfType<DialogManager>().nameText.text);

        Assert.True(Play.Until(() => Play.Asking));
        Dialog joining = Shown();
        // Play.Type also runs the frame that takes the answer, so the next assertions see the
        // join.
        Play.Type("Accept");
        Assert.Contains(joining.person, game.persons);
        Assert.Same(game.muvuca, joining.transform.parent);
        // The group starts with 3 refugees, so a stranger bringing 2 must show "5".
        Assert.Equal((3 + joining.refugees).ToString(), game.refugeesText.text);

        Assert.True(Play.Until(() => Play.Asking));
        Dialog refused = Shown();
        Play.Type("Refuse");
        // The road is taken to be the first parallax layer, and its position is recorded before
        // the walk-off.
        Transform road = Object.FindObjectOfType<ParallaxController>().layers[0].image.transform;
        float x = road.localPosition.x;
        Play.Frames(100);
        Assert.DoesNotContain(refused.person, game.persons);
        // A refused stranger must end up left of peoplePosition, meaning they walked away from the
        // group.
        Assert.True(refused.transform.localPosition.x < game.peoplePosition);
        Assert.NotEqual(x, road.localPosition.x);

        Assert.True(Play.Until(() => Object.FindObjectOfType<ParallaxController>().canEnd, frames: 100000));
        // Split returns one piece more than the number of matches, so 11 pieces means the Refuse
        // button appeared exactly ten times.
        Assert.Equal(10, Play.Text.Split("[Refuse]").Length - 1);
    }

    [Fact]
    public void ResourceChangesShowTheNumbersAndAFeedbackThatRisesAndGoes() {
        Play.Scene(2);
        GameManager game = Play.Game;
        game.ChangeResources(3, 2, -1);
        game.UpdateResources();
        // The start values are food 16, refugees 3 and morale 8, so 16+3, 3+2 and 8-1 give 19, 5
        // and 7.
        Assert.Equal(new[] { "19", "5", "7" }, new[] { game.foodText.text, game.refugeesText.text, game.happinessText.text });
        Play.Frames(2);
        Assert.Contains("Change: +3\nChange: +2\nChange: -1", Play.Text.ReplaceLineEndings("\n"));
        Transform foodPanel = game.foodText.transform.parent;
        // The food panel holds its text plus one feedback object, which is gone again after 150
        // frames.
        Assert.Equal(2, foodPanel.Cast<Transform>().Count());
        Play.Frames(150);
        Assert.Single(foodPanel.Cast<Transform>());
    }

    [Fact]
    public void TheCookAndTheLawyerReactToLowFoodAndMorale() {
        Play.Scene(2);
        GameManager game = Play.Game;
        DialogManager talks = Object.FindObjectOfType<DialogManager>();
        Dialog cook = talks.cookBellowDialog.person.GetComponent<Dialog>();
        game.AddPerson(cook.person, cook);
        game.AddPerson(game.lawyer.person, game.lawyer);
        game.currentFood = 2;
        // Food 2 and morale 8-4=4 are both low, so the cook and the lawyer each have a reason to
        // act.
        game.ChangeResources(0, 0, -4);
        Assert.True(Play.Until(() => Play.Text.Contains("Change: +6")));
        Assert.Contains("Line: Food is short.", Play.Text);
        // The lawyer's walk-out must take every person, leaving the list empty.
        Assert.True(Play.Until(() => game.persons.Count == 0));
        Assert.Contains("Line: Whoever wants to, follow me.", Play.Text);
    }

    [Fact]
    public void LosingFreezesShowsTheEndAndItsButtonsLeadToANewGameOrOut() {
        Play.Scene(2);
        // Morale 8-8=0 loses the game.
        Play.Game.ChangeResources(0, 0, -8);
        Assert.True(Play.Until(() => Play.Text.Contains("[Exit]")));
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("End: Morale is gone", Play.Text);
        int frozen = Play.Text.Length;
        Play.Frames(500);
        // No "Food:" output after the recorded length shows that turns stopped while time was
        // frozen.
        Assert.DoesNotContain("Food:", Play.Text.Substring(frozen));

        // Engine.Type only queues the click; Until runs the frames that handle it.
        Engine.Type("Main menu");
        Assert.True(Play.Until(() => Object.FindObjectOfType<MainMenu>() != null, frames: 5));
        Engine.Type("Return");
        // The null-conditional covers the frames while no GameManager exists yet during loading.
        Assert.True(Play.Until(() => Play.Game?.currentFood == 14));

        Play.Game.ChangeResources(0, 0, -8);
        Assert.True(Play.Until(() => Play.Text.EndsWith("[Exit]\n")));
        Engine.Type("Exit");
        Assert.True(Play.Until(() => Engine.quit, frames: 3));
    }

    [Fact]
    public void TheRoadLoopsToItsEndAndTheEndingLeadsToTheCreditsAndTheMenu() {
        // A time scale of 4.5 plays frames of 1/22 s, where the road moves 8.6 a frame and the
        // group 13.5; the ending still comes as soon in game time as at 100 frames a second.
        float? took = null;
        // Runs at normal speed and at 4.5 times speed; the second run must reach the ending within
        // one game second of the first.
        foreach (float timeScale in new[] { 1f, 4.5f }) {
            Play.Scene(2);
            Time.timeScale = timeScale;
            GameManager game = Play.Game;
            // Holding the token stops turns, so only the ten RemoveToEnd calls move the road
            // toward its end.
            game.GetToken();
            for (int i = 0; i < 10; i++) {
                game.RemoveToEnd();
            }
            int begun = Engine.frameCount;
            Assert.True(Play.Until(() => Play.Text.Contains("Ending: The group crossed.")));
            // Frames times deltaTime turns the frame count into game seconds, so both speeds are
            // measured in the same unit.
            float seconds = (Engine.frameCount - begun) * Time.deltaTime;
            // Only the first run's time is stored; the second run is checked against it.
            took ??= seconds;
            Assert.InRange(seconds, took.Value - 1f, took.Value + 1f);
            // At least one of the first two layers must show its animator with every child object
            // active.
            Assert.Contains(Object.FindObjectOfType<ParallaxController>().layers.Take(2),
                l => l.image.GetComponentInChildren<Animator>().GetComponentsInChildren<Transform>().All(t => t.gameObject.activeSelf));
            Assert.True(Play.Until(() => Object.FindObjectOfType<MainMenu>() != null));
            Assert.Contains("Credits: Thank you for playing", Play.Text);
        }

        // Strips laid edge to edge close up to the 5 of overlap and keep it, loop after loop.
        Play.Scene(0);
        ParallaxController strips = new GameObject("Strips").AddComponent<ParallaxController>();
        // Two pairs of strips start one width apart, 0 and 1920; the first pair moves at 960 and
        // the second at 480, and each strip wraps at -1920.
        strips.layers = new[] { 0f, 1920f, 0f, 1920f }.Select((x, i) => new LayerVelocity {
            image = new GameObject("Strip").AddComponent<Image>(), speed = i < 2 ? 960f : 480f, startingPosition = x, endingPosition = -1920f
        }).ToArray();
        foreach (LayerVelocity strip in strips.layers) {
            strip.image.rectTransform.sizeDelta = new Vector2(1920f, 1080f);
        }
        Play.Frames(8000);
        float Spacing(int pair) => Mathf.Abs(strips.layers[pair].image.rectTransform.localPosition.x - strips.layers[pair + 1].image.rectTransform.localPosition.x);
        // The faster pair gets twice the tolerance of the slower one.
        Assert.InRange(Spacing(0), 1915f - 10f, 1915f + 10f);
        Assert.InRange(Spacing(2), 1915f - 5f, 1915f + 5f);
    }

    [Fact]
    public void HoveringAButtonPlaysTheHighlightSoundAndClickingItTheClickSound() {
        Play.Scene(2);
        // Waits for a talk, so a Continue button is present to hover and click.
        Assert.True(Play.Until(() => Play.Talking));
        int before = Play.Text.Length;
        Engine.Type("Continue");
        Engine.Frame();
        // The highlight sound must come first in the new output, and the click sound anywhere
        // after it.
        Assert.Matches("^♪ highlight\\s+(.*\\s+)*♪ click", Play.Text.Substring(before));
    }
}

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests {
    [Fact]
    public void ChangeResourcesChargesAFoodShortfallDoubleAndTheLawyerLeadsAtMostEveryoneAway() {
        Play.Scene(2);
        GameManager game = Play.Game;
        game.currentFood = 3;
        // Food 3-5 stops at 0. The 2 missing are charged double against morale, so 8-4=4.
        game.ChangeResources(-5, 0, 0);
        game.UpdateResources();
        Assert.Equal("0", game.foodText.text);
        Assert.Equal("4", game.happinessText.text);

        foreach (Dialog dialog in new[] { game.medic, game.lawyer, game.oldman, game.terrorist }) {
            game.AddPerson(dialog.person, dialog);
        }
        // With the lawyer in the group, a triggered change leads every person away, and the
        // refugee count shows 0.
        game.ChangeResources(0, 5, 0, trigger: true);
        game.UpdateResources();
        Assert.Empty(game.persons);
        Assert.Empty(game.personsDialog);
        Assert.Equal("0", game.refugeesText.text);
        game.AddPerson(game.medic.person, game.medic);
        // After the walk-out, adding one person must leave as many registered handlers as persons,
        // not stale extras.
        Assert.Equal(game.persons.Count, game.InvocationLength());
    }

    [Fact]
    public void AMealShortfallLowersMoraleOneForOneAndFoodStaysAtZero() {
        Play.Scene(2);
        GameManager game = Play.Game;
        game.currentFood = 1;
        Assert.True(Play.Until(() => game.foodText.text == "0"));
        // Morale 8 falls to 7, so the meal's shortfall cost exactly one point.
        Assert.Equal("7", game.happinessText.text);
    }

    [Fact]
    public void TheTurnLoopWaitsWhileATokenIsHeldAndATutorialTalkPastTheSecondReleasesItsOwn() {
        Play.Scene(2);
        GameManager game = Play.Game;
        game.GetToken();
        Play.Frames(500);
        // "1" on a line of its own is the first turn, which must not appear while the token is
        // held.
        Assert.DoesNotContain("\n1\n", Play.Text.ReplaceLineEndings("\n"));
        game.ReleaseToken();
        Assert.True(Play.Until(() => Play.Text.ReplaceLineEndings("\n").Contains("\n1\n"), frames: 5));

        // Sets the private tutorial index past the second talk, then starts the inner talk through
        // reflection.
        typeof(GameManager).GetField("tutorialIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, 2);
        typeof(GameManager).GetMethod("StartInnerTalk", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);
        Assert.False(Play.Talking);
        // No talk is open, yet turn 3 arrives, so that talk released its own token.
        Assert.True(Play.Until(() => Play.Text.ReplaceLineEndings("\n").Contains("\n3\n"), frames: 700));
    }

    [Fact]
    public void TheEndingGoesToTheTerroristThenThePhotographerThenThePolitician() {
        string[] endings = { "Ending: The quiet man", "Ending: The photographer's", "Ending: The politician's" };
        for (int first = 0; first < 3; first++) {
            Play.Scene(2);
            GameManager game = Play.Game;
            game.GetToken();
            // Skip drops the earlier candidates; with first=1 only the photographer and the
            // politician join, so the photographer's ending is expected.
            foreach (Dialog dialog in new[] { game.terrorist, game.photographer, game.politc }.Skip(first)) {
                game.AddPerson(dialog.person, dialog);
            }
            game.ConfirmEnd();
            Assert.True(Play.Until(() => Play.Text.Contains("Ending:")));
            Assert.Contains(endings[first], Play.Text);
        }
    }

    [Fact]
    public void EachOfTheCooksTwoLimitsReactsOnce() {
        foreach (int food in new[] { 2, 40 }) {
            Play.Scene(2);
            GameManager game = Play.Game;
            DialogManager talks = Object.FindObjectOfType<DialogManager>();
            Dialog cook = talks.cookBellowDialog.person.GetComponent<Dialog>();
            game.AddPerson(cook.person, cook);
            // 2 falls under the short-food limit of 5, and 40 is taken as the feast limit.
            string line = food < 5 ? "Food is short" : "Tonight we feast";
            game.currentFood = food;
            Assert.True(Play.Until(() => Play.Text.Contains(line) && !Play.Talking));
            // Setting the same food again checks that the cook does not react a second time to the
            // limit already passed.
            game.currentFood = food;
            Play.Frames(2000);
            Assert.Single(Play.Text.Split(line).Skip(1));
        }
    }

    [Fact]
    public void TheUnemployedsSecondTalkIsGoodWithTheMedicAndCostsTheOldManWithout() {
        foreach (bool medic in new[] { true, false }) {
            Play.Scene(2);
            GameManager game = Play.Game;
            DialogManager talks = Object.FindObjectOfType<DialogManager>();
            Dialog unemployed = talks.unemployedDialog.person.GetComponent<Dialog>();
            foreach (Dialog dialog in medic ? new[] { unemployed, game.oldman, game.medic } : new[] { unemployed, game.oldman }) {
                game.AddPerson(dialog.person, dialog);
            }
            game.currentFood = 3;
            Assert.True(Play.Until(() => Play.Text.Contains(medic ? "The medic cared" : "the old man did not wake up") && !Play.Talking));
            // The old man stays only in the run that has the medic.
            Assert.Equal(medic, game.HasPerson(game.oldman.person));
        }
    }
}
