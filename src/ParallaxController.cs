/*
 * Scrolls pairs of UI image strips leftward with DOTween so that each pair tiles without end, and
 * pauses them when the level ends. Start places each strip at its starting x and calls StartRoll.
 * StartRoll gives each strip a one-off tween to its ending x; when that finishes, the strip jumps
 * behind its partner and switches to an infinite linear loop. Roll resumes all tweens and Stop
 * pauses them. Once canEnd is set, the first pair reveals objects on its next loop and halts
 * everything when that strip crosses x = 0.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LayerVelocity {
    public Image image;
    public float speed;
    public float startingPosition;
    public float replayPosition;
    public float endingPosition;
    [HideInInspector]
    public Tweener tween;
    [HideInInspector]
    public bool once;
}

public class ParallaxController : MonoBehaviour {
    /// <summary>
    /// Strips come in pairs: an even index and the next odd index are partners. The array needs an
    /// even length, or the last strip's completion callback indexes past the end.
    /// </summary>
    public LayerVelocity[] layers;
    private bool started;
    /// <summary>
    /// Controller-wide flag, so only one strip of the first pair triggers the ending: whichever
    /// finishes a loop cycle first after canEnd is set.
    /// </summary>
    private bool once;

    public bool canEnd;

    // Start is called before the first frame update
    void Start() {
        foreach (LayerVelocity layer in layers) {
            Vector3 pos = layer.image.rectTransform.localPosition;
            pos.x = layer.startingPosition;
            layer.image.rectTransform.localPosition = pos;
        }
        StartRoll();
    }

    private void StartRoll() {
        started = true;
        for (int i = 0; i < layers.Length; i++) {
            LayerVelocity currentLayer = layers[i];
            // Only indices 0 and 1 carry the end-of-level handling; the other pairs loop plainly.
            if (i <= 1) {
                // Example: x = 800, endingPosition = -800 and speed = 400 give a 4 second first
                // run.
                currentLayer.tween =
                    currentLayer.image.rectTransform.DOLocalMoveX(currentLayer.endingPosition,
                    (currentLayer.image.rectTransform.localPosition.x - currentLayer.endingPosition) / currentLayer.speed, false).OnComplete(() => {
                        int index = Array.FindIndex(layers, x => x == currentLayer);
                        if (index % 2 == 0) {
                            Vector3 mod = layers[index + 1].image.rectTransform.localPosition;
                            // Sets the strip one partner-width to the right of its partner,
                            // overlapping by 5 units so no gap shows. A partner at x = 100 with
                            // width 1920 gives x = 2015.
                            mod.x = mod.x + layers[index + 1].image.rectTransform.sizeDelta.x - 5f;
                            currentLayer.image.rectTransform.localPosition = mod;
                        } else {
                            Vector3 mod = layers[index - 1].image.rectTransform.localPosition;
                            mod.x = mod.x + layers[index - 1].image.rectTransform.sizeDelta.x - 5f;
                            currentLayer.image.rectTransform.localPosition = mod;
                        }
                        // A Restart loop jumps back to its start value each cycle, and
                        // RestartBehindPartner rewrites that value at every step.
                        currentLayer.tween = currentLayer.image.rectTransform.DOLocalMoveX(currentLayer.endingPosition,
                        (currentLayer.image.rectTransform.localPosition.x - currentLayer.endingPosition) / currentLayer.speed, false).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnStepComplete(
                            () => {
                                RestartBehindPartner(currentLayer, index);
                                if (!once && canEnd) {
                                    once = true;
                                    currentLayer.once = true;
                                    // Needs an Animator under the strip's image; each direct child
                                    // of that Animator's object is switched on.
                                    GameObject go = currentLayer.image.GetComponentInChildren<Animator>().gameObject;
                                    foreach (Transform child in go.transform) {
                                        child.gameObject.SetActive(true);
                                    }
                                }
                            }).OnUpdate(() => {
                                if (currentLayer.once) {
                                    // On the first frame the marked strip reaches or passes the
                                    // centre, everything pauses and the end is confirmed once.
                                    // Stop halts further updates.
                                    if (currentLayer.image.rectTransform.localPosition.x <= 0f) {
                                        currentLayer.once = false;
                                        Stop();
                                        FindObjectOfType<GameManager>().ConfirmEnd();
                                    }
                                }
                            });
                    }).SetEase(Ease.Linear);
            } else {
                currentLayer.tween =
                    currentLayer.image.rectTransform.DOLocalMoveX(currentLayer.endingPosition,
                    (currentLayer.image.rectTransform.localPosition.x - currentLayer.endingPosition) / currentLayer.speed, false).OnComplete(() => {
                        int index = Array.FindIndex(layers, x => x == currentLayer);
                        if (index % 2 == 0) {
                            Vector3 mod = layers[index + 1].image.rectTransform.localPosition;
                            mod.x = mod.x + layers[index + 1].image.rectTransform.sizeDelta.x - 5f;
                            currentLayer.image.rectTransform.localPosition = mod;
                        } else {
                            Vector3 mod = layers[index - 1].image.rectTransform.localPosition;
                            mod.x = mod.x + layers[index - 1].image.rectTransform.sizeDelta.x - 5f;
                            currentLayer.image.rectTransform.localPosition = mod;
                        }
                        currentLayer.tween = currentLayer.image.rectTransform.DOLocalMoveX(currentLayer.endingPosition,
                        (currentLayer.image.rectTransform.localPosition.x - currentLayer.endingPosition) / currentLayer.speed, false).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnStepComplete(() => RestartBehindPartner(currentLayer, index));
                    }).SetEase(Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Each cycle of a looped strip restarts just behind its partner (index ^ 1), so the spacing
    /// can't drift.
    /// </summary>
    private void RestartBehindPartner(LayerVelocity layer, int index) {
        // index ^ 1 flips the lowest bit. It gives index + 1 for even indices and index - 1 for
        // odd ones, which matches the partner choice in StartRoll.
        Vector3 behind = layers[index ^ 1].image.rectTransform.localPosition;
        behind.x += layers[index ^ 1].image.rectTransform.sizeDelta.x - 5f;
        // The duration is recomputed from the new start, so the strip keeps its speed even when
        // its partner's position has shifted.
        layer.tween.ChangeStartValue(behind, (behind.x - layer.endingPosition) / layer.speed);
    }

    /// <summary>
    /// Start already calls StartRoll, so from then on Roll only resumes the tweens that Stop
    /// paused.
    /// </summary>
    public void Roll() {
        if (!started) {
            StartRoll();
        } else {
            foreach (LayerVelocity layer in layers) {
                layer.tween.Play();
            }
        }
    }

    /// <summary>
    /// Pauses rather than kills, so Roll can carry on from the same positions.
    /// </summary>
    public void Stop() {
        foreach (LayerVelocity layer in layers) {
            layer.tween.Pause();
        }
    }
}
