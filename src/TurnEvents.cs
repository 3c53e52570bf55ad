/*
 * Turn-event delegate shapes; TriggerEvent carries the food, humor and people values.
 */
using UnityEngine;

public delegate void TurnEvent();

public delegate void TriggerEvent(int food, int humor, int people);
