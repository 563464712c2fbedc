using UnityEngine;
using UnityEngine.AI;

public class Enemy : MonoBehaviour
{
    public enum m_Enemy { Attack, LongRange }

    public NavMeshAgent Agent;
    public float AgentHealth;
    public float AgentDamage;
    public Renderer Mat;
    /// <summary>
    /// The wave the enemy was spawned in; set by GameManager.
    /// </summary>
    public int Wave;
    public m_Enemy EnemyType;
    public GameObject Partical;
    public Animator animator;
}
