/*
 * Reacts to the game's food, humor and people values, according to the character's type, by arming
 * a delayed story event. Trigger checks the threshold for the type. When the threshold is crossed,
 * it sets a two-turn countdown and subscribes a handler to GameManager.onTurnTriggerEnd. On each
 * turn end the handler counts down. At zero it takes a token, unsubscribes itself, pauses the
 * parallax and opens a dialog. The unemployed type has a second stage that can only arm after its
 * first dialog has fired.
 */
using UnityEngine;

public class Person : MonoBehaviour {
    public enum Type {
        Cook, Lawyer, Unemployed, None
    }

    public Type type = Type.None;
    public string fullName;
    public Sprite image;

    /// <summary>
    /// One flag per cook threshold, so each threshold can arm only once.
    /// </summary>
    private bool bellowLimit;
    private bool aboveLimit;

    private GameManager gameManager;

    private int cookTurns;
    private int lawyerTurns;
    private bool lawyerOnce;
    private bool unemployedOnce;
    private bool unemployedTwice;
    private int unemployedTurns;
    private bool canStart;

    public void Trigger(int food, int humor, int people) {
        // The first call caches the GameManager and resets all the flags.
        if (gameManager == null) {
            bellowLimit = false;
            aboveLimit = false;
            lawyerOnce = false;
            unemployedOnce = false;
            unemployedTwice = false;
            canStart = false;
            gameManager = FindObjectOfType<GameManager>();
        }


        // Acts only when GameManager.InvocationLength() equals the number of persons.
        if (gameManager.InvocationLength() == gameManager.persons.Count) {
            switch (type) {
                case Type.Cook:
                    Cook(food, humor, people);
                    break;
                case Type.Lawyer:
                    Lawyer(food, humor, people);
                    break;
                case Type.Unemployed:
                    Unemployed(food, humor, people);
                    break;
                case Type.None:
                    break;
            }
        }
    }

    private void Cook(int food, int humor, int people) {
        if (!bellowLimit && food < 5) {
            bellowLimit = true;
            // A handler added while the event is being raised first runs on the next raise. It
            // then sees cookTurns as 2, then 1, and fires on the third turn end, when the count is
            // 0.
            cookTurns = 2;
            gameManager.onTurnTriggerEnd += CookBellowTurn;
        }

        if (!aboveLimit && food > 20) {
            aboveLimit = true;
            cookTurns = 2;
            gameManager.onTurnTriggerEnd += CookAboveTurn;
        }

        // With both thresholds armed, Trigger has nothing left to do, so it leaves the event.
        if (aboveLimit && bellowLimit) {
            gameManager.onTurnTriggerEnd -= Trigger;
        }
    }

    private void CookBellowTurn(int food, int humor, int people) {
        if (cookTurns <= 0) {
            gameManager.GetToken();
            gameManager.onTurnTriggerEnd -= CookBellowTurn;
            FindObjectOfType<ParallaxController>().Stop();
            DialogManager dialogManager = FindObjectOfType<DialogManager>();
            dialogManager.StartTriggerDialog(dialogManager.cookBellowDialog);
        }
        cookTurns--;
    }

    private void CookAboveTurn(int food, int humor, int people) {
        if (cookTurns <= 0) {
            gameManager.GetToken();
            gameManager.onTurnTriggerEnd -= CookAboveTurn;
            FindObjectOfType<ParallaxController>().Stop();
            DialogManager dialogManager = FindObjectOfType<DialogManager>();
            dialogManager.StartTriggerDialog(dialogManager.cookAboveDialog);
        }
        cookTurns--;
    }

    private void Lawyer(int food, int humor, int people) {
        if (humor < 5 && !lawyerOnce) {
            lawyerOnce = true;
            lawyerTurns = 2;
            gameManager.onTurnTriggerEnd += LawyerTrigger;
        }
    }

    private void LawyerTrigger(int food, int humor, int people) {
        if (lawyerTurns <= 0) {
            gameManager.GetToken();
            gameManager.onTurnTriggerEnd -= LawyerTrigger;
            // The lawyer has a single event, so Trigger is detached along with the handler.
            gameManager.onTurnTriggerEnd -= Trigger;
            FindObjectOfType<ParallaxController>().Stop();
            DialogManager dialogManager = FindObjectOfType<DialogManager>();
            dialogManager.StartTriggerDialog(dialogManager.lawyerDialog);
        }
        lawyerTurns--;
    }

    private void Unemployed(int food, int humor, int people) {
        if (food < 7 && !unemployedOnce) {
            unemployedOnce = true;
            unemployedTurns = 2;
            gameManager.onTurnTriggerEnd += UnemployedTrigger;
        } else if (unemployedOnce && !unemployedTwice && canStart) {
            unemployedTwice = true;
            unemployedTurns = 2;
            gameManager.onTurnTriggerEnd += UnemployedTrigger2;
        }
    }

    private void UnemployedTrigger(int food, int humor, int people) {
        if (unemployedTurns <= 0) {
            gameManager.GetToken();
            gameManager.onTurnTriggerEnd -= UnemployedTrigger;
            canStart = true;
            FindObjectOfType<ParallaxController>().Stop();
            DialogManager dialogManager = FindObjectOfType<DialogManager>();
            dialogManager.StartTriggerDialog(dialogManager.unemployedDialog);
        }
        unemployedTurns--;
    }

    private void UnemployedTrigger2(int food, int humor, int people) {
        if (unemployedTurns <= 0) {
            gameManager.GetToken();
            gameManager.onTurnTriggerEnd -= UnemployedTrigger2;
            FindObjectOfType<ParallaxController>().Stop();
            DialogManager dialogManager = FindObjectOfType<DialogManager>();
            // Chooses the good or bad dialog by what HasPerson returns for the medic's person.
            if (gameManager.HasPerson(gameManager.medic.person)) {
                dialogManager.StartTriggerDialog(dialogManager.unemployedDialogGood);
            } else {
                dialogManager.StartTriggerDialog(dialogManager.unemployedDialogBad);
            }
        }
        unemployedTurns--;
    }
}
