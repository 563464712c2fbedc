/// <summary>
/// Wraps which of the five powers a Powers asset holds.
/// </summary>
[System.Serializable]
public class PowerList
{
    public enum m_Powers { Bullet, CactusRoll, SeedBomb, HealthReg, Shield }

    public m_Powers _Powers;
}
