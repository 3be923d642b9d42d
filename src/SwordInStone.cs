/*
 * Swaps a fixed sword model for a pickup sword when the trigger collider on this object is entered
 * by a living player. The pickup sword is moved to that player's position and SwordGiven is raised
 * so listeners can react.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class SwordInStone : MonoBehaviour {
    [Tooltip("This is the root transform of the 'sword in the stone'.  It will disappear when a player contacts it, so that the ActualSwordPrefab can appear.")]
    public Transform SwordTransform;
    [Tooltip("This is the actual sword that the player will pick up")]
    public Transform ActualSword;

    public event EventHandler SwordGiven;

    void Awake() {
        // The pickup sword is hidden at load, so only the embedded sword shows until a player
        // touches the trigger.
        ActualSword.gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D other) {
        var player = other.GetComponent<PlayerCharacter>();

        // Colliders with no PlayerCharacter, and dead players, leave both swords as they are.
        if (player == null || !player.IsAlive) {
            return;
        }

        ActualSword.position = player.transform.position;
        ActualSword.gameObject.SetActive(true);
        SwordTransform.gameObject.SetActive(false);

        SwordGiven?.Invoke(this, EventArgs.Empty);
    }
}
