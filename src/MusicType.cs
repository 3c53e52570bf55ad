/*
 * Names the music tracks that AudioController.PlayMusic can be asked to play.
 */
using UnityEngine;

public enum MusicType {
    Menu, Level, Credits
}
