/*
 * Runs an endless series of enemy waves. Two curves keyed by wave number set each wave's total
 * agent count and how many agents may be alive at once. A coroutine spawns agents at random
 * distinct spawn points within those limits. KillAnAgent, called from outside for each kill,
 * updates the score and ends the wave once the kill count equals the total. After TimeBetweenWaves
 * the next wave starts, unless every followed player has died; in that case spawning stops and the
 * restart button appears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WaveManager : MonoBehaviour {

    // Per-wave state:
    int _wave = 0;
    int _totalAgentsForWave;
    int _maxAgentsForWave;

    /// <summary>
    /// These are counters for the current wave: agents spawned, agents killed and agents alive now.
    /// StartNextWave resets all three, but _score is kept.
    /// </summary>
    int _totalAgentsSoFar = 0;
    int _totalAgentsKilled = 0;
    int _currAgents = 0;

    int _score = 0;

    /// <summary>
    /// Counts PlayerKilled events across all waves and is never reset. Game over fires when it
    /// reaches PlayersToFollow.Length.
    /// </summary>
    int _playersKilled;

    Coroutine _spawnRoutine;
    Coroutine _waitForWaveRoutine;

    [Header("HUD")]
    public Text WaveTxt;
    public Text ScoreTxt;
    public CanvasGroup restartButton;

    [Header("Wave Spawning")]
    [Tooltip("X-axis is wave number, y-axis is total number of agents that will spawn over the course of that wave")]
    public AnimationCurve TotalAgentsPerWaveCurve;
    [Tooltip("X-axis is wave number, y-axis is number of agents in existence at any one time during that wave")]
    public AnimationCurve MaxAgentsExistingPerWaveCurve;
    public GameObject CrowdAgentPrefab;
    public Transform CrowdParent;
    [Tooltip("Agent gib effects will be parented to this Transform (so that they don't disappear when the agent's GameObject is later destroyed)")]
    public Transform GibsParent;
    [Tooltip("Agents will spawn randomly at these Transforms, such that there are never more than MaxAgentsExistingPerWaveCurve in existence at a time")]
    public Transform[] SpawnLocations;
    public PlayerCharacter[] PlayersToFollow;
    public int AgentKillPoints = 1;
    [Tooltip("If there are no available spawn points, then wait this long (in seconds) to check again")]
    public float TimeBetweenSpawns = 1f;
    [Tooltip("This much time (in seconds) will pass before the next wave starts")]
    public float TimeBetweenWaves = 3f;
    public UnityEvent WaveStarting = new UnityEvent();
    public UnityEvent AllAgentsInWaveKilled = new UnityEvent();

    void Awake() {
        for (int i = 0; i < PlayersToFollow.Length; ++i) {
            PlayersToFollow[i].PlayerKilled += (sender, e) => {
                _playersKilled++;
                if(_playersKilled == PlayersToFollow.Length) {
                    gameover();
                }
            };
        }

        // The restart button starts invisible and does not take clicks until gameover.
        restartButton.interactable = false;
        restartButton.blocksRaycasts = false;
        restartButton.alpha = 0f;
    }

    void Start() {
        StartNextWave();
    }

    public int WaveNumber {
        get { return _wave; }
    }

    /// <summary>
    /// Call this once per agent death. The wave ends only when the kill count exactly equals
    /// _totalAgentsForWave.
    /// </summary>
    public void KillAnAgent() {
        _currAgents--;
        _totalAgentsKilled++;
        _score += AgentKillPoints;

        Debug.LogFormat("Killed agent {0} / {1}! in wave {2}", _totalAgentsKilled, _totalAgentsForWave, _wave);

        ScoreTxt.text = string.Format("Score: {0}", _score);

        if (_totalAgentsKilled == _totalAgentsForWave) {
            endWave();
        }
    }

    public void StartNextWave() {
        ++_wave;

        _currAgents = 0;
        _totalAgentsKilled = 0;
        _totalAgentsSoFar = 0;

        // The curve values are truncated to int. For example, a curve value of 4.9 at this wave
        // gives 4 agents.
        _totalAgentsForWave = (int)TotalAgentsPerWaveCurve.Evaluate(_wave);
        _maxAgentsForWave = (int)MaxAgentsExistingPerWaveCurve.Evaluate(_wave);

        Debug.LogFormat("Starting wave {0}", _wave);

        WaveStarting.Invoke();
        WaveTxt.text = string.Format("Wave {0}", _wave);

        _spawnRoutine = StartCoroutine(spawnAgents());
    }

    IEnumerator spawnAgents() {
        while (true) {

            // Spawning stops once the wave's full total has spawned. Kills are tracked separately,
            // in KillAnAgent.
            if (_totalAgentsSoFar == _totalAgentsForWave) {
                _spawnRoutine = null;
                yield break;
            }

            // For example, with a max of 5, 3 agents alive, a total of 10 with 8 spawned, and 4
            // spawn points, this gives min(2, 2, 4) = 2 agents this round. A negative result, such
            // as when more agents are alive than the max, skips the round.
            int numToSpawn = Mathf.Min(
                _maxAgentsForWave - _currAgents,
                _totalAgentsForWave - _totalAgentsSoFar,
                SpawnLocations.Length);

            if (numToSpawn > 0) {
                // ToList gives each round a new list, so removing points from it leaves
                // SpawnLocations unchanged.
                yield return spawnAgentsAtFreeSpawns(numToSpawn, SpawnLocations.ToList());
            }

            yield return new WaitForSeconds(TimeBetweenSpawns);
        }
    }

    IEnumerator spawnAgentsAtFreeSpawns(int numToSpawn, IList<Transform> freeSpawns) {
        Debug.Log($"Spawning {numToSpawn} agents...");

        for (int i = 0; i < numToSpawn; ++i) {
            // numToSpawn never exceeds SpawnLocations.Length, so the list cannot run out before
            // the loop ends.
            int randIndex = Random.Range(0, freeSpawns.Count);
            var spawn = freeSpawns[randIndex];
            freeSpawns.RemoveAt(randIndex); // don't let more than 1 agent spawn in the same place

            // Waiting a frame before each instantiation spreads one round's spawns across frames.
            yield return null;

            var agent = Instantiate(CrowdAgentPrefab, spawn.position, spawn.rotation, CrowdParent);

            initializeNewAgent(agent);

            // The suffix is read before the increment, so the first agent of each wave gets "_0".
            // Numbering restarts every wave.
            agent.name = agent.name + "_" + _totalAgentsSoFar;

            _currAgents++;
            _totalAgentsSoFar++;
        }
    }

    /// <summary>
    /// The prefab needs an AgentMovement component, which receives the gib parent and the players
    /// to chase.
    /// </summary>
    void initializeNewAgent(GameObject agentObj) {
        var agent = agentObj.GetComponent<AgentMovement>();

        agent.GibsParent = GibsParent;
        agent.PlayersToFollow = PlayersToFollow;
    }

    void endWave() {
        Debug.LogFormat("All agents in wave {0} killed!", _wave);

        AllAgentsInWaveKilled.Invoke();

        // Wait before next wave
        _waitForWaveRoutine = StartCoroutine(waitForNextWave());
    }

    IEnumerator waitForNextWave() {
        yield return new WaitForSeconds(TimeBetweenWaves);

        // Once every player has been killed, no new wave starts.
        if (_playersKilled < PlayersToFollow.Length) {
            StartNextWave();
        }
    }

    /// <summary>
    /// This stops only the spawning. Agents already alive remain, and a pending waitForNextWave
    /// checks _playersKilled itself.
    /// </summary>
    void gameover() {
        if (_spawnRoutine != null) {
            StopCoroutine(_spawnRoutine);
        }
        _spawnRoutine = null;

        restartButton.interactable = true;
        restartButton.blocksRaycasts = true;
        restartButton.alpha = 1f;

    }
}
