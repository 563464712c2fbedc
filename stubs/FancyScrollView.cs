// Stand-in for the FancyScrollView package: GameManager names its namespace and calls nothing of it.
namespace FancyScrollView
{
}
