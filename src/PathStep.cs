/*
 * One step of a build path: an item name and its target count.
 */
namespace ItemRecommender
{
    public sealed class PathStep
    {
        public string Item;
        public int Target;
        public bool Optional;
    }
}
