using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On the feedback prefab: shows a change with its sign, rises and fades, then goes.
/// </summary>
public class FeedbackText : MonoBehaviour {
    public int value;

    void Start() {
        Text text = GetComponent<Text>();
        text.text = value.ToString("+0;-0;0");
        text.rectTransform.DOLocalMoveY(text.rectTransform.localPosition.y + 40f, 1f);
        text.DOFade(0f, 1f).OnComplete(() => Destroy(gameObject));
    }
}
