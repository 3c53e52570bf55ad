/*
 * Plays UI sounds for a Button. Start caches the AudioController and hooks Click to the Button's
 * onClick. Hovering plays highlightClip and clicking plays clickClip, both through audioSource.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButton : MonoBehaviour, IPointerEnterHandler {
    public AudioSource audioSource;

    [Header("Sounds")]
    public AudioClip highlightClip;
    public AudioClip clickClip;

    AudioController audioController;

    void Start() {
        audioController = FindObjectOfType<AudioController>();
        GetComponent<Button>().onClick.AddListener(Click);
    }

    public void OnPointerEnter(PointerEventData eventData) {  // on hover
        audioController.PlaySfx(audioSource, highlightClip);
    }

    public void Click() {
        audioController.PlaySfx(audioSource, clickClip);
    }
}
