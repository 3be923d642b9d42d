/*
 * Trigger volume that kills any agent entering it and reports the kill to WaveManager. An agent
 * that is already dying is skipped, so the kill count does not include it twice.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AgentKiller : MonoBehaviour {

    public WaveManager WaveManager;

    private void Awake() {
        var boxCollider = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other) {

        var agentMovement = other.GetComponent<AgentMovement>();
        // An agent already dying is neither killed nor counted again.
        if (agentMovement == null || agentMovement.IsDying) {
            return;
        }
        agentMovement.KillAgent();

        WaveManager.KillAnAgent();
    }
}
