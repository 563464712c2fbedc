/*
 * Moves along its rotation times Speed each frame and hurts the first enemy within Reach by
 * Damage. It has the GameManager's _Attack finish that enemy once its health is zero or below, and
 * destroys itself on a hit or when LifeTime runs out.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public Vector3 Speed;
    public float LifeTime;
    public float Damage;
    /// <summary>
    /// How near an enemy must come to be hit.
    /// </summary>
    public float Reach = 1f;
    public GameManager _gameManager;

    void Start()
    {
        Destroy(gameObject, LifeTime);
    }

    void Update()
    {
        transform.position += transform.rotation * Speed * Time.deltaTime;

        Collider[] _Enemy = Physics.OverlapSphere(transform.position, Reach, _gameManager.EnemyLayerMask);

        if (_Enemy.Length > 0)
        {
            Enemy enemy = _Enemy[0].GetComponent<Enemy>();
            enemy.AgentHealth = enemy.AgentHealth - Damage;

            if (enemy.AgentHealth <= 0)
            {
                _gameManager._Attack(enemy.transform);
            }
            Destroy(gameObject);
        }
    }
}
