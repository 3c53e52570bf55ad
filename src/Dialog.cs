using DG.Tweening;
using UnityEngine;

/// <summary>
/// On each character and talk: who speaks, the lines, and what accepting the stranger (or the
/// end of a trigger talk) changes.
/// </summary>
public class Dialog : MonoBehaviour {
    public Person person;
    [TextArea]
    public string[] lines;
    public int food;
    public int refugees;
    public int happiness;

    /// <summary>
    /// A stranger who has walked in asks to join.
    /// </summary>
    public void StartDialog() {
        FindObjectOfType<DialogManager>().StartDialog(this);
    }

    /// <summary>
    /// Accept: the resources change and the stranger joins the group. Refuse: the stranger walks
    /// off as departing members do. Either way one stranger fewer is left, the token taken when
    /// the stranger came is released and the road rolls on.
    /// </summary>
    public void Answer(bool accepted) {
        GameManager gameManager = FindObjectOfType<GameManager>();
        RectTransform rect = GetComponent<RectTransform>();
        if (accepted) {
            gameManager.ChangeResources(food, refugees, happiness);
            gameManager.AddPerson(person, this);
            rect.SetParent(gameManager.muvuca);
            gameManager.UpdateResources();
        } else {
            float leavePartyPosition = FindObjectOfType<DialogManager>().leavePartyPosition;
            rect.DOLocalMoveX(leavePartyPosition, (rect.localPosition.x - leavePartyPosition) / 60f).SetEase(Ease.Linear);
        }
        gameManager.RemoveToEnd();
        gameManager.ReleaseToken();
        FindObjectOfType<ParallaxController>().Roll();
    }
}
