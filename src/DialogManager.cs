using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the dialog box: shows one talk at a time, line by line with Continue, a stranger's last
/// line with Accept and Refuse, and runs what the talk's end does. A talk that comes while
/// another is shown waits for it.
/// </summary>
public class DialogManager : MonoBehaviour {
    public Text nameText;
    public Image portrait;
    public Text lineText;
    public Button acceptButton;
    public Button refuseButton;
    public Button continueButton;

    /// <summary>
    /// Where departing people walk to, at 60 units/s.
    /// </summary>
    public float leavePartyPosition;

    public Dialog cookBellowDialog;
    public Dialog cookAboveDialog;
    public Dialog lawyerDialog;
    public Dialog unemployedDialog;
    public Dialog unemployedDialogGood;
    public Dialog unemployedDialogBad;

    GameManager gameManager;
    readonly Queue<Action> waiting = new Queue<Action>();
    Dialog current;
    int line;
    bool asking;
    Action<bool> onEnd;

    void Start() {
        gameManager = FindObjectOfType<GameManager>();
        acceptButton.onClick.AddListener(() => End(true));
        refuseButton.onClick.AddListener(() => End(false));
        continueButton.onClick.AddListener(Continue);
    }

    /// <summary>
    /// A stranger asks to join; the answer goes to the stranger's Dialog.
    /// </summary>
    public void StartDialog(Dialog dialog) {
        Show(dialog, true, dialog.Answer);
    }

    /// <summary>
    /// A talk within the group; its end releases the token that StartInnerTalk took.
    /// </summary>
    public void StartInnerDialog(Dialog dialog) {
        Show(dialog, false, accepted => gameManager.ReleaseToken());
    }

    /// <summary>
    /// A companion's reaction. Its end changes the resources (the lawyer leads people away), the
    /// bad unemployed talk costs the old man, then the token is released and the road rolls on.
    /// </summary>
    public void StartTriggerDialog(Dialog dialog) {
        Show(dialog, false, accepted => {
            gameManager.ChangeResources(dialog.food, dialog.refugees, dialog.happiness, trigger: dialog == lawyerDialog);
            if (dialog == unemployedDialogBad) {
                gameManager.KillHussain();
            }
            gameManager.UpdateResources();
            gameManager.ReleaseToken();
            FindObjectOfType<ParallaxController>().Roll();
        });
    }

    void Show(Dialog dialog, bool ask, Action<bool> end) {
        if (current != null) {
            waiting.Enqueue(() => Show(dialog, ask, end));
            return;
        }
        current = dialog;
        asking = ask;
        onEnd = end;
        line = 0;
        gameManager.dialogBox.SetActive(true);
        nameText.text = dialog.person.fullName;
        portrait.sprite = dialog.person.image;
        ShowLine();
    }

    void ShowLine() {
        lineText.text = current.lines[line];
        bool answer = asking && line == current.lines.Length - 1;
        continueButton.gameObject.SetActive(!answer);
        acceptButton.gameObject.SetActive(answer);
        refuseButton.gameObject.SetActive(answer);
    }

    void Continue() {
        if (++line < current.lines.Length) {
            ShowLine();
        } else {
            End(false);
        }
    }

    void End(bool accepted) {
        gameManager.dialogBox.SetActive(false);
        current = null;
        onEnd(accepted);
        if (current == null && waiting.Count > 0) {
            waiting.Dequeue()();
        }
    }
}
