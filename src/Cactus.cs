/// <summary>
/// The rolling cactus flies, hurts and kills as a bullet does.
/// </summary>
public class Cactus : Bullet
{
}
