using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AgentKiller : MonoBehaviour {

    public WaveManager WaveManager;

    private void Awake() {
        var boxCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Only objects carrying AgentMovement are killed; anything else entering the trigger is
    /// ignored.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other) {

        var agentMovement = other.GetComponent<AgentMovement>();
        if (agentMovement == null) {
            return;
        }
        agentMovement.KillAgent();

        // Runs once per trigger entry, so an agent entering twice before it is destroyed is
        // counted twice.
        WaveManager.KillAnAgent();
    }
}
