// Stand-in for the game's own classes that the plug-in reads and patches.
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    public bool isEnemyDead;
    public int currentBehaviourStateIndex;
    public virtual void Start() { }
}

public class HoarderBugAI : EnemyAI
{
    public AudioClip[] chitterSFX;
    public override void Start() { base.Start(); }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public Camera activeCamera;
}
