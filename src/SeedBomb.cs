using UnityEngine;

public class SeedBomb : MonoBehaviour
{
    /// <summary>
    /// Spin in degrees a second about each axis.
    /// </summary>
    public Vector3 Rot;
    public float Damage;
    /// <summary>
    /// How near enemies must come to set it off; each of them is hurt.
    /// </summary>
    public float Reach = 2f;
    public GameManager _gameManager;

    void Update()
    {
        transform.rotation = transform.rotation * Quaternion.Euler(Rot * Time.deltaTime);

        Collider[] _Enemy = Physics.OverlapSphere(transform.position, Reach, _gameManager.EnemyLayerMask);

        foreach (var enemy in _Enemy)
        {
            Enemy _enemy = enemy.GetComponent<Enemy>();
            _enemy.AgentHealth = _enemy.AgentHealth - Damage;

            if (_enemy.AgentHealth <= 0)
            {
                _gameManager._Attack(enemy.transform);
            }
        }

        if (_Enemy.Length > 0)
        {
            Destroy(gameObject);
        }
    }
}
